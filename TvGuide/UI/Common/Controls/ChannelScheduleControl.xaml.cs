/*
 * Shows one channel's programs for a fixed run day, filtered by a time interval and a genre. When
 * the schedule carries an error or nothing matches, it shows an info control instead.
 * UpdateShownPrograms compares the matching programs with those already shown, removes and adds
 * program controls, and inserts new ones in start-time order. Program controls come from a static
 * pool shared by every instance: Close and removals return controls to it, and ClearCachedControls
 * empties it. A click on the info control's refresh button is passed on through the Refresh event.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TvGuide.Data;
using TvGuide.Controller;
using TvGuide.Data.TvData;

namespace TvGuide.UI.Common.Controls
{
	[XamlCompilationAttribute (XamlCompilationOptions.Compile)]
	public partial class ChannelScheduleControl : AbsoluteLayout
	{
        /// <summary>
        /// Starts with an empty handler, so Refresh can be raised without a null check even when
        /// nobody subscribes.
        /// </summary>
        public event EventHandler Refresh = (e, x) => { };
        private Schedule Schedule { get; }
        public Channel Channel { get; }
        public Interval Interval { get; private set; }
        public Genre Genre { get; private set; }
        public RunDay RunDay { get; private set; }

        /// <summary>
        /// Static, so controls released by any channel row can be reused by any other row before a
        /// new control is built.
        /// </summary>
        private static List<ChannelScheduleProgramControl> _unusedProgramsCache = new List<ChannelScheduleProgramControl>();
        public static void ClearCachedControls()
        {
            _unusedProgramsCache.Clear();
        }

        /// <summary>
        /// The keys are exactly the programs now on screen, and each value is the control that
        /// shows that program.
        /// </summary>
        private Dictionary<Program, ChannelScheduleProgramControl> _addedProgramsDictionary = new Dictionary<Program, ChannelScheduleProgramControl>();
        private ChannelScheduleInfoControl _channelScheduleInfoControl;


        public ChannelScheduleControl (Channel channel, Schedule schedule, RunDay runDay, Interval interval, Genre genre)
        {
            InitializeComponent();

            WidthRequest = LayoutValues.ChannelScheduleControl_This_WidthRequest;

            _programsStackLayout.Margin = LayoutValues.ChannelScheduleControl_ProgramsStackLayout_Margin;
            _programsStackLayout.WidthRequest = LayoutValues.ChannelScheduleControl_ProgramsStackLayout_WidthRequest;

            Channel = channel;
            Schedule = schedule;
            RunDay = runDay;
            Interval = interval;
            Genre = genre;

            // With an error, no program controls are ever built, and UpdateShownPrograms returns
            // early, so later Update calls show nothing more.
            if (!string.IsNullOrWhiteSpace(schedule.ErrorMessage))
            {
                ShowInfoControl(AppResources.ChannelScheduleControl_ScheduleErrorInfoText, true);
            }
            else
            {
                UpdateShownPrograms();
            }
        }

        public void Update(Interval interval, Genre genre)
        {
            // Rebuilds only when the interval or the genre changes, because RunDay cannot change
            // after construction.
            if (Interval != interval
                || Genre != genre)
            {
                Interval = interval;
                Genre = genre;

                UpdateShownPrograms();
            }
        }

        public void Close()
        {
            foreach(var controlClose in _addedProgramsDictionary.Values)
            {
                controlClose.Close();
            }

            // Closed controls go back to the pool and the dictionary is emptied, so a later
            // UpdateShownPrograms builds every row again.
            _unusedProgramsCache.AddRange(_addedProgramsDictionary.Values);
            _addedProgramsDictionary.Clear();
            _programsStackLayout.Children.Clear();
        }

        public void UpdateShownPrograms()
        {
            if (!string.IsNullOrWhiteSpace(Schedule.ErrorMessage))
            {
                return;
            }            

            // DateTime
            var now = DateTime.MinValue;
            // now and end bound the window; left at MinValue and MaxValue they mean no lower or
            // upper limit.
            var end = DateTime.MaxValue;

            var day = RunDay.ToDate();

            switch (Interval.Type)
            {
                case Interval.IntervalType.RestOfDay:
                    // Only today's "rest of day" starts from the current UTC time; for other days
                    // every program in the schedule passes the time test.
                    if (RunDay == AppController.Instance.TodayRunDay)
                    {
                        now = DateTime.UtcNow;
                    }
                    else
                    {
                        // Keep min and max
                    }
                    break;
                case Interval.IntervalType.Morning:
                    // Local noon converted to UTC; for example, at UTC+2 the bound is 10:00 UTC,
                    // and with no lower bound everything starting before it is kept.
                    end = new DateTime(day.Year, day.Month, day.Day, 12, 0, 0, 0, DateTimeKind.Local).ToUniversalTime();
                    break;
                case Interval.IntervalType.Afternoon:
                    now = new DateTime(day.Year, day.Month, day.Day, 12, 0, 0, DateTimeKind.Local).ToUniversalTime();
                    end = new DateTime(day.Year, day.Month, day.Day, 18, 0, 0, DateTimeKind.Local).ToUniversalTime();
                    break;
                case Interval.IntervalType.Evening:
                    now = new DateTime(day.Year, day.Month, day.Day, 18, 0, 0, DateTimeKind.Local).ToUniversalTime();
                break;
                case Interval.IntervalType.AllDay:
                    // Keep min and max
                    break;
            }

            // Programs
            var allPrograms = new List<Program>();
            foreach(var program in Schedule.Programs)
            {
                // Keeps a program that overlaps the window. For example, with an Afternoon window
                // of 12:00–18:00, a program at 11:30 lasting 45 minutes ends at 12:15, after
                // 12:00, so it is kept; a program starting at 18:00 is dropped because it does not
                // start before end.
                if (program.Time + program.Duration > now
                    && program.Time < end
                    && Genre.IsGenre(program))
                {
                    allPrograms.Add(program);
                }
            }

            // Remove unwanted
            var programsToRemove = new List<Program>();
            foreach (var program in _addedProgramsDictionary.Keys)
            {
                if (!allPrograms.Contains(program))
                {
                    programsToRemove.Add(program);
                }
            }

            foreach (var program in programsToRemove)
            {
                // The dictionary entry is read for removal, closing and pooling before the key
                // itself is removed.
                _programsStackLayout.Children.Remove(_addedProgramsDictionary[program]);
                _addedProgramsDictionary[program].Close();
                _unusedProgramsCache.Add(_addedProgramsDictionary[program]);
                _addedProgramsDictionary.Remove(program);
            }

            // Add missing
            var programsToAdd = new List<Program>();
            foreach(var program in allPrograms)
            {
                if (!_addedProgramsDictionary.ContainsKey(program))
                {
                    programsToAdd.Add(program);

                    ChannelScheduleProgramControl programControl;
                    if (_unusedProgramsCache.Count > 0)
                    {
                        // Takes the oldest pooled control; Init rebinds it to this channel and
                        // program whatever it showed before.
                        programControl = _unusedProgramsCache[0];
                        _unusedProgramsCache.RemoveAt(0);
                    }
                    else
                    {
                        programControl = new ChannelScheduleProgramControl();
                    }

                    programControl.Init(Channel, program);

                    _addedProgramsDictionary.Add(program, programControl);
                }
            }

            // Sort
            var sortedList = _addedProgramsDictionary.Keys.ToList().OrderBy(x => x.Time).ToList();

            // Add missing controls and reorder them
            foreach (var program in programsToAdd)
            {
                // Inserts at the program's place among all shown programs. For example, with A at
                // 10:00 and C at 12:00 shown, adding B at 11:00 gives the order [A, B, C], so B
                // goes in at index 1.
                _programsStackLayout.Children.Insert(sortedList.IndexOf(program), _addedProgramsDictionary[program]);
            }

            // Programs that fail the filter leave an empty list, which shows the info text without
            // a refresh button.
            if (allPrograms.Any())
            {
                HideInfoControl();
            }
            else
            {
                ShowInfoControl(AppResources.ChannelScheduleControl_NoProgramsInfoText, false);
            }
        }

        /// <summary>
        /// Any earlier info control is removed first, so only one is shown and its handler is
        /// attached only once.
        /// </summary>
        private void ShowInfoControl(string infoText, bool showRefreshButton)
        {
            // Remove earlier
            HideInfoControl();

            // Create control
            _channelScheduleInfoControl = new ChannelScheduleInfoControl(infoText, showRefreshButton);

            // Handle tap
            _channelScheduleInfoControl.RefreshClicked += _channelScheduleInfoControl_RefreshClicked;

            // Show control
            Children.Add(_channelScheduleInfoControl);
        }
 
        /// <summary>
        /// The null check lets this be called when no info control is shown.
        /// </summary>
        private void HideInfoControl()
        {
            if (_channelScheduleInfoControl != null)
            {
                // Hide control
                Children.Remove(_channelScheduleInfoControl);

                // Stop to handle tap
                _channelScheduleInfoControl.RefreshClicked -= _channelScheduleInfoControl_RefreshClicked;

                // Delete instance
                _channelScheduleInfoControl = null;
            }
        }

        private void _channelScheduleInfoControl_RefreshClicked(object sender, EventArgs e)
        {
            // Passes this control as the sender, so listeners can tell which channel row asked to
            // refresh.
            Refresh(this, EventArgs.Empty);
        }
    }
}
