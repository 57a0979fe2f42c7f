using System;

namespace Zalmezo.Mobile.Notification
{
    /// <summary>
    /// What an opened notification points to: its workflow and the record to open.
    /// </summary>
    public class ZalmezoNotifications
    {
        #region Properties

        public string NotificationWorkflow { get; set; }

        public Guid? NotificationRecordGuid { get; set; }

        #endregion Properties
    }
}
