/*
 * Lets the user pick a run day, interval and genre filter, reading the choices and current
 * selections from the shared AppController instance and writing the result back to it. The
 * constructor fills three pickers in the order of the controller's lists and preselects the entry
 * equal to the current selection, so each picker index matches a list index. Clear resets the
 * selections to the controller's defaults, and Apply copies the picked entries by index. Both then
 * pop the navigation stack to its root without animation.
 */
using System;
using TvGuide.Controller;
using TvGuide.Data;
using Xamarin.Forms;

namespace TvGuide.UI.Common.Pages
{
    public partial class SelectFilterPage
    {
        public SelectFilterPage()
        {
            InitializeComponent();
            
            Title = AppResources.SelectFilterPage_Title;

            _dayLabel.Text = AppResources.SelectFilterPage_DayLabel;
            _intervalLabel.Text = AppResources.SelectFilterPage_IntervalLabel;
            _genreLabel.Text = AppResources.SelectFilterPage_GenreLabel;
            _clearButton.Text = AppResources.SelectFilterPage_ClearButton;
            _applyButton.Text = AppResources.SelectFilterPage_ApplyButton;

            // Each item is added before the comparison, so Count - 1 is its own index. For
            // example, if the selected day is third in RunDays, SelectedIndex becomes 2. The
            // interval and genre loops follow the same pattern.
            foreach (var runDay in AppController.Instance.RunDays)
            {
                _dayPicker.Items.Add(runDay.ToDisplayText());

                if (runDay == AppController.Instance.SelectedRunDay)
                {
                    _dayPicker.SelectedIndex = _dayPicker.Items.Count - 1;
                }
            }

            foreach (var interval in AppController.Instance.Intervals)
            {
                _intervalPicker.Items.Add(interval.ToDisplayText());

                if (interval == AppController.Instance.SelectedInterval)
                {
                    _intervalPicker.SelectedIndex = _intervalPicker.Items.Count - 1;
                }
            }

            foreach (var genre in AppController.Instance.Genres)
            {
                _genrePicker.Items.Add(genre.ToDisplayText());

                if (genre == AppController.Instance.SelectedGenre)
                {
                    _genrePicker.SelectedIndex = _genrePicker.Items.Count - 1;
                }
            }
        }

        private void _dayPicker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void _intervalPicker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void _genrePicker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private async void _clearButton_OnClicked(object sender, EventArgs e)
        {
            // The pickers' current values are ignored here, so any change made on this page is
            // dropped in favour of the defaults.
            AppController.Instance.SelectedRunDay = AppController.Instance.DefaultRunDay;
            AppController.Instance.SelectedInterval = AppController.Instance.DefaultInterval;
            AppController.Instance.SelectedGenre = AppController.Instance.DefaultGenre;

            await Navigation.PopToRootAsync(false);
        }

        private async void _applyButton_OnClicked(object sender, EventArgs e)
        {
            // Indices map straight back into the lists used to fill the pickers, so RunDays,
            // Intervals and Genres must keep the same order between construction and this click.
            AppController.Instance.SelectedRunDay = AppController.Instance.RunDays[_dayPicker.SelectedIndex];
            AppController.Instance.SelectedInterval = AppController.Instance.Intervals[_intervalPicker.SelectedIndex];
            AppController.Instance.SelectedGenre = AppController.Instance.Genres[_genrePicker.SelectedIndex];

            await Navigation.PopToRootAsync(false);
        }
    }
}
