// Stand-in for the Prime31 Android notification plug-in (Prime31.EtceteraAndroid and
// AndroidNotificationConfiguration). Plain device stand-in: nothing reaches a device; it records the
// local notifications scheduled and cancelled so a test can read them.
using System.Collections.Generic;

namespace Prime31
{
    public class AndroidNotificationConfiguration
    {
        public long secondsFromNow;
        public string title;
        public string subtitle;
        public string tickerText;

        // Scheduling cancels the pending notification with this id first.
        public int cancelsNotificationId = -1;
        public string smallIcon;
        public int color;

        public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
        {
            this.secondsFromNow = secondsFromNow;
            this.title = title;
            this.subtitle = subtitle;
            this.tickerText = tickerText;
        }
    }

    public static class EtceteraAndroid
    {
        // The notifications still pending, by the id scheduleNotification returned.
        public static readonly Dictionary<int, AndroidNotificationConfiguration> scheduledNotifications =
            new Dictionary<int, AndroidNotificationConfiguration>();

        // Every id passed to cancelNotification, in order.
        public static readonly List<int> cancelledNotificationIds = new List<int>();

        static int _lastNotificationId;

        // Returns the id the notification is kept under. A configuration with cancelsNotificationId
        // set takes that id, replacing the pending one; otherwise it gets the next free id.
        public static int scheduleNotification(AndroidNotificationConfiguration notificationConfig)
        {
            int id;
            if (notificationConfig.cancelsNotificationId >= 0)
            {
                id = notificationConfig.cancelsNotificationId;
            }
            else
            {
                do { id = ++_lastNotificationId; } while (scheduledNotifications.ContainsKey(id));
            }
            scheduledNotifications[id] = notificationConfig;
            return id;
        }

        public static void cancelNotification(int notificationId)
        {
            cancelledNotificationIds.Add(notificationId);
            scheduledNotifications.Remove(notificationId);
        }

        public static void cancelAllNotifications()
        {
            scheduledNotifications.Clear();
        }
    }
}
