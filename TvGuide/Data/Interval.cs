/*
 * Holds one of five day-part types and maps it to a localized label.
 */
namespace TvGuide.Data
{
    public class Interval
    {
        public enum IntervalType { AllDay, RestOfDay, Morning, Afternoon, Evening }

        public IntervalType Type { get; }

        public Interval(IntervalType type)
        {
            Type = type;
        }

        public string ToDisplayText()
        {
            switch (Type)
            {
                case IntervalType.AllDay:
                    return AppResources.Intervals_AllDay;
                case IntervalType.RestOfDay:
                    return AppResources.Intervals_RestOfDay;
                case IntervalType.Morning:
                    return AppResources.Intervals_Morning;
                case IntervalType.Afternoon:
                    return AppResources.Intervals_Afternoon;
                // Evening is handled by the default branch, so any value outside the enum's named
                // members also shows the Evening label.
                default:
                    return AppResources.Intervals_Evening;
            }
        }
    }
}
