/*
 * Builds one row of the selected-programs list for a single program entry and keeps its progress
 * bar current. The constructor sizes every child view from layout constants, stores the entry,
 * draws the initial progress and fills the label with the time range and channel, the title and an
 * optional punchline. UpdateProgress recomputes the entry's progress and widens a grey box over
 * the row in proportion to it. It returns true once progress reaches 1, which the owning list uses
 * to drop or rebuild rows. Tapping the star removes the entry from the selected-programs settings,
 * tapping the calendar adds the program to a calendar, and a long press opens a context menu.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Utils = TvGuide.Utils;

namespace TvGuide.UI.Common.Controls
{
    using Settings = TvGuide.Settings.SelectedProgramsSettings;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectedProgramEntryControl : MR.Gestures.AbsoluteLayout
    {
        public SelectedProgramEntryControl(Settings.ProgramEntry programEntry)
        {
            InitializeComponent();

            Margin = LayoutValues.SelectedProgramEntryControl_This_Margin;
            WidthRequest = LayoutValues.SelectedProgramEntryControl_This_WidthRequest;
            HeightRequest = LayoutValues.SelectedProgramEntryControl_This_HeightRequest;
            _backgroundBoxView.Margin = LayoutValues.SelectedProgramEntryControl_BackgroundBoxView_Margin;
            _backgroundBoxView.WidthRequest = LayoutValues.SelectedProgramEntryControl_BackgroundBoxView_WidthRequest;
            _backgroundBoxView.HeightRequest = LayoutValues.SelectedProgramEntryControl_BackgroundBoxView_HeightRequest;
            _label.Margin = LayoutValues.SelectedProgramEntryControl_Label_Margin;
            _label.WidthRequest = LayoutValues.SelectedProgramEntryControl_Label_WidthRequest;
            _label.FontSize = LayoutValues.SelectedProgramEntryControl_Label_FontSize;
            _starImage.Margin = LayoutValues.SelectedProgramEntryControl_StarImage_Margin;
            _starImage.WidthRequest = LayoutValues.SelectedProgramEntryControl_StarImage_WidthRequest;
            _starImage.HeightRequest = LayoutValues.SelectedProgramEntryControl_StarImage_HeightRequest;
            _starClickBoxView.Margin = LayoutValues.SelectedProgramEntryControl_StarClickBoxView_Margin;
            _starClickBoxView.WidthRequest = LayoutValues.SelectedProgramEntryControl_StarClickBoxView_WidthRequest;
            _starClickBoxView.HeightRequest = LayoutValues.SelectedProgramEntryControl_StarClickBoxView_HeightRequest;
            _calendarImage.Margin = LayoutValues.SelectedProgramEntryControl_CalendarImage_Margin;
            _calendarImage.WidthRequest = LayoutValues.SelectedProgramEntryControl_CalendarImage_WidthRequest;
            _calendarImage.HeightRequest = LayoutValues.SelectedProgramEntryControl_CalendarImage_HeightRequest;
            _calendarClickBoxView.Margin = LayoutValues.SelectedProgramEntryControl_CalendarClickBoxView_Margin;
            _calendarClickBoxView.WidthRequest = LayoutValues.SelectedProgramEntryControl_CalendarClickBoxView_WidthRequest;
            _calendarClickBoxView.HeightRequest = LayoutValues.SelectedProgramEntryControl_CalendarClickBoxView_HeightRequest;

            // ProgramEntry has to be assigned before UpdateProgress and the text helpers, because
            // all of them read it.
            ProgramEntry = programEntry;

            // _progress starts at 0, so an entry whose progress is still 0 creates no progress box
            // here. Any larger value creates the box on this first call.
            UpdateProgress();

            var formattedString = new FormattedString();
            // Each span copies _label.FontSize, so the font size set from LayoutValues above must
            // already be in place when these spans are built.
            formattedString.Spans.Add(new Span { Text = GetTimeAndChannelText(ProgramEntry), FontAttributes = FontAttributes.None, FontSize = _label.FontSize });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine + GetTitleText(ProgramEntry), FontAttributes = FontAttributes.Bold, FontSize = _label.FontSize });
            // The italic third line is added only when the punchline has visible text. Otherwise
            // the label shows just two lines.
            if (!String.IsNullOrWhiteSpace(programEntry.Program.Punchline))
                formattedString.Spans.Add(new Span { Text = Environment.NewLine + programEntry.Program.Punchline, FontAttributes = FontAttributes.Italic, FontSize = _label.FontSize });
            _label.FormattedText = formattedString;

            _starImage.Source = Utils.ImageSourceCache.GetImageSource("TvGuide.Assets.Images.star_on_16.png");
            _calendarImage.Source = Utils.ImageSourceCache.GetImageSource("TvGuide.Assets.Images.calendar_16.png");
        }

        public Settings.ProgramEntry ProgramEntry { get; }

        /// <summary>
        /// Returns true when the recomputed progress is 1 or more. SelectedProgramsControl uses
        /// this to decide whether its list needs rebuilding.
        /// </summary>
        public bool UpdateProgress()
        {
            Progress = ProgramEntry.GetProgress();
            return Progress >= 1;
        }

        public void Close()
        {}
        
        private void Star_TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            // Removing the entry from the shared settings raises ProgramRemoved.
            // SelectedProgramsControl handles that event by rebuilding its list, which takes this
            // row out.
            Settings.Instance.Remove(ProgramEntry, false, false);
        }

        private async void Calendar_TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            await ProgramUtils.AddToCalendarAsync(ProgramEntry.Channel, ProgramEntry.Program);
        }

        private async void SelectedProgramEntryControl_OnLongPressing(object sender, MR.Gestures.LongPressEventArgs e)
        {
            await ProgramUtils.ShowContextMenuAsync(ProgramEntry.Channel, ProgramEntry.Program);
        }

        private double _progress;
        private double Progress
        {
            get { return _progress; }
            set
            {
                // Differences of 1E-10 or less are ignored, so repeated refreshes with an
                // unchanged value do not touch the layout.
                if (Math.Abs(_progress - value) > 1E-10)
                {
                    _progress = value;

                    // The progress box is created on the first real change of value. It is
                    // inserted at index 1, which draws it above the first child and below every
                    // later child.
                    if (_progressBoxView == null)
                    {
                        _progressBoxView = new BoxView();
                        _progressBoxView.BackgroundColor = Color.FromRgb(192, 192, 192);
                        // The box uses the same margin and height as the background box, so it
                        // overlays that box exactly and only its width varies.
                        _progressBoxView.Margin = LayoutValues.SelectedProgramEntryControl_BackgroundBoxView_Margin;
                        _progressBoxView.HeightRequest = LayoutValues.SelectedProgramEntryControl_BackgroundBoxView_HeightRequest;
                        Children.Insert(1, _progressBoxView);
                    }
                    // For example, with a background width request of 300 and a progress of 0.25,
                    // the width request becomes 75.
                    _progressBoxView.WidthRequest = LayoutValues.SelectedProgramEntryControl_BackgroundBoxView_WidthRequest * Progress;
                }
            }
        }

        private BoxView _progressBoxView;

        private static string GetTimeAndChannelText(Settings.ProgramEntry programEntry)
        {
            // Gives the start time and the end time (start plus duration), both in 24-hour form
            // and joined by "-", followed by " - " and the channel name.
            return Utils.TimeUtil.GetTimeString(programEntry.Program.Time, Utils.TimeUtil.TimeFormats.Hour24) + "-" +
                   Utils.TimeUtil.GetTimeString(programEntry.Program.Time + programEntry.Program.Duration, Utils.TimeUtil.TimeFormats.Hour24) + " - " +
                   programEntry.Channel.Name;
        }

        private static string GetTitleText(Settings.ProgramEntry programEntry)
        {
            return programEntry.Program.Title;
        }
    }
}
