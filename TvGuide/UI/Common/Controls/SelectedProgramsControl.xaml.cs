/*
 * Shows the selected programs for one run day as a list of entry rows kept in start-time order.
 * The constructor and three settings events (program added, program removed, and the option to
 * remove old programs changing) all call UpdatePrograms. UpdatePrograms compares the settings'
 * list for the day with the rows already shown, removes rows that are no longer selected or are
 * finished while that option is on, and inserts the missing rows at their sorted positions. When
 * the list is empty the control collapses to zero height, and IsEmptyChanged is raised whenever
 * the empty state flips. UpdateProgress is called from outside to refresh each row's bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TvGuide;


using Utils = TvGuide.Utils;
using Data = TvGuide.Data;

namespace TvGuide.UI.Common.Controls
{
    using Settings = TvGuide.Settings.SelectedProgramsSettings;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectedProgramsControl : AbsoluteLayout
    {
        public SelectedProgramsControl(Data.RunDay runDay)
        {
            InitializeComponent();

            AbsoluteLayout.SetLayoutBounds(_scrollView, LayoutValues.SelectedProgramsControl_ScrollView_AbsoluteLayoutLayoutBounds);
            _runDay = runDay;

            Settings.Instance.ProgramAdded += Instance_ProgramAdded;
            Settings.Instance.ProgramRemoved += Instance_ProgramRemoved;
            TvGuide.Settings.ApplicationSettings.Instance.RemoveOldProgramsFromScheduleChanged += Instance_RemoveOldProgramsFromScheduleChanged;

            // Starts collapsed; UpdatePrograms then sets the real height, depending on whether any
            // rows were added.
            HeightRequest = 0;
            UpdatePrograms();
        }

        public bool IsEmpty
        {
            get { return _isEmpty; }
            private set
            {
                if (_isEmpty != value)
                {
                    _isEmpty = value;
                    // The event fires only when the value actually changes. During construction it
                    // goes to the default empty delegate, because no outside handler can be
                    // attached yet.
                    IsEmptyChanged(this, new EventArgs());
                }
            }
        }

        public void UpdateProgress()
        {
            bool resortEntries = false;
            foreach (SelectedProgramEntryControl programEntryControl in _programsStackLayout.Children)
                resortEntries |= programEntryControl.UpdateProgress();

            // Finished rows are removed only when the option is on. Otherwise they stay in the
            // list with a full bar, and no rebuild is needed.
            if (resortEntries && TvGuide.Settings.ApplicationSettings.Instance.RemoveOldProgramsFromSchedule)
                UpdatePrograms();
        }

        private void Instance_ProgramAdded(object sender, Settings.ProgramEventArgs e)
        {
            UpdatePrograms();
        }

        private void Instance_ProgramRemoved(object sender, Settings.ProgramEventArgs e)
        {
            UpdatePrograms();
        }

        private void Instance_RemoveOldProgramsFromScheduleChanged(object sender, EventArgs e)
        {
            UpdatePrograms();
        }

        private void UpdatePrograms()
        {
            List<Settings.ProgramEntry> selectedPrograms = Settings.Instance.GetPrograms(_runDay);

            // Get program entries which must be removed from selected programs control
            List<SelectedProgramEntryControl> programsToRemove = new List<SelectedProgramEntryControl>();
            foreach (SelectedProgramEntryControl programEntryControl in _programsStackLayout.Children)
            {
                // A row is kept only if its entry is still in the day's list and it is not a
                // finished program that has to be hidden.
                if (!selectedPrograms.Contains(programEntryControl.ProgramEntry)
                    || (TvGuide.Settings.ApplicationSettings.Instance.RemoveOldProgramsFromSchedule && (programEntryControl.ProgramEntry.GetProgress() >= 1)))
                {
                    programsToRemove.Add(programEntryControl);
                }
            }

            // Remove program entries from selected programs control
            foreach (SelectedProgramEntryControl programEntryControl in programsToRemove)
            {
                // Rows are collected first and removed afterwards, because changing Children while
                // enumerating it would throw.
                _programsStackLayout.Children.Remove(programEntryControl);
                programEntryControl.Close();
            }

            // Get program entries which must be added to selected programs control
            List<Settings.ProgramEntry> programsToAdd = new List<Settings.ProgramEntry>();
            foreach (Settings.ProgramEntry programEntry in selectedPrograms)
            {
                // This uses the same filter as the removal pass, so a hidden finished program is
                // not added back in the same call.
                if (TvGuide.Settings.ApplicationSettings.Instance.RemoveOldProgramsFromSchedule && (programEntry.GetProgress() >= 1))
                    continue;

                bool programIsAlreadyAdded = false;
                foreach (Xamarin.Forms.View view in _programsStackLayout.Children)
                {
                    // Rows already on screen are matched by Equals, so an entry that is already
                    // shown never gets a second row.
                    if (((SelectedProgramEntryControl)view).ProgramEntry.Equals(programEntry))
                    {
                        programIsAlreadyAdded = true;
                        break;
                    }
                }
                if (!programIsAlreadyAdded)
                    programsToAdd.Add(programEntry);
            }

            // Add program entries to selected programs control
            foreach (Settings.ProgramEntry programEntry in programsToAdd)
            {
                // The new row goes before the first row whose start time is strictly later, or at
                // the end if there is none. Example: with rows at 18:00 and 20:00, a new 19:00
                // entry goes to index 1, while a new 20:00 entry goes after the existing 20:00
                // row, at the end.
                int insertPos = _programsStackLayout.Children.Count;
                for (int i = 0; i < _programsStackLayout.Children.Count; ++i)
                {
                    if (((SelectedProgramEntryControl)_programsStackLayout.Children[i]).ProgramEntry.Program.Time > programEntry.Program.Time)
                    {
                        insertPos = i;
                        break;
                    }
                }

                SelectedProgramEntryControl programEntryControl = new SelectedProgramEntryControl(programEntry);
                _programsStackLayout.Children.Insert(insertPos, programEntryControl);
            }

            // The height is set from the final row count, so removing the last row collapses the
            // control and raises IsEmptyChanged with IsEmpty true.
            if (_programsStackLayout.Children.Any())
            {
                IsEmpty = false;
                HeightRequest = LayoutValues.SelectedProgramsControl_This_HeightRequest;
            }
            else
            {
                IsEmpty = true;
                HeightRequest = 0;
            }
        }

        public event EventHandler IsEmptyChanged = delegate { };
        private bool _isEmpty = true;
        private readonly Data.RunDay _runDay;
    }
}
