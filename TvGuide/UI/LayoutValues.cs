/*
 * Holds the sizes, margins, font sizes and spacing used by the guide's UI controls, each as a
 * public static field. Every value has a normal and a larger variant, picked by
 * ApplicationSettings.Instance.LargeFonts. The static constructor fills all fields on first use
 * and then subscribes to LargeFontsChanged. When the setting changes, every field is recomputed
 * before LayoutValuesChanged is raised, so handlers of that event read the values for the new
 * mode. Field names follow the pattern control, element, property.
 */
using System;
using System.Runtime.CompilerServices;
using TvGuide.Settings;

using Xamarin.Forms;

namespace TvGuide.UI
{
    public static class LayoutValues
    {
        /// <summary>
        /// UpdateLayoutValues assigns every one of these fields. Until the static constructor has
        /// run they hold their default values, but the constructor runs before any field can be
        /// read.
        /// </summary>
        public static double ChannelScheduleControl_This_WidthRequest;
        public static double ChannelHeaderControl_LogoImage_WidthRequest;
        public static double ChannelHeaderControl_LogoImage_HeightRequest;
        public static Thickness ChannelHeaderControl_LogoImage_Margin;
        public static Thickness ChannelHeaderControl_ChannelNameLabel_Margin;
        public static double ChannelHeaderControl_ChannelNameLabel_WidthRequest;
        public static double ChannelHeaderControl_ChannelNameLabel_FontSize;
        public static Thickness ChannelHeaderControl_SeperatorLine_Margin;
        public static double ChannelHeaderControl_SeperatorLine_WidthRequest;

        /// <summary>
        /// The stack layout's side margins plus its width match the schedule control's width: 5 +
        /// 200 + 5 = 210 in normal mode and 5 + 270 + 5 = 280 in large mode.
        /// </summary>
        public static Thickness ChannelScheduleControl_ProgramsStackLayout_Margin;
        public static double ChannelScheduleControl_ProgramsStackLayout_WidthRequest;

        public static double ChannelScheduleInfoControl_This_WidthRequest;
        public static Thickness ChannelScheduleInfoControl_This_Margin;
        public static double ChannelScheduleInfoControl_InfoLabel_FontSize;

        public static double ChannelScheduleProgramControl_This_WidthRequest;
        public static double ChannelScheduleProgramControl_TimeLabel_FontSize;
        public static double ChannelScheduleProgramControl_TitleLabel_FontSize;
        public static Thickness ChannelScheduleProgramControl_TitleLabel_Margin;
        public static double ChannelScheduleProgramControl_TitleLabel_WidthRequest;
        /// <summary>
        /// The star's left margin plus its width reaches the program control's right edge: 160 + 40
        /// = 200 in normal mode and 216 + 54 = 270 in large mode.
        /// </summary>
        public static Thickness ChannelScheduleProgramControl_StarImage_Margin;
        public static double ChannelScheduleProgramControl_StarImage_WidthRequest;
        public static double ChannelScheduleProgramControl_StarImage_HeightRequest;

        public static double ChannelScheduleProgramDetailsControl_This_Spacing;
        public static double ChannelScheduleProgramDetailsControl_DetailsLabel_FontSize;
        public static double ChannelScheduleProgramDetailsControl_ImdbImage_HeightRequest;

        public static double SelectedProgramsControl_This_HeightRequest;
        /// <summary>
        /// This is a Rectangle used as AbsoluteLayout bounds; its last component is one less than
        /// SelectedProgramsControl_This_HeightRequest (77 against 78, and 97 against 98).
        /// </summary>
        public static Rectangle SelectedProgramsControl_ScrollView_AbsoluteLayoutLayoutBounds;

        public static Thickness SelectedProgramEntryControl_This_Margin;
        public static double SelectedProgramEntryControl_This_WidthRequest;
        public static double SelectedProgramEntryControl_This_HeightRequest;

        public static Thickness SelectedProgramEntryControl_BackgroundBoxView_Margin;
        public static double SelectedProgramEntryControl_BackgroundBoxView_WidthRequest;
        public static double SelectedProgramEntryControl_BackgroundBoxView_HeightRequest;

        public static Thickness SelectedProgramEntryControl_Label_Margin;
        public static double SelectedProgramEntryControl_Label_WidthRequest;
        public static double SelectedProgramEntryControl_Label_FontSize;

        public static Thickness SelectedProgramEntryControl_StarImage_Margin;
        public static double SelectedProgramEntryControl_StarImage_WidthRequest;
        public static double SelectedProgramEntryControl_StarImage_HeightRequest;

        /// <summary>
        /// The star click box is a separate view from the star image so the tappable area can be
        /// larger than the image. Its margin plus its width ends at the entry's width: 160 + 40 =
        /// 200, or 230 + 40 = 270.
        /// </summary>
        public static Thickness SelectedProgramEntryControl_StarClickBoxView_Margin;
        public static double SelectedProgramEntryControl_StarClickBoxView_WidthRequest;
        public static double SelectedProgramEntryControl_StarClickBoxView_HeightRequest;

        public static Thickness SelectedProgramEntryControl_CalendarImage_Margin;
        public static double SelectedProgramEntryControl_CalendarImage_WidthRequest;
        public static double SelectedProgramEntryControl_CalendarImage_HeightRequest;

        public static Thickness SelectedProgramEntryControl_CalendarClickBoxView_Margin;
        public static double SelectedProgramEntryControl_CalendarClickBoxView_WidthRequest;
        public static double SelectedProgramEntryControl_CalendarClickBoxView_HeightRequest;

        public static double SearchPage_InfoLabel_FontSize;
        public static double SearchPage_DayLabel_FontSize;

        public static double SearchResultProgramControl_TimeLabel_FontSize;
        public static double SearchResultProgramControl_TitleLabel_FontSize;
        public static Thickness SearchResultProgramControl_TitleLabel_Margin;
        public static double SearchResultProgramControl_StarImage_WidthRequest;
        public static double SearchResultProgramControl_StarImage_HeightRequest;

        public static double SearchResultProgramDetailsControl_This_Spacing;
        public static Thickness SearchResultProgramDetailsControl_DetailsLabel_Margin;
        public static double SearchResultProgramDetailsControl_DetailsLabel_FontSize;
        public static double SearchResultProgramDetailsControl_ImdbImage_HeightRequest;

        public static double ImageLabelButton_Image_WidthRequest;
        public static double ImageLabelButton_Image_HeightRequest;
        public static double ImageLabelButton_Label_FontSize;

        /// <summary>
        /// The event starts with an empty handler, so it can be raised without a null check even
        /// when no control has subscribed. It is raised with a null sender because it belongs to no
        /// instance.
        /// </summary>
        public static event EventHandler LayoutValuesChanged = (e, x) => { };

        /// <summary>
        /// The values are computed before the class subscribes to the setting, so every field is
        /// filled before any change notification can arrive.
        /// </summary>
        static LayoutValues()
        {
            UpdateLayoutValues();
            ApplicationSettings.Instance.LargeFontsChanged += Instance_LargeFontsChanged;
        }

        /// <summary>
        /// The values are recomputed first and the event is raised afterwards. If the order were
        /// swapped, subscribers would re-read the values of the previous mode.
        /// </summary>
        private static void Instance_LargeFontsChanged(object sender, EventArgs e)
        {
            UpdateLayoutValues();
            LayoutValuesChanged(null, EventArgs.Empty);
        }

        /// <summary>
        /// Each assignment reads LargeFonts and picks the first value when it is true and the
        /// second when it is false. A new field needs both variants here, or it will keep its
        /// default of zero or an empty Thickness.
        /// </summary>
        private static void UpdateLayoutValues()
        {
            // Most widths grow from 200 to 270, or 210 to 280, and most font sizes from 14 to 18
            // in large mode.
            ChannelScheduleControl_This_WidthRequest = ApplicationSettings.Instance.LargeFonts ? 280 : 210;
            ChannelHeaderControl_LogoImage_WidthRequest = ApplicationSettings.Instance.LargeFonts ? 100 : 70;
            ChannelHeaderControl_LogoImage_HeightRequest = ApplicationSettings.Instance.LargeFonts ? 30 : 20;
            ChannelHeaderControl_LogoImage_Margin = ApplicationSettings.Instance.LargeFonts ? new Thickness(90, 12, 0, 0) : new Thickness(70, 10, 0, 0);
            ChannelHeaderControl_ChannelNameLabel_Margin = ApplicationSettings.Instance.LargeFonts ? new Thickness(5, 45, 0, 0) : new Thickness(5, 35, 0, 0);
            ChannelHeaderControl_ChannelNameLabel_WidthRequest = ApplicationSettings.Instance.LargeFonts ? 270 : 200;
            ChannelHeaderControl_ChannelNameLabel_FontSize = ApplicationSettings.Instance.LargeFonts ? 18 : 14;
            ChannelHeaderControl_SeperatorLine_Margin = ApplicationSettings.Instance.LargeFonts ? new Thickness(5, 72, 5, 0) : new Thickness(5, 55, 5, 0);
            ChannelHeaderControl_SeperatorLine_WidthRequest = ApplicationSettings.Instance.LargeFonts ? 270 : 200;

            // Some entries give the same value in both modes, such as this margin, the 2-unit
            // entry margin and the 40-wide click boxes. They still take part in the switch so
            // every field is set in the same way.
            ChannelScheduleControl_ProgramsStackLayout_Margin = ApplicationSettings.Instance.LargeFonts ? new Thickness(5, 5, 5, 10) : new Thickness(5, 5, 5, 10);
            ChannelScheduleControl_ProgramsStackLayout_WidthRequest = ApplicationSettings.Instance.LargeFonts ? 270 : 200;

            ChannelScheduleInfoControl_This_WidthRequest = ApplicationSettings.Instance.LargeFonts ? 260 : 190;
            ChannelScheduleInfoControl_This_Margin = ApplicationSettings.Instance.LargeFonts ? new Thickness(10, 90, 0, 0) : new Thickness(10, 70, 0, 0);
            ChannelScheduleInfoControl_InfoLabel_FontSize = ApplicationSettings.Instance.LargeFonts ? 18 : 14;

            ChannelScheduleProgramControl_This_WidthRequest = ApplicationSettings.Instance.LargeFonts ? 270 : 200;
            ChannelScheduleProgramControl_TimeLabel_FontSize = ApplicationSettings.Instance.LargeFonts ? 18 : 14;
            ChannelScheduleProgramControl_TitleLabel_FontSize = ApplicationSettings.Instance.LargeFonts ? 18 : 14;
            ChannelScheduleProgramControl_TitleLabel_Margin = ApplicationSettings.Instance.LargeFonts ? new Thickness(50, 0, 0, 0) : new Thickness(40, 0, 0, 0);
            ChannelScheduleProgramControl_TitleLabel_WidthRequest = ApplicationSettings.Instance.LargeFonts ? 192 : 138;
            ChannelScheduleProgramControl_StarImage_Margin = ApplicationSettings.Instance.LargeFonts ? new Thickness(216, 0, 0, 0) : new Thickness(160, 0, 0, 0);
            // Star and calendar images scale by 1.35 in large mode: 40 × 1.35 = 54 and 20 × 1.35 =
            // 27, which keeps their 2:1 shape.
            ChannelScheduleProgramControl_StarImage_WidthRequest = ApplicationSettings.Instance.LargeFonts ? 54 : 40;
            ChannelScheduleProgramControl_StarImage_HeightRequest = ApplicationSettings.Instance.LargeFonts ? 27 : 20;

            ChannelScheduleProgramDetailsControl_This_Spacing = ApplicationSettings.Instance.LargeFonts ? 7 : 5;
            ChannelScheduleProgramDetailsControl_DetailsLabel_FontSize = ApplicationSettings.Instance.LargeFonts ? 18 : 14;
            // The IMDb image height grows by a larger factor than the star images: 40 to 56 is
            // 1.4.
            ChannelScheduleProgramDetailsControl_ImdbImage_HeightRequest = ApplicationSettings.Instance.LargeFonts ? 56 : 40;

            SelectedProgramsControl_This_HeightRequest = ApplicationSettings.Instance.LargeFonts ? 98 : 78;
            SelectedProgramsControl_ScrollView_AbsoluteLayoutLayoutBounds = ApplicationSettings.Instance.LargeFonts ? new Rectangle(0, 1, 1, 97) : new Rectangle(0, 1, 1, 77);

            SelectedProgramEntryControl_This_Margin = ApplicationSettings.Instance.LargeFonts ? new Thickness(2, 2, 2, 2) : new Thickness(2, 2, 2, 2);
            SelectedProgramEntryControl_This_WidthRequest = ApplicationSettings.Instance.LargeFonts ? 270 : 200;
            SelectedProgramEntryControl_This_HeightRequest = ApplicationSettings.Instance.LargeFonts ? 105 : 73;
            SelectedProgramEntryControl_BackgroundBoxView_Margin = ApplicationSettings.Instance.LargeFonts ? new Thickness(1, 1, 0, 0) : new Thickness(1, 1, 0, 0);
            // In normal mode the background starts 1 unit in from the left and is 198 wide, so it
            // ends at 199 inside the 200-wide entry.
            SelectedProgramEntryControl_BackgroundBoxView_WidthRequest = ApplicationSettings.Instance.LargeFonts ? 268 : 198;
            SelectedProgramEntryControl_BackgroundBoxView_HeightRequest = ApplicationSettings.Instance.LargeFonts ? 91 : 71;
            SelectedProgramEntryControl_Label_Margin = ApplicationSettings.Instance.LargeFonts ? new Thickness(5, 2, 0, 0) : new Thickness(5, 2, 0, 0);
            SelectedProgramEntryControl_Label_WidthRequest = ApplicationSettings.Instance.LargeFonts ? 230 : 170;
            SelectedProgramEntryControl_Label_FontSize = ApplicationSettings.Instance.LargeFonts ? 18 : 14;
            SelectedProgramEntryControl_StarImage_Margin = ApplicationSettings.Instance.LargeFonts ? new Thickness(212, 4, 0, 0) : new Thickness(156, 4, 0, 0);
            SelectedProgramEntryControl_StarImage_WidthRequest = ApplicationSettings.Instance.LargeFonts ? 54 : 40;
            SelectedProgramEntryControl_StarImage_HeightRequest = ApplicationSettings.Instance.LargeFonts ? 27 : 20;
            SelectedProgramEntryControl_StarClickBoxView_Margin = ApplicationSettings.Instance.LargeFonts ? new Thickness(230, 0, 0, 0) : new Thickness(160, 0, 0, 0);
            SelectedProgramEntryControl_StarClickBoxView_WidthRequest = ApplicationSettings.Instance.LargeFonts ? 40 : 40;
            SelectedProgramEntryControl_StarClickBoxView_HeightRequest = ApplicationSettings.Instance.LargeFonts ? 40 : 35;
            // The calendar image is placed at the same left offset as the star image above it (156
            // or 212) and lower down, at a top offset of 50 or 63.
            SelectedProgramEntryControl_CalendarImage_Margin = ApplicationSettings.Instance.LargeFonts ? new Thickness(212, 63, 0, 0) : new Thickness(156, 50, 0, 0);
            SelectedProgramEntryControl_CalendarImage_WidthRequest = ApplicationSettings.Instance.LargeFonts ? 54 : 40;
            SelectedProgramEntryControl_CalendarImage_HeightRequest = ApplicationSettings.Instance.LargeFonts ? 27 : 20;
            // In normal mode the calendar click box runs from 38 down to 38 + 35 = 73, the entry's
            // full height.
            SelectedProgramEntryControl_CalendarClickBoxView_Margin = ApplicationSettings.Instance.LargeFonts ? new Thickness(230, 53, 0, 0) : new Thickness(160, 38, 0, 0);
            SelectedProgramEntryControl_CalendarClickBoxView_WidthRequest = ApplicationSettings.Instance.LargeFonts ? 40 : 40;
            SelectedProgramEntryControl_CalendarClickBoxView_HeightRequest = ApplicationSettings.Instance.LargeFonts ? 40 : 35;

            // The search page labels grow less than the other fonts: 18 to 20 and 20 to 24.
            SearchPage_InfoLabel_FontSize = ApplicationSettings.Instance.LargeFonts ? 20 : 18;
            SearchPage_DayLabel_FontSize = ApplicationSettings.Instance.LargeFonts ? 24 : 20;

            SearchResultProgramControl_TimeLabel_FontSize = ApplicationSettings.Instance.LargeFonts ? 18 : 14;
            SearchResultProgramControl_TitleLabel_FontSize = ApplicationSettings.Instance.LargeFonts ? 18 : 14;
            // Unlike the schedule title label, this margin also reserves room on the right (22 or
            // 28 units) next to the star image.
            SearchResultProgramControl_TitleLabel_Margin = ApplicationSettings.Instance.LargeFonts ? new Thickness(50, 0, 28, 0) : new Thickness(40, 0, 22, 0);
            SearchResultProgramControl_StarImage_WidthRequest = ApplicationSettings.Instance.LargeFonts ? 54 : 40;
            SearchResultProgramControl_StarImage_HeightRequest = ApplicationSettings.Instance.LargeFonts ? 27 : 20;

            SearchResultProgramDetailsControl_This_Spacing = ApplicationSettings.Instance.LargeFonts ? 7 : 5;
            SearchResultProgramDetailsControl_DetailsLabel_Margin = ApplicationSettings.Instance.LargeFonts ? new Thickness(50, 0, 0, 0) : new Thickness(40, 0, 0, 0);
            SearchResultProgramDetailsControl_DetailsLabel_FontSize = ApplicationSettings.Instance.LargeFonts ? 18 : 14;
            SearchResultProgramDetailsControl_ImdbImage_HeightRequest = ApplicationSettings.Instance.LargeFonts ? 56 : 40;

            // The image-button image stays square in both modes: 35 × 35 in normal mode and 50 ×
            // 50 in large mode.
            ImageLabelButton_Image_WidthRequest = ApplicationSettings.Instance.LargeFonts ? 50 : 35;
            ImageLabelButton_Image_HeightRequest = ApplicationSettings.Instance.LargeFonts ? 50 : 35;
            ImageLabelButton_Label_FontSize = ApplicationSettings.Instance.LargeFonts ? 18 : 14;
        }
    }
}
