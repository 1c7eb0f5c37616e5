/*
 * Describes a channel, builds its schedule address and logo resource name from Id and Logo, and
 * compares channels by Id alone.
 */
using System;

namespace TvGuide.Data.TvData
{
    public class Channel
    {
        public static Channel Unknown = new Channel()
        {
            Id = string.Empty,
            Name = AppResources.Channel_UnknownChannelName,
            Logo = string.Empty
        };

        public string Name { get; set; }
        public string Id { get; set; }
        public string Logo { get; set; }

        public Uri GetScheduleUri(RunDay runDay)
        {
            // A base taken from TVGUIDE_SCHEDULE_URL must end in a slash, since Id is appended
            // directly.
            return new Uri((Environment.GetEnvironmentVariable("TVGUIDE_SCHEDULE_URL") ?? @"http://www.tvschedule.example/tv/schedule/") + Id + @"/" + runDay.ToScheduleUrlString() + @"utc.txt");
        }

        public string GetLogoImagePath()
        {
            // Logo "abc" gives TvGuide.Assets.Images.ChannelLogos.abc.png.
            return @"TvGuide.Assets.Images.ChannelLogos." + Logo + @".png";
        }

        public override bool Equals(object obj)
        {
            // Unknown, with an empty Id, equals any channel whose Id is empty.
            return ((Channel)obj).Id.Equals(Id);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
