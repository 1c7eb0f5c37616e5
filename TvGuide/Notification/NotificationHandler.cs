/*
 * Keeps device local notifications in step with the programs the user has selected. Init
 * subscribes to the selected-programs add and remove events and to changes of the notification
 * lead time, then schedules a notification for each already selected entry whose alert moment is
 * still ahead. A lead-time change cancels the notifications of all current entries and schedules
 * them again with the new offset. Each notification is keyed by an id built from the entry's
 * channel id and start ticks, so adding and removing the same entry target the same scheduled
 * notification.
 */
using System;
using Plugin.LocalNotification;
using TvGuide.Settings;
using TvGuide.Utils;
using Xamarin.Essentials;

namespace TvGuide.Notification
{
    class NotificationHandler
    {
        public void Init()
        {
            SelectedProgramsSettings.Instance.ProgramAdded += Instance_ProgramAdded;
            SelectedProgramsSettings.Instance.ProgramRemoved += Instance_ProgramRemoved;
            ApplicationSettings.Instance.NotificationTimeChanged += Instance_NotificationTimeChanged;
            AddAllNotifications();
        }

        void Instance_ProgramAdded(object sender, SelectedProgramsSettings.ProgramEventArgs e)
        {
            AddNotification(e.ProgramEntry);
        }

        void Instance_ProgramRemoved(object sender, SelectedProgramsSettings.ProgramEventArgs e)
        {
            RemoveNotification(e.ProgramEntry);
        }

        void Instance_NotificationTimeChanged(object sender, EventArgs e)
        {
            RemoveAllNotifications();
            AddAllNotifications();
        }

        void AddNotification(SelectedProgramsSettings.ProgramEntry programEntry)
        {
            // NotificationTime is a count of minutes before the start: a program at 20:00 UTC with
            // a setting of 15 gives 19:45, and with the default 0 the alert falls at the start
            // itself.
            DateTime notificationTime = programEntry.Program.Time.AddMinutes(-ApplicationSettings.Instance.NotificationTime);

            // Entries whose alert moment has passed are skipped, so nothing is scheduled in the
            // past; the check is against UtcNow, matching the UTC kind that ProgramEntry gives
            // times it deserializes.
            if (notificationTime > DateTime.UtcNow)
            {
                int notificationId = GetNotificationId(programEntry);
                // Text is the start and end time from TimeUtil in 24-hour form, then the channel
                // name and the program title.
                string description = TimeUtil.GetTimeString(programEntry.Program.Time, TimeUtil.TimeFormats.Hour24) +
                                     "-" +
                                     TimeUtil.GetTimeString(programEntry.Program.Time + programEntry.Program.Duration, TimeUtil.TimeFormats.Hour24) +
                                     " - " + programEntry.Channel.Name + " - " + programEntry.Program.Title;

                // The schedule takes local time, hence the ToLocalTime conversion of the UTC alert
                // moment.
                NotificationRequest notification = new NotificationRequest
                {
                    NotificationId = notificationId,
                    Title = AppInfo.Name,
                    Subtitle = string.Empty,
                    Description = description,
                    Schedule = new NotificationRequestSchedule
                        {
                            NotifyTime = notificationTime.ToLocalTime(),
                            RepeatType = NotificationRepeat.No,
                        }
                };

                LocalNotificationCenter.Current.Show(notification);
            }
        }

        void AddAllNotifications()
        {
            foreach (var programEntry in SelectedProgramsSettings.Instance.GetPrograms())
                AddNotification(programEntry);
        }

        void RemoveAllNotifications()
        {
            foreach (var programEntry in SelectedProgramsSettings.Instance.GetPrograms())
                RemoveNotification(programEntry);
        }

        void RemoveNotification(SelectedProgramsSettings.ProgramEntry programEntry)
        {
            int notificationId = GetNotificationId(programEntry);
            LocalNotificationCenter.Current.Cancel(notificationId);
        }

        static int GetNotificationId(SelectedProgramsSettings.ProgramEntry programEntry)
        {
            // Built from the same string as ProgramEntry.GetHashCode, so entries that compare
            // equal yield one id and Cancel reaches the notification that Show created.
            return (programEntry.Channel.Id + programEntry.Program.Time.Ticks.ToString()).GetHashCode();
        }
    }
}
