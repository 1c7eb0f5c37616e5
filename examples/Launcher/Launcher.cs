// The phone's part, and no more: a terminal stand-in for the device's screen and touch. It runs the main thread,
// launches the app as Android's launcher does, prints the screen and what the app handed to the phone, and turns
// the commands read from standard input into the user's taps, long presses and typing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Plugin.LocalNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using static System.Console;
using Droid = Android.App.Application;

// The command list is printed at start and repeated in the error for an unknown command.
const string commands = "tap TEXT|#name [N], hold TEXT|#name [N], type TEXT, enter, pick #name ITEM, answer [CHOICE], scroll #name X Y, back, wait SECONDS, quit";
// The clipboard text as of the last print, so PrintHanded reports the clipboard only when it
// changes; starting at null means any text already there is reported on the first print.
string clipboard = null;
// How many shares, emails, intents and cancelled notifications have already been printed;
// PrintHanded skips that many of each list and then sets them to the lists' current counts.
int shares = 0, emails = 0, intents = 0, cancelled = 0;
// The scheduled notifications as of the last print. A request is printed again when its id is new
// or it compares unequal to the one kept here.
var scheduled = new Dictionary<int, NotificationRequest>();
var loop = MainLoop.Current;

string data = Environment.GetEnvironmentVariable("TVGUIDE_DATA");
// An unset or empty TVGUIDE_DATA falls back to .tvguide-data in the user's home folder. Storage is
// set before the launch so the app reads and writes there from its start.
FileSystem.AppDataDirectory = string.IsNullOrEmpty(data) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".tvguide-data") : data;
WriteLine("app storage: " + FileSystem.AppDataDirectory);
WriteLine("commands: " + commands);

Platform.Launch(Assembly.Load("TvGuide.Android"));
// Waits up to ten seconds for the first activity; Run prints anything the app throws meanwhile
// instead of ending the session.
Run(() => loop.RunUntil(() => Droid.Activities.Count > 0, TimeSpan.FromSeconds(10)));
Print();
Run(loop.RunUntilIdle);
// The screen is printed once as soon as an activity exists, and again after the loop has gone
// idle.
Print();

while (true)
{
    // Interactive sessions get a prompt. With redirected input, the command is echoed instead (at
    // the next check), so the output reads like a session.
    if (!IsInputRedirected)
    {
        Write("> ");
    }
    string line = ReadLine()?.Trim();
    // End of input (null) ends the session just as quit does.
    if (line == null || line == "quit")
    {
        break;
    }
    if (line.Length == 0)
    {
        continue;
    }
    if (IsInputRedirected)
    {
        WriteLine("> " + line);
    }
    // Splits the command word from the rest, e.g. "tap Save 2" gives "tap" and "Save 2".
    string[] words = line.Split(' ', 2);
    string error = Do(words[0], words.Length > 1 ? words[1].Trim() : "");
    // Do returns null on success. On an error, the loop is not run and the screen is not
    // reprinted.
    if (error != null)
    {
        WriteLine("error: " + error);
        continue;
    }
    // Posted actions run here, on the main loop, until it is idle.
    Run(loop.RunUntilIdle);
    // If the app has no activity left (e.g. back on the last page finished it), the session ends.
    if (Droid.Activities.Count == 0)
    {
        break;
    }
    Print();
}

// On quit or end of input, every remaining activity is finished. Whatever the app hands over while
// closing is printed once more.
Droid.Activities.ToList().ForEach(a => a.Finish());
Run(loop.RunUntilIdle);
PrintHanded();
WriteLine("(the app is closed)");

// Runs the main loop; what the app throws there is printed (a phone would show the crash) and the loop goes on.
void Run(Action run)
{
    // Loops until an attempt returns without throwing.
    while (true)
    {
        try
        {
            run();
            return;
        }
        catch (Exception ex)
        {
            // Only the first six lines of the exception text are printed.
            WriteLine("app error: " + string.Join("\n", ex.ToString().Split('\n').Take(6)));
            // Later attempts only run the loop until idle, so a RunUntil or RunFor that threw is
            // not restarted with a fresh time limit.
            run = loop.RunUntilIdle;
        }
    }
}

#region Commands

string Do(string command, string arg)
{
    Page page = CurrentPage();
    var alert = AlertRequest.Open.LastOrDefault();
    // An open alert is modal: only answer, back and wait pass, and the latest alert is the one
    // they act on.
    if (alert != null && command != "answer" && command != "back" && command != "wait")
    {
        return "an alert is open: answer it (or back)";
    }
    // Without a Forms page (no activity, or a top activity that is not a Forms one), only back and
    // wait can act.
    if (page == null && command != "back" && command != "wait")
    {
        return "no page is shown";
    }
    // Visible(null) is empty, so this is safe when page is null. The focused entry is preferred,
    // otherwise the first visible one; with no entries, type and enter report an error.
    var entries = Visible(page).OfType<Entry>().ToList();
    var entry = entries.FirstOrDefault(e => e.IsFocused) ?? entries.FirstOrDefault();
    string[] words = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    switch (command)
    {
        case "tap":
        case "hold":
            var target = Find(page, arg, command == "tap");
            return target == null ? "nothing to " + command + ": " + arg : Post(() =>
            {
                // Button comes before View because a Button is also a View. A hold always lands on
                // an MR.Gestures.AbsoluteLayout, since HoldTarget gives nothing else. A tap on
                // such a layout falls through to the View case.
                switch (target)
                {
                    case Button button: button.SendClicked(); break;
                    case MenuItem item: item.Activate(); break;
                    case MR.Gestures.AbsoluteLayout layout when command == "hold": layout.RaiseLongPressing(); break;
                    // Every tap recognizer on the view fires, in the view's order.
                    case View view: view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(g => g.SendTapped(view)); break;
                }
            });
        case "type":
            return entry == null ? "no entry on the screen" : Post(() =>
            {
                entry.Focus();
                // The entry's whole text is replaced, not appended to.
                entry.Text = arg;
            });
        case "enter":
            return entry == null ? "no entry on the screen" : Post(entry.SendCompleted);
        case "pick":
            // The first word is the picker's "#name" and the rest is the item, matched whole in
            // any case, e.g. "pick #channel BBC One". With no words, picker is null and the ?.
            // below never reaches words[0].
            var picker = words.Length > 0 ? Named<Picker>(page, words[0]) : null;
            string item = picker?.Items.FirstOrDefault(i => Same(i, arg.Substring(words[0].Length).Trim()));
            if (picker == null || item == null)
            {
                return picker == null ? "usage: pick #name ITEM (a picker on the screen)" : "pick one of: " + string.Join(" | ", picker.Items);
            }
            return Post(() => picker.SelectedIndex = picker.Items.IndexOf(item));
        case "answer":
            // Accept, Cancel and Destruction are tried before the sheet's buttons; the first
            // non-null choice equal to arg in any case wins.
            string choice = new[] { alert?.Accept, alert?.Cancel, alert?.Destruction }.Concat(alert?.Buttons ?? new string[0]).FirstOrDefault(c => c != null && Same(c, arg));
            // An empty arg answers with null, as dismissing would; a non-empty arg that matches no
            // choice is an error.
            return alert == null ? "no alert is open" : arg.Length > 0 && choice == null ? "no choice " + arg : Post(() => alert.Answer(choice));
        case "scroll":
            // Exactly three words are needed, e.g. "scroll #list 0 250". The numbers use the
            // invariant culture.
            var scrollView = words.Length == 3 ? Named<ScrollView>(page, words[0]) : null;
            if (scrollView == null || !Number(words[1], out double x) || !Number(words[2], out double y))
            {
                return "usage: scroll #name X Y (a scroll view on the screen)";
            }
            return Post(() => scrollView.SetScrolledPosition(x, y));
        case "back":
            return Post(() =>
            {
                // The alert is the one captured when the command was read.
                if (alert != null)
                {
                    alert.Answer(null);
                }
                else if (Xamarin.Forms.Application.Current?.MainPage?.SendBackButtonPressed() != true)
                {
                    // Only if the page did not report the back press as handled is the top
                    // activity finished, which can end the session at the check after the loop
                    // runs.
                    Droid.Activities.LastOrDefault()?.Finish();
                }
            });
        case "wait":
            if (!Number(arg, out double seconds))
            {
                return "usage: wait SECONDS";
            }
            // Runs the loop for the given seconds, e.g. "wait 1.5". Null is returned, so the
            // session then also runs until idle and reprints.
            Run(() => loop.RunFor(TimeSpan.FromSeconds(seconds)));
            return null;
        default:
            return "unknown command: " + command + " (" + commands + ")";
    }
}

// What the user does runs on the main thread, as the platform calls it there.
string Post(Action action)
{
    // Only queues the action. It runs when the session runs the loop after the command, and null
    // marks the command as accepted.
    loop.BeginInvokeOnMainThread(action);
    return null;
}

// "TEXT [N]" or "#name [N]": the Nth (1-based) target among the matching elements; a TEXT is matched whole (any case)
// before it is looked for inside the texts.
object Find(Page page, string arg, bool tap)
{
    // Elements come in tree order (page first). Toolbar items are added only for a tap, since
    // HoldTarget never resolves them.
    var elements = Visible(page).Cast<object>().Concat(tap ? page.ToolbarItems : Enumerable.Empty<object>()).ToList();
    string[] words = arg.Split(' ');
    // A trailing positive integer is N, e.g. "tap Channel 4" gives N = 4.
    int n = words.Length > 1 && int.TryParse(words[^1], out int number) && number > 0 ? number : 0;
    // With N, "Channel" is tried for its 4th target first, then the whole "Channel 4" for its
    // first, so a text ending in a number can still be found.
    foreach (var (text, index) in n > 0 ? new[] { (string.Join(" ", words.SkipLast(1)), n - 1), (arg, 0) } : new[] { (arg, 0) })
    {
        foreach (bool whole in new[] { true, false })
        {
            // Several elements (a label and its container) can resolve to one target; Distinct
            // counts that target once.
            var targets = elements.Where(e => Matches(e, text, whole)).Select(e => tap ? TapTarget(e) : HoldTarget(e)).Where(t => t != null).Distinct().ToList();
            if (targets.Count > 0)
            {
                if (index < targets.Count)
                {
                    return targets[index];
                }
                // When targets exist but fewer than N, the substring pass for this text is skipped
                // and the next text is tried.
                break;
            }
        }
    }
    return null;
}

object TapTarget(object element)
{
    if (element is MenuItem item)
    {
        return item.IsEnabled ? item : null;
    }
    // A Button is its own target. Other elements use the nearest element, itself included, below
    // the page that has a tap recognizer. Disabled targets give null.
    var view = element is Button ? (View)element : Ancestors(element).OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
    return view != null && view.IsEnabled ? view : null;
}

object HoldTarget(object element) => Ancestors(element).OfType<MR.Gestures.AbsoluteLayout>().FirstOrDefault();

IEnumerable<Element> Ancestors(object element)
{
    // Walks up from the element, stopping before the first Page. A non-Element gives nothing.
    for (var e = element as Element; e != null && !(e is Page); e = e.Parent)
    {
        yield return e;
    }
}

bool Matches(object element, string text, bool whole)
{
    if (text.StartsWith("#"))
    {
        // A "#name" matches only the exact StyleId and only in the whole pass, never by substring.
        return whole && ((Element)element).StyleId == text.Substring(1);
    }
    // Each span of a formatted label is also tested on its own, so a single span can match whole.
    var texts = new List<string> { TextOf(element) };
    if (element is Label label && label.FormattedText != null)
    {
        texts.AddRange(label.FormattedText.Spans.Select(s => s.Text));
    }
    return texts.Any(t => t != null && (whole ? Same(t.Trim(), text) : t.Contains(text, StringComparison.OrdinalIgnoreCase)));
}

// The invariant culture makes "1.5" read the same on any machine locale.
bool Number(string text, out double number) => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);

bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

T Named<T>(Page page, string name) where T : Element => Visible(page).OfType<T>().FirstOrDefault(e => "#" + e.StyleId == name);

#endregion


#region Screen

Page CurrentPage()
{
    // A Forms page counts only when the top activity is a FormsAppCompatActivity. Inside a
    // NavigationPage, the top page is used.
    var page = Droid.Activities.LastOrDefault() is FormsAppCompatActivity ? Xamarin.Forms.Application.Current?.MainPage : null;
    return page is NavigationPage navigationPage ? navigationPage.CurrentPage : page;
}

IEnumerable<Element> Visible(Element element)
{
    // An invisible element hides its whole subtree. The order is depth-first, parent before
    // children.
    bool hidden = element == null || element is VisualElement visual && !visual.IsVisible;
    return hidden ? Enumerable.Empty<Element>() : ElementTree.GetChildren(element).SelectMany(Visible).Prepend(element);
}

string TextOf(object element) => element switch
{
    Label label => label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text,
    Button button => button.Text,
    MenuItem item => string.IsNullOrEmpty(item.Text) ? ImageName(item.IconImageSource) : item.Text,
    Entry entry => entry.Text,
    Image image => ImageName(image.Source),
    _ => null
};

string ImageName(ImageSource source) => source switch
{
    FileImageSource file => file.File,
    StreamImageSource stream => string.Join(".", (stream.ResourceName ?? "").Split('.').TakeLast(2)),
    _ => null
};

string LineOf(Element element)
{
    string line = element switch
    {
        Page => null,
        Label label => TextOf(label),
        Button button => "[" + button.Text + "]",
        Entry entry => "<" + entry.Text + ">",
        Picker picker => "picker: " + picker.SelectedItem,
        Image image => TextOf(image) is string name ? "image " + name : null,
        ScrollView scroll when scroll.ScrollX != 0 || scroll.ScrollY != 0 => $"(scrolled {scroll.ScrollX},{scroll.ScrollY})",
        View view when !(view is Layout) && view.GetType().Assembly != typeof(View).Assembly => "(" + view.GetType().Name + ")",
        _ => null
    };
    // A StyleId is appended as "#name" (alone if the element has no other line), except on pages.
    line = string.IsNullOrEmpty(element.StyleId) || element is Page ? line : (string.IsNullOrEmpty(line) ? "" : line + " ") + "#" + element.StyleId;
    return string.IsNullOrEmpty(line) ? null : line;
}

// Newlines become " / " so each element stays on one printed line.
string Flat(object text) => text?.ToString().Replace("\r", "").Replace("\n", " / ");

void Print()
{
    Page page = CurrentPage();
    WriteLine();
    WriteLine("== " + (page == null ? Droid.Activities.LastOrDefault()?.GetType().Name : page.Title ?? page.GetType().Name) + " ==");
    if (page?.ToolbarItems.Count > 0)
    {
        WriteLine("toolbar: " + string.Join(" ", page.ToolbarItems.Select(i => "[" + TextOf(i) + (string.IsNullOrEmpty(i.StyleId) ? "" : " #" + i.StyleId) + "]")));
    }
    PrintTree(page, 0);
    foreach (var alert in AlertRequest.Open)
    {
        // Sheets show their buttons, then destruction, then cancel; alerts show accept and cancel.
        // Null choices are dropped below.
        var choices = alert.IsActionSheet ? alert.Buttons.Append(alert.Destruction).Append(alert.Cancel) : new[] { alert.Accept, alert.Cancel };
        WriteLine((alert.IsActionSheet ? "sheet: " : "alert: ") + alert.Title + (alert.Message == null ? "" : " | " + Flat(alert.Message))
            + "  " + string.Join(" ", choices.Where(c => c != null).Select(c => "(" + c + ")")));
    }
    PrintHanded();
}

void PrintTree(Element element, int depth)
{
    if (element == null || element is VisualElement visual && !visual.IsVisible)
    {
        return;
    }
    string line = LineOf(element);
    if (line != null)
    {
        // Depth grows only for printed elements, so children of a silent layout are not indented
        // further.
        WriteLine(new string(' ', 2 * depth++) + Flat(line));
    }
    foreach (var child in ElementTree.GetChildren(element))
    {
        PrintTree(child, depth);
    }
}

// What the app handed to the phone since the last print.
void PrintHanded()
{
    // Blocks on the async clipboard read.
    string text = Clipboard.GetTextAsync().Result;
    if (text != clipboard)
    {
        WriteLine("-> clipboard: " + Flat(clipboard = text));
    }
    foreach (var share in Share.Requests.Skip(shares))
    {
        WriteLine("-> share (" + share.Title + "): " + Flat(share.Text));
    }
    foreach (var mail in Email.Messages.Skip(emails))
    {
        WriteLine("-> email to " + string.Join(", ", mail.To) + ": " + mail.Subject + " | " + Flat(mail.Body));
    }
    foreach (var intent in Droid.StartedIntents.Skip(intents))
    {
        WriteLine("-> intent " + intent.Action + (intent.Type == null ? "" : " type " + intent.Type) + (intent.Data == null ? "" : " " + intent.Data)
            + (intent.Flags == 0 ? "" : " flags " + intent.Flags) + string.Concat(intent.Extras.Select(e => " " + e.Key + "=" + Flat(e.Value))));
    }
    var center = LocalNotificationCenter.Current;
    foreach (int id in center.Cancelled.Skip(cancelled))
    {
        WriteLine("-> notification " + id + " cancelled");
    }
    // Cancellations are printed before new or changed scheduled requests.
    foreach (var request in center.Scheduled.Values.Where(r => !scheduled.TryGetValue(r.NotificationId, out var old) || old != r))
    {
        WriteLine("-> notification " + request.NotificationId + " at " + request.Schedule?.NotifyTime?.ToString("yyyy-MM-dd HH:mm") + ": " + request.Title + " | " + Flat(request.Description));
    }
    (shares, emails, intents, cancelled) = (Share.Requests.Count, Email.Messages.Count, Droid.StartedIntents.Count, center.Cancelled.Count);
    // A copy, so later changes in the center show up as differences at the next print.
    scheduled = new Dictionary<int, NotificationRequest>(center.Scheduled);
}

#endregion
