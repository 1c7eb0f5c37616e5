/*
 * Represents one broadcast with its timing, text and genre code, tests it against a genre filter,
 * and identifies programs by channel and start time.
 */
using System;

namespace TvGuide.Data.TvData
{
    public class Program
    {
        public string BroadcastDate { get; set; }
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string TitleOrig { get; set; }
        public string Punchline { get; set; }
        public string Description { get; set; }
        public string Episode { get; set; }
        public DateTime Time { get; set; }
        public TimeSpan Duration { get; set; }
        public int Genre { get; set; }
        public bool IsLive { get; set; }
        public bool IsRerun { get; set; }
        public RunDay RunDay { get; set; }

        public static class Genres
        {
            public const int Unknown = 0;
            public const int Movies = 1;
            public const int Series = 2;
            public const int News = 3;
            public const int Shows = 4;
            public const int Sports = 5;
            public const int Kids = 6;
            public const int Documentaries = 7;
        }

        public bool IsGenre(int genre)
        {
            // Unknown is a wildcard: IsGenre(0) is true for every program, while IsGenre(3) holds
            // only when Genre is 3.
            return genre == Genres.Unknown || genre == Genre;
        }

        public override bool Equals(object obj)
        {
            // Programs match on channel and start ticks alone, whatever their title or duration.
            String otherKey = ((Program)obj).ChannelId + ((Program)obj).Time.Ticks.ToString();
            String ownKey = ChannelId + Time.Ticks.ToString();
            return otherKey.Equals(ownKey);
        }

        public override int GetHashCode()
        {
            // Uses the same key as Equals, so equal programs hash alike.
            return (ChannelId + Time.Ticks.ToString()).GetHashCode();
        }
    }
}
