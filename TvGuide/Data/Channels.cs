/*
 * Fixed catalogue of eight channels, with the first four used as the default selection and a
 * lookup by id. Both collections are read-only wrappers built once when the type initializes.
 */
using System.Collections.ObjectModel;
using System.Linq;
using TvGuide.Data.TvData;

namespace TvGuide.Data
{
    public static class Channels
    {
        public static ReadOnlyCollection<Channel> AllChannels { get; } = new ReadOnlyCollection<Channel>(new[]
        {
            new Channel { Id = "tv1", Name = "TV One", Logo = "tv1" },
            new Channel { Id = "tv2", Name = "TV Two", Logo = "tv2" },
            new Channel { Id = "news24", Name = "News 24", Logo = "news24" },
            new Channel { Id = "sport", Name = "Sport Channel", Logo = "sport" },
            new Channel { Id = "kids", Name = "Kids TV", Logo = "kids" },
            new Channel { Id = "movies", Name = "Movie Channel", Logo = "movies" },
            new Channel { Id = "docu", Name = "Docu Channel", Logo = "docu" },
            new Channel { Id = "music", Name = "Music & Shows", Logo = "music" },
        });

        /// <summary>
        /// Take(4) follows AllChannels order, giving tv1, tv2, news24 and sport.
        /// </summary>
        public static ReadOnlyCollection<Channel> DefaultChannels { get; } = new ReadOnlyCollection<Channel>(AllChannels.Take(4).ToList());

        public static Channel GetChannel(string id)
        {
            // Ids are matched exactly and case-sensitively. An unknown or null id yields
            // Channel.Unknown instead of null.
            return AllChannels.FirstOrDefault(x => x.Id == id) ?? Channel.Unknown;
        }
    }
}
