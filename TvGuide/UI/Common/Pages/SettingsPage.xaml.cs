/*
 * Settings form for text size, removal of old programs and notification lead time, backed by
 * ApplicationSettings. The constructor fills each picker and selects the current value. The apply
 * button writes all three values back and returns to the root page.
 */
using System;
using System.Collections.Generic;
using TvGuide.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TvGuide.UI.Common.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Offered lead times in minutes; 0 is shown with the "now" text.
        /// </summary>
        private readonly List<int> _notificationMinutes = new List<int> { 0, 5, 10, 15, 30, 60 };

        public SettingsPage()
        {
            InitializeComponent();

            Title = AppResources.SettingsPage_Title;

            _textSizeLabel.Text = AppResources.SettingsPage_TextSizeLabel;
            _textSizePicker.Items.Add(AppResources.SettingsPage_TextSizeSmall);
            _textSizePicker.Items.Add(AppResources.SettingsPage_TextSizelarge);
            // Picker indices map to settings as follows: for text size, 0 is small and 1 is large.
            // The old-programs picker below is reversed, with 0 meaning yes and 1 meaning no.
            _textSizePicker.SelectedIndex = ApplicationSettings.Instance.LargeFonts ? 1 : 0;

            _removeOldProgramsLabel.Text = AppResources.SettingsPage_RemoveOldProgramsFromScheduleLabel;
            _removeOldProgramsPicker.Items.Add(AppResources.SettingsPage_RemoveOldProgramsFromScheduleYes);
            _removeOldProgramsPicker.Items.Add(AppResources.SettingsPage_RemoveOldProgramsFromScheduleNo);
            _removeOldProgramsPicker.SelectedIndex = ApplicationSettings.Instance.RemoveOldProgramsFromSchedule ? 0 : 1;

            _notificationTimeLabel.Text = AppResources.SettingsPage_NotificationTimeLabel;
            // A stored lead time that is not in the list, such as 20, is inserted and the list
            // re-sorted to 0, 5, 10, 15, 20, 30, 60 so it can be selected.
            if (!_notificationMinutes.Contains(ApplicationSettings.Instance.NotificationTime))
            {
                _notificationMinutes.Add(ApplicationSettings.Instance.NotificationTime);
                _notificationMinutes.Sort();
            }
            foreach (int minutes in _notificationMinutes)
                _notificationTimePicker.Items.Add(minutes == 0 ? AppResources.SettingsPage_NotificationTimeNowText : $"{minutes} {AppResources.SettingsPage_NotificationTimeMinutesText}");
            // IndexOf runs after that insertion, so the current value is always found.
            _notificationTimePicker.SelectedIndex = _notificationMinutes.IndexOf(ApplicationSettings.Instance.NotificationTime);

            _applyButton.Text = AppResources.SettingsPage_ApplyButton;
        }

        private async void _applyButton_OnClicked(object sender, EventArgs e)
        {
            ApplicationSettings.Instance.LargeFonts = _textSizePicker.SelectedIndex == 1;
            ApplicationSettings.Instance.RemoveOldProgramsFromSchedule = _removeOldProgramsPicker.SelectedIndex == 0;
            // The index maps back through the same list, including any inserted value.
            ApplicationSettings.Instance.NotificationTime = _notificationMinutes[_notificationTimePicker.SelectedIndex];

            // Returns to the first page of the navigation stack without animation.
            await Navigation.PopToRootAsync(false);
        }
    }
}
