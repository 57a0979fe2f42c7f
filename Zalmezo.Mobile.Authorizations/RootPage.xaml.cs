/*
 * Builds the authorizations app's master-detail shell. The side menu has two entries that both
 * open AuthorizationsPage: one shows current items and the other shows history. A label shows the
 * user's name. The constructor fills the menu and checks the stored notification preferences,
 * which it either normalizes or clears, and then starts the detail area on the non-history page.
 * Each time the page appears, it reports received and opened notifications to the notifications
 * service. It clears each local list only after an OK reply.
 */
using System;
using System.Collections.Generic;
using Zalmezo.Mobile.Helper;
using Zalmezo.Mobile.Notification;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalmezo.Mobile.Authorizations
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootPage : MasterDetailPage
    {
        /// <summary>
        /// Tag that the log calls use to name this class.
        /// </summary>
        private string className = ZalmezoUtils.GetTypeName(typeof(RootPage));
        /// <summary>
        /// Shared call parameters; the user label reads its User.
        /// </summary>
        private ZalmezoCallParameters zalmezoCallParameters = ZalmezoCallParameters.GetInstance();

        public RootPage()
        {
            InitializeComponent();

            // Method name passed to the log call for this constructor.
            string methodName = GetType().Name + "." + ZalmezoUtils.GetActualAsyncMethodName(".ctor");

            List<MasterPageItem> menuList = new List<MasterPageItem>();

            // Both entries use the same TargetType, so History alone sets which view
            // OnItemSelected creates.
            menuList.Add(new MasterPageItem
            {
                Title = Zalmezo.Mobile.Authorizations.Resources.AppResources.Application_Authorizations,
                IconSource = "baseline_assignment_ind_black_24.png",
                TargetType = typeof(AuthorizationsPage),
                History = false
            });
            menuList.Add(new MasterPageItem
            {
                Title = Zalmezo.Mobile.Authorizations.Resources.AppResources.Application_AuthorizationsHistory,
                IconSource = "ic_history_black_24dp.png",
                TargetType = typeof(AuthorizationsPage),
                History = true
            });

            ZalmezoLog.LogDebug(className, methodName, "menuList", menuList);

            listView.ItemsSource = menuList;
            listView.ItemSelected += OnItemSelected;

            // A Nominativo with non-whitespace text is shown trimmed, so "  Rossi " shows as
            // "Rossi". Otherwise Cod_Utente is shown as stored.
            userLabel.Text = !String.IsNullOrWhiteSpace(zalmezoCallParameters.User.Nominativo) ? zalmezoCallParameters.User.Nominativo.Trim() : zalmezoCallParameters.User.Cod_Utente;

            ZalmezoNotifications notificationsPreferences = NotificationsUtils.GetNotificationPreferences();
            // The preferences are kept only when a workflow is set and NotificationRecordGuid is
            // non-null. In that case the workflow is trimmed and upper-cased in place, so "
            // approve " becomes "APPROVE". Every other case clears the preferences, and all three
            // branches open the same page.
            if (notificationsPreferences != null && !String.IsNullOrWhiteSpace(notificationsPreferences.NotificationWorkflow))
            {
                if (notificationsPreferences.NotificationRecordGuid != null)
                {
                    notificationsPreferences.NotificationWorkflow = notificationsPreferences.NotificationWorkflow.Trim().ToUpper();

                    Detail = new NavigationPage(new AuthorizationsPage(false));
                } else
                {
                    NotificationsUtils.ClearNotificationPreferences();

                    Detail = new NavigationPage(new AuthorizationsPage(false));
                }
            } else
            {
                NotificationsUtils.ClearNotificationPreferences();

                Detail = new NavigationPage(new AuthorizationsPage(false));
            }

            MasterBehavior = MasterBehavior.SplitOnPortrait;
        }

        protected override void OnAppearing()
        {
            // ManageNotificationsEvents is async void, so this returns before its network calls
            // finish.
            ManageNotificationsEvents();
        }

        /// <summary>
        /// Each selection swaps in a new NavigationPage, which drops the previous detail stack.
        /// </summary>
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            string methodName = GetType().Name + "." + ZalmezoUtils.GetActualAsyncMethodName("OnItemSelected");

            var item = e.SelectedItem as MasterPageItem;

            ZalmezoLog.LogDebug(className, methodName, "item", item);

            if (item != null)
            {
                if (item.TargetType == typeof(AuthorizationsPage))
                {
                    Detail = new NavigationPage(new AuthorizationsPage(item.History));
                }

                // Clearing the selection lets the same entry be picked again. The resulting null
                // selection raises this handler again, and the null check skips it.
                listView.SelectedItem = null;
                // Closes the menu after navigation.
                IsPresented = false;
            }
        }

        /// <summary>
        /// The displayed report runs first and the clicked report second, and the two reports share
        /// one API instance. A failed or non-OK reply leaves its list in place, so the next
        /// appearance sends it again.
        /// </summary>
        private async void ManageNotificationsEvents()
        {
            ZalmezoNotificationApi zalmezoNotificationApi = new ZalmezoNotificationApi();

            List<ZalmezoNotification> inputNotifications = NotificationsUtils.ListNotificationsReceived;
            if (inputNotifications != null && inputNotifications.Count > 0)
            {
                ZalmezoNotificationInputData inputNotificationDisplayedData = new ZalmezoNotificationInputData();
                // Both reports send to the notifications URL from the build settings.
                inputNotificationDisplayedData.baseUrl = BuildConfigurations.NotificationsUrl;
                inputNotificationDisplayedData.notifications = inputNotifications;
                ZalmezoNotificationOutputData zalmezoNotificationOutputNotificationData = await zalmezoNotificationApi.ZalmezoSetNotificationsDisplayed(inputNotificationDisplayedData);
                if (zalmezoNotificationOutputNotificationData != null && zalmezoNotificationOutputNotificationData.statusCode == System.Net.HttpStatusCode.OK)
                {
                    NotificationsUtils.ClearNotificationsReceived();
                }
            }

            inputNotifications = NotificationsUtils.ListNotificationsOpened;
            if (inputNotifications != null && inputNotifications.Count > 0)
            {
                ZalmezoNotificationInputData inputNotificationClickedData = new ZalmezoNotificationInputData();
                inputNotificationClickedData.baseUrl = BuildConfigurations.NotificationsUrl;
                inputNotificationClickedData.notifications = inputNotifications;
                ZalmezoNotificationOutputData zalmezoNotificationOutputNotificationData = await zalmezoNotificationApi.ZalmezoSetNotificationsClicked(inputNotificationClickedData);
                if (zalmezoNotificationOutputNotificationData != null && zalmezoNotificationOutputNotificationData.statusCode == System.Net.HttpStatusCode.OK)
                {
                    NotificationsUtils.ClearNotificationsOpened();
                }
            }
        }
    }
}
