// Stand-in for the Prime31 remote notification plug-in (Prime31.GoogleCloudMessaging). Plain device
// stand-in: it keeps the sender id it was registered with and answers nothing (no token, no
// notification ever arrives).
namespace Prime31
{
    public static class GoogleCloudMessaging
    {
        // The sender id of the last register call; null when never registered or unregistered.
        public static string registeredSenderId { get; private set; }

        public static void register(string gcmSenderId)
        {
            registeredSenderId = gcmSenderId;
        }

        public static void unRegister()
        {
            registeredSenderId = null;
        }

        // No notification is waiting, so nothing is raised.
        public static void checkForNotifications()
        {
        }
    }
}
