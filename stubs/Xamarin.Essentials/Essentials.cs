// Stand-in for Xamarin.Essentials (not available here): app info, and the clipboard, share and e-mail
// requests kept for the host to show, since there is no phone to hand them to.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string Name { get; set; } = "TV Guide";
        public static string PackageName { get; set; } = "com.example.tvguide";
        public static string VersionString { get; set; } = "1.0";
    }

    public static class Clipboard
    {
        static string _text;

        public static bool HasText => !string.IsNullOrEmpty(_text);

        public static Task SetTextAsync(string text)
        {
            _text = text;
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync() => Task.FromResult(_text);
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
        public string Title { get; set; }
    }

    public static class Share
    {
        public static List<ShareTextRequest> Requests { get; } = new List<ShareTextRequest>();

        /// <summary>
        /// This only records the request, and no share sheet opens as with the real Share;
        /// Email.ComposeAsync likewise opens no mail composer.
        /// </summary>
        public static Task RequestAsync(string text, string title)
        {
            Requests.Add(new ShareTextRequest { Text = text, Title = title });
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        public static List<EmailMessage> Messages { get; } = new List<EmailMessage>();

        public static Task ComposeAsync(EmailMessage message)
        {
            Messages.Add(message);
            return Task.CompletedTask;
        }
    }
}
