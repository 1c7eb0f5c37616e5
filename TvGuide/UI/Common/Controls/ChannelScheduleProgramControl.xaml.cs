/*
 * Row for one program in a channel's schedule, showing the start time, the title, a star when the
 * program is among the selected programs, and a details text that a tap reveals. Init binds the
 * channel and program and subscribes to the add and remove events of SelectedProgramsSettings so
 * the star follows changes. Close removes those subscriptions and hides the details again. A long
 * press opens the ProgramUtils context menu, and GetDetailsText is also used by
 * SearchResultProgramControl.
 */
using System;
using System.Collections.Generic;
using TvGuide.Data;
using TvGuide.Data.TvData;
using TvGuide.Settings;
using TvGuide.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TvGuide.UI.Common.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChannelScheduleProgramControl : MR.Gestures.AbsoluteLayout
    {
        private Channel _channel;
        private Program _program;

        public ChannelScheduleProgramControl()
        {
            InitializeComponent();

            WidthRequest = LayoutValues.ChannelScheduleProgramControl_This_WidthRequest;
            _stackLayout.WidthRequest = LayoutValues.ChannelScheduleProgramControl_This_WidthRequest;
            _stackLayout.Spacing = LayoutValues.ChannelScheduleProgramDetailsControl_This_Spacing;
            _timeLabel.FontSize = LayoutValues.ChannelScheduleProgramControl_TimeLabel_FontSize;
            _titleLabel.FontSize = LayoutValues.ChannelScheduleProgramControl_TitleLabel_FontSize;
            _titleLabel.Margin = LayoutValues.ChannelScheduleProgramControl_TitleLabel_Margin;
            _titleLabel.WidthRequest = LayoutValues.ChannelScheduleProgramControl_TitleLabel_WidthRequest;
            _starImage.Margin = LayoutValues.ChannelScheduleProgramControl_StarImage_Margin;
            _starImage.WidthRequest = LayoutValues.ChannelScheduleProgramControl_StarImage_WidthRequest;
            _starImage.HeightRequest = LayoutValues.ChannelScheduleProgramControl_StarImage_HeightRequest;
            _starImage.Source = ImageSourceCache.GetImageSource("TvGuide.Assets.Images.star_on_16.png");
            _detailsLabel.FontSize = LayoutValues.ChannelScheduleProgramDetailsControl_DetailsLabel_FontSize;
        }

        /// <summary>
        /// Call Close before calling Init again on a reused control; otherwise a second pair of
        /// handlers is attached.
        /// </summary>
        public void Init(Channel channel, Program program)
        {
            _channel = channel;
            _program = program;

            _timeLabel.Text = TimeUtil.GetTimeString(program.Time, TimeUtil.TimeFormats.Hour24);
            _titleLabel.Text = program.Title;
            _detailsLabel.IsVisible = false;

            SelectedProgramsSettings.Instance.ProgramAdded += Instance_ProgramChanged;
            SelectedProgramsSettings.Instance.ProgramRemoved += Instance_ProgramChanged;
            UpdateStar();
        }

        /// <summary>
        /// Pair this with Init. While the handlers stay attached, the shared settings instance
        /// keeps a reference to this control.
        /// </summary>
        public void Close()
        {
            SelectedProgramsSettings.Instance.ProgramAdded -= Instance_ProgramChanged;
            SelectedProgramsSettings.Instance.ProgramRemoved -= Instance_ProgramChanged;
            _detailsLabel.IsVisible = false;
        }

        internal static string GetDetailsText(Program program)
        {
            var lines = new List<string>();
            // Lines go in this order: punchline, episode, the original title only when it differs
            // from the title, then the description. Blank entries are skipped.
            foreach (var text in new[] { program.Punchline, program.Episode, program.TitleOrig != program.Title ? program.TitleOrig : null, program.Description })
                if (!string.IsNullOrWhiteSpace(text))
                    lines.Add(text);

            // Genre 0 adds no line. Any other id adds its localized name, so a program with only a
            // genre set yields just that label.
            if (program.Genre != 0)
                lines.Add(new Genre(program.Genre).ToDisplayText());

            // Returns null rather than an empty string when nothing applies, so each caller can
            // substitute its own no-details text.
            return lines.Count > 0 ? string.Join(Environment.NewLine, lines) : null;
        }

        private void UpdateStar()
        {
            _starImage.IsVisible = SelectedProgramsSettings.Instance.Contains(new SelectedProgramsSettings.ProgramEntry(_channel, _program));
        }

        private void Instance_ProgramChanged(object sender, SelectedProgramsSettings.ProgramEventArgs e)
        {
            UpdateStar();
        }

        private void ChannelScheduleProgramControl_TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            // The text is rebuilt on every tap before visibility toggles, so the first tap shows
            // the details and the next tap hides them.
            _detailsLabel.Text = GetDetailsText(_program) ?? AppResources.ChannelScheduleProgramDetailsControl_NoProgramDetails;
            _detailsLabel.IsVisible = !_detailsLabel.IsVisible;
        }

        private async void ChannelScheduleProgramControl_OnLongPressing(object sender, MR.Gestures.LongPressEventArgs e)
        {
            await ProgramUtils.ShowContextMenuAsync(_channel, _program);
        }
    }
}
