/*
 * Wraps a numeric genre id so it can be tested against a program and turned into a localized
 * label.
 */
using TvGuide.Data.TvData;

namespace TvGuide.Data
{
    public class Genre
    {
        public int Id { get; }

        public Genre(int id)
        {
            Id = id;
        }

        public bool IsGenre(Program program)
        {
            // The match itself is done by Program.IsGenre using this id.
            return program.IsGenre(Id);
        }

        public string ToDisplayText()
        {
            // Any id outside the listed Program.Genres constants falls to the default branch and
            // is shown with the Genre_All text.
            switch (Id)
            {
                case Program.Genres.Movies:
                    return AppResources.Genre_Movies;
                case Program.Genres.Series:
                    return AppResources.Genre_Series;
                case Program.Genres.News:
                    return AppResources.Genre_News;
                case Program.Genres.Shows:
                    return AppResources.Genre_Shows;
                case Program.Genres.Sports:
                    return AppResources.Genre_Sports;
                case Program.Genres.Kids:
                    return AppResources.Genre_Kids;
                case Program.Genres.Documentaries:
                    return AppResources.Genre_Documentaries;
                default:
                    return AppResources.Genre_All;
            }
        }
    }
}
