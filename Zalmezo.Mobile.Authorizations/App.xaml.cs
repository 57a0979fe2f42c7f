/*
 * Sets up the Xamarin.Forms application: it registers the Syncfusion license, configures OneSignal
 * push handling in the constructor, and shows a splash page inside a navigation page on start.
 * OneSignal callbacks store the device id as a Guid in the shared ZalmezoCallParameters instance
 * and record received and opened notification ids through NotificationsUtils. When an opened
 * notification carries both a workflow and a record Guid, these are saved as preferences and the
 * main page is replaced. Two static service properties create their instances lazily and share
 * them across the app.
 */
using Zalmezo.Mobile.Notification;
using Zalmezo.Mobile.Helper;
using Xamarin.Forms;
using System;
using Syncfusion.Licensing;
using Com.OneSignal;
using Com.OneSignal.Abstractions;

namespace Zalmezo.Mobile.Authorizations
{
    public partial class App : Application
    {
        private static readonly string className = ZalmezoUtils.GetTypeName(typeof(App));
        
        /// <summary>
        /// Backing fields for the static properties below; they stay null until the first read.
        /// </summary>
        private static ZalmezoUsersService zalmezoUsersService = null;
        private static ZalmezoLogsService zalmezoLogsService = null;

        public static NavigationPage navigationPage { get; set; }

        public App()
        {
            string functionName = GetType().Name + "." + ZalmezoUtils.GetActualAsyncMethodName();

            SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION_LICENSE_KEY");
            InitializeComponent();

            // Foreground notifications are still shown as system notifications, received and
            // opened events are routed to the static handlers below, and EndInit completes the
            // builder chain.
            OneSignal.Current.StartInit(BuildConfigurations.OneSignalApplicationId.ToString())
                .InFocusDisplaying(OSInFocusDisplayOption.Notification)
                .HandleNotificationReceived(HandleNotificationReceived)
                .HandleNotificationOpened(HandleNotificationOpened)
                .EndInit();

            // OneSignal calls back with the device id and push token once they are available.
            OneSignal.Current.IdsAvailable(OneSignalGetDeviceId);

        }

        protected override void OnStart()
        {
            string functionName = GetType().Name + "." + ZalmezoUtils.GetActualAsyncMethodName();

            // Handle when your app starts
            if (MainPage == null)
            {
                MainPage = new NavigationPage(new SplashPage());
            }
        }

        protected override void OnSleep()
        {
            string functionName = GetType().Name + "." + ZalmezoUtils.GetActualAsyncMethodName();
        }

        protected override void OnResume()
        {
            string functionName = GetType().Name + "." + ZalmezoUtils.GetActualAsyncMethodName();
        }

        public static ZalmezoUsersService ZalmezoUsersService
        {
            get
            {
                // Created on the first access and reused by every later caller.
                if(zalmezoUsersService == null)
                {
                    zalmezoUsersService = new ZalmezoUsersService();
                }
                return zalmezoUsersService;
            }
        }

        public static ZalmezoLogsService ZalmezoLogsService
        {
            get
            {
                if(zalmezoLogsService == null)
                {
                    zalmezoLogsService = new ZalmezoLogsService();
                }
                return zalmezoLogsService;
            }
        }

        private void OneSignalGetDeviceId(string deviceId, string pushToken)
        {
            Guid guid;

            // A blank or non-Guid id is ignored and leaves any earlier DeviceGuid as it was.
            if (!string.IsNullOrWhiteSpace(deviceId) && Guid.TryParse(deviceId, out guid))
                ZalmezoCallParameters.GetInstance().DeviceGuid = guid;
        }

        private static void HandleNotificationReceived(OSNotification notification)
        {            
            // Each level is null-checked, so a notification with no payload or with an id that
            // does not parse as a Guid is not recorded; the event time is the device's local time.
            if (notification != null)
            {
                var payload = notification.payload;
                
                if (payload != null)
                {
                    var notificationID = payload.notificationID;
                    
                    Guid guid; 
                    if(!string.IsNullOrWhiteSpace(notificationID) && Guid.TryParse(notificationID, out guid))
                    {
                        NotificationsUtils.AddNotificationReceived(new ZalmezoNotification() { id = guid, eventDate = DateTime.Now });
                    }
                }
            }
        }

        private static void HandleNotificationOpened(OSNotificationOpenedResult notificationOpenedResult)
        {
            if(notificationOpenedResult != null && notificationOpenedResult.notification != null && notificationOpenedResult.notification.payload != null)
            {
                var payload = notificationOpenedResult.notification.payload;
                
                var notificationID = payload.notificationID;

                // All three values start empty and are filled only from present and valid payload
                // data.
                Guid? notificationGuid = default(Guid?);
                string workflow = null;
                Guid? recordGuid = default(Guid?);

                if (!string.IsNullOrWhiteSpace(notificationID))
                {
                    Guid guid;
                    if (Guid.TryParse(notificationID, out guid))
                    {
                        notificationGuid = guid;
                    }
                }

                var additionalData = payload.additionalData;
                if(additionalData != null && additionalData.Count > 0)
                {
                    object valueObject;
                    string valueString;
                    // A null value is skipped; any other value becomes the workflow through its
                    // ToString text.
                    if (additionalData.ContainsKey(ZalmezoConsts.ZalmezoNotificationsAdditionalDataWorkflow) && additionalData.TryGetValue(ZalmezoConsts.ZalmezoNotificationsAdditionalDataWorkflow, out valueObject))
                    {
                        if (valueObject != null)
                        {
                            valueString = valueObject.ToString();
                            workflow = valueString;
                        }
                    }
                    // A value that does not parse as a Guid leaves recordGuid null, which later
                    // blocks navigation.
                    if (additionalData.ContainsKey(ZalmezoConsts.ZalmezoNotificationsAdditionalDataRecordGuid) && additionalData.TryGetValue(ZalmezoConsts.ZalmezoNotificationsAdditionalDataRecordGuid, out valueObject))
                    {
                        if (valueObject != null)
                        {
                            valueString = valueObject.ToString();
                            Guid guid;
                            if(!string.IsNullOrWhiteSpace(valueString) && Guid.TryParse(valueString, out guid))
                                recordGuid = guid;
                        }
                    }
                }

                // The opening is recorded whenever the notification id parsed, whether or not
                // navigation follows.
                if (notificationGuid != null && notificationGuid.HasValue)
                {
                    NotificationsUtils.AddNotificationOpened(new ZalmezoNotification() { id = notificationGuid.Value, eventDate = DateTime.Now });
                }

                // Navigation needs both parts: a workflow with a record value such as "abc" stores
                // no preference and keeps the current page.
                if(!string.IsNullOrWhiteSpace(workflow) && recordGuid != null && recordGuid.HasValue)
                {
                    NotificationsUtils.SetNotificationPreferences(new ZalmezoNotifications() { NotificationWorkflow = workflow, NotificationRecordGuid = recordGuid });
                    // A new NavigationPage replaces the whole current navigation stack with a
                    // fresh splash page.
                    Current.MainPage = new NavigationPage(new SplashPage());
                }
            }
        }
    }
}
