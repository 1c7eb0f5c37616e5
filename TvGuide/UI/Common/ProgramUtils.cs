/*
 * Offers the actions a user can take on one TV program: toggling it in the selected-programs list,
 * copying its title or a full text summary to the clipboard, adding it to the device calendar, and
 * sharing it. ShowContextMenuAsync shows an action sheet and sends the user's choice to one of
 * these actions. AddToCalendarAsync and BuildAllText each build display text from the program's
 * title, times, channel name and optional punchline. The selection state lives in the
 * SelectedProgramsSettings singleton, which is read and changed here.
 */
using Common.Utils;
using System;
using System.Threading.Tasks;
using TvGuide.Data.TvData;
using TvGuide.Settings;
using TvGuide.Utils;
using Xamarin.Forms;
using static TvGuide.Settings.SelectedProgramsSettings;

namespace TvGuide.UI.Common
{
    internal static class ProgramUtils
    {
        /// <summary>
        /// Each action is matched by comparing the returned text with the AppResources label it was
        /// built from. If the returned text matches none of them, for example when the sheet is
        /// dismissed, nothing runs.
        /// </summary>
        internal static async Task ShowContextMenuAsync(Channel channel, Program program)
        {
            // The label offered depends on whether this channel–program pair is selected at the
            // moment the sheet opens.
            var actionToggleSelection = SelectedProgramsSettings.Instance.Contains(new SelectedProgramsSettings.ProgramEntry(channel, program)) ?
                AppResources.ChannelScheduleProgramControl_ActionDeselect : AppResources.ChannelScheduleProgramControl_ActionSelect;
            var actionCopyTitle = AppResources.ChannelScheduleProgramControl_ActionCopyTitle;
            var actionCopyAll = AppResources.ChannelScheduleProgramControl_ActionCopyAll;
            var actionAddToCalendar = AppResources.ChannelScheduleProgramControl_ActionAddToCalendar;
            var actionShare = AppResources.ChannelScheduleProgramControl_ActionShare;

            var choice = await Application.Current.MainPage.DisplayActionSheet(program.Title, null, null, actionToggleSelection, actionCopyTitle, actionCopyAll, actionAddToCalendar, actionShare);

            if (choice == actionToggleSelection)
            {
                // Membership is checked again after the await instead of reusing the earlier
                // result, so the toggle acts on the selection as it stands when the user picks.
                if (SelectedProgramsSettings.Instance.Contains(new SelectedProgramsSettings.ProgramEntry(channel, program)))
                {
                    SelectedProgramsSettings.Instance.Remove(new SelectedProgramsSettings.ProgramEntry(channel, program), false, false);
                }
                else
                {
                    SelectedProgramsSettings.Instance.Add(new SelectedProgramsSettings.ProgramEntry(channel, program), false, false);
                }
            }

            if (choice == actionCopyTitle)
            {
                await Xamarin.Essentials.Clipboard.SetTextAsync(program.Title);
            }

            if (choice == actionCopyAll)
            {
                // Copy-all and share both use the same BuildAllText summary; share also passes the
                // title as the share subject.
                await Xamarin.Essentials.Clipboard.SetTextAsync(BuildAllText(channel, program));
            }

            if (choice == actionAddToCalendar)
            {
                await AddToCalendarAsync(channel, program);
            }

            if (choice == actionShare)
            {
                await Xamarin.Essentials.Share.RequestAsync(BuildAllText(channel, program), program.Title);
            }
        }

        /// <summary>
        /// For a program titled "News" on channel "One" at 20:00 lasting 90 minutes, the entry is
        /// titled "TV: News - One". Its description starts "20:00-21:30 - One", then the title,
        /// then the punchline only when it is not blank, and after a blank line the app name.
        /// </summary>
        public static async Task AddToCalendarAsync(Channel channel, Program program)
        {
            string title = $"TV: {program.Title} - {channel.Name}";
            string description =
            $"{TimeUtil.GetTimeString(program.Time, TimeUtil.TimeFormats.Hour24)}-{TimeUtil.GetTimeString(program.Time + program.Duration, TimeUtil.TimeFormats.Hour24)} - {channel.Name}{Environment.NewLine}{program.Title}" +
            (!string.IsNullOrWhiteSpace(program.Punchline) ? $"{Environment.NewLine}{program.Punchline}" : string.Empty) +
            $"{Environment.NewLine}{Environment.NewLine}{Xamarin.Essentials.AppInfo.Name}";
            // The appointment is created through the platform implementation from
            // DependencyService. Start and end are converted to local time, and the end is the
            // start plus Duration.
            DependencyService.Get<IPlatformSpecificUtils>().AddCalendarAppointment(title, description,
                program.Time.ToLocalTime(), program.Time.ToLocalTime() + program.Duration);
        }

        /// <summary>
        /// Builds the multi-line summary: the title, then "start-end - channel" in 24-hour format,
        /// then the punchline and the description, each on its own line.
        /// </summary>
        private static string BuildAllText(Channel channel, Program program)
        {
            var result = program.Title;
            result += $"{Environment.NewLine}{TimeUtil.GetTimeString(program.Time, TimeUtil.TimeFormats.Hour24)}-{TimeUtil.GetTimeString(program.Time + program.Duration, TimeUtil.TimeFormats.Hour24)} - {channel.Name}";
            // Null, empty or whitespace-only punchlines and descriptions are left out, so no empty
            // lines are added.
            if (!string.IsNullOrWhiteSpace(program.Punchline))
            {
                result += $"{Environment.NewLine}{program.Punchline}";
            }
            if (!string.IsNullOrWhiteSpace(program.Description))
            {
                result += $"{Environment.NewLine}{program.Description}";
            }
            return result;
        }
    }
}
