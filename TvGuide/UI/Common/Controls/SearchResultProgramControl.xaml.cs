/*
 * Row for one program in search results, showing the start time, a title block with channel name,
 * duration and bold title, a star for selected programs, and details that a tap toggles. Init
 * binds the channel and program and subscribes to the SelectedProgramsSettings add and remove
 * events so the star stays current. Details text comes from
 * ChannelScheduleProgramControl.GetDetailsText, and a long press opens the ProgramUtils context
 * menu.
 */
using System;
using TvGuide.Data.TvData;
using TvGuide.Settings;
using TvGuide.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TvGuide.UI.Common.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchResultProgramControl : MR.Gestures.AbsoluteLayout
    {
        private Channel _channel;
        private Program _program;

        public SearchResultProgramControl(double width)
        {
            InitializeComponent();

            // A width of zero or less leaves the stack layout's width request unchanged.
            if (width > 0)
                _stackLayout.WidthRequest = width;
            _stackLayout.Spacing = LayoutValues.SearchResultProgramDetailsControl_This_Spacing;
            _timeLabel.FontSize = LayoutValues.SearchResultProgramControl_TimeLabel_FontSize;
            _titleLabel.FontSize = LayoutValues.SearchResultProgramControl_TitleLabel_FontSize;
            _titleLabel.Margin = LayoutValues.SearchResultProgramControl_TitleLabel_Margin;
            _starImage.WidthRequest = LayoutValues.SearchResultProgramControl_StarImage_WidthRequest;
            _starImage.HeightRequest = LayoutValues.SearchResultProgramControl_StarImage_HeightRequest;
            _starImage.Source = ImageSourceCache.GetImageSource("TvGuide.Assets.Images.star_on_16.png");
            _detailsLabel.Margin = LayoutValues.SearchResultProgramDetailsControl_DetailsLabel_Margin;
            _detailsLabel.FontSize = LayoutValues.SearchResultProgramDetailsControl_DetailsLabel_FontSize;
        }

        public void Init(Channel channel, Program program)
        {
            _channel = channel;
            _program = program;

            _timeLabel.Text = TimeUtil.GetTimeString(program.Time, TimeUtil.TimeFormats.Hour24);

            var formattedString = new FormattedString();
            // The int cast truncates the duration's minutes, so 45.9 minutes shows as 45, followed
            // by the localized minutes word.
            formattedString.Spans.Add(new Span { Text = $"{channel.Name} ({(int)program.Duration.TotalMinutes} {AppResources.SearchResultProgramControl_Minutes})", FontSize = _titleLabel.FontSize });
            // The title goes on a new line in bold, at the same font size as the label.
            formattedString.Spans.Add(new Span { Text = Environment.NewLine + program.Title, FontAttributes = FontAttributes.Bold, FontSize = _titleLabel.FontSize });
            _titleLabel.FormattedText = formattedString;

            // Subscribing to the shared settings instance lets the star update when the program is
            // added or removed elsewhere.
            SelectedProgramsSettings.Instance.ProgramAdded += Instance_ProgramChanged;
            SelectedProgramsSettings.Instance.ProgramRemoved += Instance_ProgramChanged;
            UpdateStar();
        }

        private void UpdateStar()
        {
            _starImage.IsVisible = SelectedProgramsSettings.Instance.Contains(new SelectedProgramsSettings.ProgramEntry(_channel, _program));
        }

        private void Instance_ProgramChanged(object sender, SelectedProgramsSettings.ProgramEventArgs e)
        {
            UpdateStar();
        }

        private void SearchResultProgramControl_TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            // Uses this control's own no-details text when GetDetailsText returns null. The text
            // is rebuilt before each toggle.
            _detailsLabel.Text = ChannelScheduleProgramControl.GetDetailsText(_program) ?? AppResources.SearchResultProgramDetailsControl_NoProgramDetails;
            _detailsLabel.IsVisible = !_detailsLabel.IsVisible;
        }

        private async void SearchResultProgramControl_OnLongPressing(object sender, MR.Gestures.LongPressEventArgs e)
        {
            await ProgramUtils.ShowContextMenuAsync(_channel, _program);
        }
    }
}
