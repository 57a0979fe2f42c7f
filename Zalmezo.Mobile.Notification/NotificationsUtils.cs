/*
 * Keeps notification state for the whole process in static fields. Received and opened
 * notifications build up in two lists through the Add methods until a Clear call empties them. The
 * preferences sit in a single slot that each Set call overwrites. ClearNotificationsData resets
 * all three at once, and every other method touches only its own store.
 */
using System.Collections.Generic;

namespace Zalmezo.Mobile.Notification
{
    /// <summary>
    /// Notification data of the running app: the notifications received and opened, waiting to be
    /// reported, and the preferences of the last one opened.
    /// </summary>
    public static class NotificationsUtils
    {
        #region Private members

        private static readonly List<ZalmezoNotification> notificationsReceived = new List<ZalmezoNotification>();

        private static readonly List<ZalmezoNotification> notificationsOpened = new List<ZalmezoNotification>();

        private static ZalmezoNotifications notificationPreferences;

        #endregion Private members

        #region Properties

        /// <summary>
        /// Returns the stored list itself rather than a copy, so anything a caller adds or removes
        /// through it changes what the Add and Clear methods work on. ListNotificationsOpened
        /// behaves the same way.
        /// </summary>
        public static List<ZalmezoNotification> ListNotificationsReceived
        {
            get
            {
                return notificationsReceived;
            }
        }

        public static List<ZalmezoNotification> ListNotificationsOpened
        {
            get
            {
                return notificationsOpened;
            }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// No duplicate or null check is made here or in AddNotificationOpened, so the same
        /// notification added twice appears twice, and a null argument is stored as a null entry.
        /// </summary>
        public static void AddNotificationReceived(ZalmezoNotification notification)
        {
            notificationsReceived.Add(notification);
        }

        public static void AddNotificationOpened(ZalmezoNotification notification)
        {
            notificationsOpened.Add(notification);
        }

        public static void ClearNotificationsReceived()
        {
            notificationsReceived.Clear();
        }

        public static void ClearNotificationsOpened()
        {
            notificationsOpened.Clear();
        }

        public static void SetNotificationPreferences(ZalmezoNotifications preferences)
        {
            // Replaces any earlier preferences; passing null has the same effect as
            // ClearNotificationPreferences.
            notificationPreferences = preferences;
        }

        /// <summary>
        /// Null when no notification has been opened since the preferences were last cleared.
        /// </summary>
        public static ZalmezoNotifications GetNotificationPreferences()
        {
            return notificationPreferences;
        }

        public static void ClearNotificationPreferences()
        {
            notificationPreferences = null;
        }

        public static void ClearNotificationsData()
        {
            ClearNotificationsReceived();
            ClearNotificationsOpened();
            ClearNotificationPreferences();
        }

        #endregion Public methods
    }
}
