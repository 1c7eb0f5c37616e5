/*
 * Represents a broadcast day as a date with no time part. It converts to a day number, a storage
 * string, a schedule URL fragment and display text.
 */
using System;
using System.Globalization;
using TvGuide.Controller;

namespace TvGuide.Data
{
    public class RunDay
    {
        static readonly DateTime Epoch = new DateTime(2000, 1, 1);

        readonly DateTime _date;

        public RunDay(DateTime dateTime)
        {
            // Only the date part is kept, so any two times on the same day give the same DayIndex.
            _date = dateTime.Date;
        }

        public RunDay(string serialized)
        {
            // Throws FormatException unless the string is exactly in the yyyy-MM-dd form that
            // Serialize writes.
            _date = DateTime.ParseExact(serialized, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public int DayIndex
        {
            // Counts whole days since Epoch. A date two days after Epoch has index 2, and dates
            // before Epoch give negative values.
            get { return (int)(_date - Epoch).TotalDays; }
        }

        public DateTime ToDate()
        {
            return _date;
        }

        public string Serialize()
        {
            return _date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public string ToScheduleUrlString()
        {
            return _date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public string ToDisplayText()
        {
            // Today, tomorrow and yesterday are found by comparing day indices with the
            // controller's current day.
            int todayIndex = AppController.Instance.TodayRunDay.DayIndex;

            if (DayIndex == todayIndex)
                return AppResources.RundayTodayDisplayText;
            if (DayIndex == todayIndex + 1)
                return AppResources.RundayTomorrowDisplayText;
            if (DayIndex == todayIndex - 1)
                return AppResources.RundayYesterdayDisplayText;

            // Other days show the weekday, the day number and the month name, using the current
            // culture.
            return _date.ToString("dddd d MMMM");
        }
    }
}
