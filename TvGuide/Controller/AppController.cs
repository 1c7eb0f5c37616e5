/*
 * Holds the app's shared filter state: a ten-day window of broadcast days, five time intervals and
 * eight genres, each with a default and a selected entry. The day list is built on construction
 * and rebuilt by CurrentDayHasChanged, which resets the selected day to today, while the interval
 * and genre lists stay fixed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TvGuide.Data;
using TvGuide.Data.TvData;

namespace TvGuide.Controller
{
    public class AppController
    {
        /// <summary>
        /// Built when the type is first used, so its days reflect that moment until
        /// CurrentDayHasChanged runs.
        /// </summary>
        public static AppController Instance { get; } = new AppController();
        public ReadOnlyCollection<RunDay> RunDays { get; private set; }
        public RunDay SelectedRunDay { get; set; }
        public RunDay DefaultRunDay { get; private set; }

        public RunDay YesterdayRunDay { get; private set; }
        public RunDay TodayRunDay { get; private set; }
        public RunDay TomorrowRunDay { get; private set; }

        public ReadOnlyCollection<Interval> Intervals { get; }
        public Interval SelectedInterval { get; set; }
        public Interval DefaultInterval { get; }
        public Interval RestOfDayInterval { get; }

        public ReadOnlyCollection<Genre> Genres { get; }
        public Genre SelectedGenre { get; set; }
        public Genre DefaultGenre { get; set; }

        public AppController()
        {
            UpdateDays();

            Intervals = new ReadOnlyCollection<Interval>(new List<Interval>
            {
                new Interval(Interval.IntervalType.AllDay),
                new Interval(Interval.IntervalType.RestOfDay),
                new Interval(Interval.IntervalType.Morning),
                new Interval(Interval.IntervalType.Afternoon),
                new Interval(Interval.IntervalType.Evening),
            });
            // Index 1 is the RestOfDay entry, so the default and the rest-of-day reference are the
            // same object; reordering the list changes both.
            DefaultInterval = Intervals[1];
            RestOfDayInterval = Intervals[1];
            SelectedInterval = DefaultInterval;

            Genres = new ReadOnlyCollection<Genre>(new List<Genre>
            {
                new Genre(Program.Genres.Unknown),
                new Genre(Program.Genres.Shows),
                new Genre(Program.Genres.Movies),
                new Genre(Program.Genres.Series),
                new Genre(Program.Genres.News),
                new Genre(Program.Genres.Sports),
                new Genre(Program.Genres.Documentaries),
                new Genre(Program.Genres.Kids),
            });
            // Index 0 is built from the Unknown constant (0), which Program.IsGenre treats as
            // matching every program.
            DefaultGenre = Genres[0];
            SelectedGenre = DefaultGenre;
        }

        public void CurrentDayHasChanged()
        {
            UpdateDays();
        }

        private void UpdateDays()
        {
            // Shifting back five hours makes a day start at 05:00: at 03:00 on the 10th this is
            // 22:00 on the 9th, so the 9th counts as today.
            var dateTime = DateTime.Now.AddHours(-5);

            RunDays = new ReadOnlyCollection<RunDay>(new List<RunDay>
            {
                new RunDay(dateTime.AddDays(-2)),
                new RunDay(dateTime.AddDays(-1)),
                new RunDay(dateTime.AddDays(0)),
                new RunDay(dateTime.AddDays(1)),
                new RunDay(dateTime.AddDays(2)),
                new RunDay(dateTime.AddDays(3)),
                new RunDay(dateTime.AddDays(4)),
                new RunDay(dateTime.AddDays(5)),
                new RunDay(dateTime.AddDays(6)),
                new RunDay(dateTime.AddDays(7)),
            });
            // Offsets run from -2 to +7, so index 1 is yesterday, 2 today and 3 tomorrow.
            DefaultRunDay = RunDays[2];
            YesterdayRunDay = RunDays[1];
            TodayRunDay = RunDays[2];
            TomorrowRunDay = RunDays[3];
            SelectedRunDay = DefaultRunDay;
        }
    }
}
