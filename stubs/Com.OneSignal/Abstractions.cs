// Stand-in for the push service SDK's notification types: only the members that the app reads.
using System.Collections.Generic;

namespace Com.OneSignal.Abstractions
{
    public enum OSInFocusDisplayOption
    {
        None,
        InAppAlert,
        Notification
    }

    public class OSNotificationPayload
    {
        public string notificationID;

        public Dictionary<string, object> additionalData;
    }

    public class OSNotification
    {
        public OSNotificationPayload payload;
    }

    public class OSNotificationOpenedResult
    {
        public OSNotification notification;
    }
}
