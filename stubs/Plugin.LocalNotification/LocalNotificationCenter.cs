// Stand-in for Plugin.LocalNotification (not available here): keeps scheduled and cancelled notifications for the host to show.
using System;
using System.Collections.Generic;

namespace Plugin.LocalNotification
{
    public enum NotificationRepeat { No, Daily, Weekly }

    public class NotificationRequestSchedule
    {
        public DateTime? NotifyTime { get; set; }
        public NotificationRepeat RepeatType { get; set; }
    }

    public class NotificationRequest
    {
        public int NotificationId { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Description { get; set; }
        public NotificationRequestSchedule Schedule { get; set; } = new NotificationRequestSchedule();
    }

    public class LocalNotificationCenter
    {
        public static LocalNotificationCenter Current { get; } = new LocalNotificationCenter();

        public Dictionary<int, NotificationRequest> Scheduled { get; } = new Dictionary<int, NotificationRequest>();
        public List<int> Cancelled { get; } = new List<int>();

        /// <summary>
        /// This only stores the request by id, replacing any earlier one with the same id; nothing
        /// is shown or scheduled on a device.
        /// </summary>
        public bool Show(NotificationRequest request)
        {
            Scheduled[request.NotificationId] = request;
            return true;
        }

        public bool Cancel(params int[] notificationIds)
        {
            foreach (int id in notificationIds)
            {
                Scheduled.Remove(id);
                Cancelled.Add(id);
            }
            return true;
        }
    }
}
