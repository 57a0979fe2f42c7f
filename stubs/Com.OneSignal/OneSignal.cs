// Stand-in for the push service's SDK: the device's end of the service. It gives this device an
// id, keeps the app's handlers and the external user id and subscription, and lets the phone
// stand-in deliver and open notifications as the service does.
using System;
using System.Collections.Generic;
using Com.OneSignal.Abstractions;

namespace Com.OneSignal
{
    public class OneSignal
    {
        public delegate void IdsAvailableCallback(string playerID, string pushToken);

        public delegate void NotificationReceived(OSNotification notification);

        public delegate void NotificationOpened(OSNotificationOpenedResult result);

        public static OneSignal Current { get; } = new OneSignal();

        /// <summary>
        /// This device's id at the push service, made once per run.
        /// </summary>
        public Guid DeviceId { get; } = Guid.NewGuid();

        public string AppId { get; private set; }

        public string ExternalUserId { get; private set; }

        public bool Subscribed { get; private set; }

        private NotificationReceived received;

        private NotificationOpened opened;

        public Builder StartInit(string appId)
        {
            return new Builder(this, appId);
        }

        public void IdsAvailable(IdsAvailableCallback callback)
        {
            callback(DeviceId.ToString(), null);
        }

        public void SetExternalUserId(string externalId)
        {
            ExternalUserId = externalId;
        }

        public void RemoveExternalUserId()
        {
            ExternalUserId = null;
        }

        public void SetSubscription(bool enable)
        {
            Subscribed = enable;
        }

        /// <summary>
        /// The service delivers a notification to the running app.
        /// </summary>
        public void Deliver(string notificationId, Dictionary<string, object> additionalData)
        {
            received?.Invoke(Notification(notificationId, additionalData));
        }

        /// <summary>
        /// The user opens a notification.
        /// </summary>
        public void Open(string notificationId, Dictionary<string, object> additionalData)
        {
            opened?.Invoke(new OSNotificationOpenedResult { notification = Notification(notificationId, additionalData) });
        }

        private static OSNotification Notification(string notificationId, Dictionary<string, object> additionalData)
        {
            return new OSNotification { payload = new OSNotificationPayload { notificationID = notificationId, additionalData = additionalData } };
        }

        public class Builder
        {
            private readonly OneSignal oneSignal;

            private NotificationReceived received;

            private NotificationOpened opened;

            internal Builder(OneSignal oneSignal, string appId)
            {
                this.oneSignal = oneSignal;
                oneSignal.AppId = appId;
            }

            public Builder InFocusDisplaying(OSInFocusDisplayOption option)
            {
                return this;
            }

            public Builder HandleNotificationReceived(NotificationReceived handler)
            {
                received = handler;
                return this;
            }

            public Builder HandleNotificationOpened(NotificationOpened handler)
            {
                opened = handler;
                return this;
            }

            public void EndInit()
            {
                oneSignal.received = received;
                oneSignal.opened = opened;
            }
        }
    }
}
