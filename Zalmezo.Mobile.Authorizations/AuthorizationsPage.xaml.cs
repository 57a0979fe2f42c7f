/*
 * Shows a paged, newest-first list of authorization requests: either those still awaiting
 * authorization or, in history mode, all of them. Begin clears the list and loads the first page.
 * Page posts filter and paging parameters as JSON, appends the returned items and copies the
 * server's paging counters into shared state. ListView_OnItemAppearing asks for further pages as
 * the user scrolls, and the isRefreshing field gates that loading. OnAppearing first checks for a
 * pending notification and, if one names a record, opens that request directly instead of loading
 * the list.
 */
using Zalmezo.Mobile.Authorizations.Resources;
using Zalmezo.Mobile.Helper;
using Zalmezo.Mobile.Notification;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalmezo.Mobile.Authorizations
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthorizationsPage : BasePage
    {
        /// <summary>
        /// Set once in the constructor; when true, Page leaves out the workflow-state filter.
        /// </summary>
        private bool history;

        /// <summary>
        /// Also true before the first load, while the collection is still null. Page raises change
        /// notifications for this and IsNotEmpty after each successful page so bound views update.
        /// </summary>
        public bool IsEmpty
        {
            get
            {                
                return authorizations == null || authorizations.Count <= 0;
            }
        }

        public bool IsNotEmpty
        {
            get
            {
                return !IsEmpty;
            }
        }

        /// <summary>
        /// Recreated by each Begin and bound as the list source. Page only appends to it, so a
        /// fresh instance is what clears earlier results.
        /// </summary>
        private ObservableCollection<ZalmezoAuthorizations> authorizations;

        /// <summary>
        /// Backing store shared by IsRefreshing and IsRefreshingNoItems, so setting either changes
        /// both values, though each setter notifies only its own property name.
        /// </summary>
        private bool isRefreshing;
        public bool IsRefreshing
        {
            get
            {
                return isRefreshing;
            }
            set
            {
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// Reads and writes the same field as IsRefreshing. Page's finally block sets both so that
        /// bindings on each name hear the reset.
        /// </summary>
        public bool IsRefreshingNoItems
        {
            get
            {
                return isRefreshing;
            }
            set
            {
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshingNoItems));
            }
        }

        /// <summary>
        /// Each read builds a new Command. Running it reloads from the first page through Begin,
        /// discarding the rows already loaded.
        /// </summary>
        public System.Windows.Input.ICommand RefreshCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await Begin();
                });
            }
        }

        public AuthorizationsPage(bool history)
        {
            InitializeComponent();

            className = ZalmezoUtils.GetTypeName(typeof(AuthorizationsPage));
            string methodName = $"{GetType().Name}.{ZalmezoUtils.GetActualAsyncMethodName(".ctor")}";
            ZalmezoLog.LogDebug(className, methodName, nameof(history), history);

            // The flag picks the title below and, later in Page, whether the state filter is
            // applied.
            this.history = history;

            if (history)
            {
                pageName.Title = AppResources.Application_AuthorizationsHistory;
            }
            else
            {
                pageName.Title = AppResources.Application_Authorizations;
            }

            // Page skips the request and only logs when this URL is null or blank.
            pageUrl = ZalmezoUrlUtils.BuildUrlPage(baseUrl, ZalmezoConsts.ZalmezoController_Bon_Sic_DocumentiAutorizzazioni);

            // Selection opens a request's detail page, and appearing rows drive the incremental
            // loading.
            listView.ItemSelected += ListView_OnItemSelected;
            listView.ItemAppearing += ListView_OnItemAppearing;

            // The page binds to itself, so bindings resolve against the properties declared here.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ZalmezoNotifications notification = NotificationsUtils.GetNotificationPreferences();

            // The preference is cleared before it is acted on, so appearing again later does not
            // reopen the same record.
            NotificationsUtils.ClearNotificationPreferences();

            if (notification != null)
            {
                if (notification.NotificationRecordGuid != null)
                {
                    Guid guid = (Guid)notification.NotificationRecordGuid;
                    // The list is not loaded in this case. It loads when this page appears again
                    // after the pushed page is popped, since the preference is then empty.
                    Navigation.PushAsync(new AuthorizationPage(guid));
                    return;
                }
            }

            // Not awaited: OnAppearing returns at once, and Page reports its own failures through
            // logging and alerts.
            Begin();
        }

        /// <summary>
        /// Restarts from scratch: a new collection, pagination reset, then a load that allows one
        /// token refresh.
        /// </summary>
        private async Task Begin()
        {
            authorizations = new ObservableCollection<ZalmezoAuthorizations>();
            listView.ItemsSource = authorizations;
            StartPagination();
            await Page(true);
        }

        private async Task Page(bool enableRefreshToken)
        {
            string methodName = $"{GetType().Name}.{ZalmezoUtils.GetActualAsyncMethodName("Page")}";

            try
            {
                ZalmezoLog.LogStart(className, methodName);

                if (!String.IsNullOrWhiteSpace(pageUrl))
                {
                    ZalmezoFilterParameters zalmezoFilterParameters = new ZalmezoFilterParameters();

                    zalmezoFilterParameters.page = currentPage;
                    zalmezoFilterParameters.itemsPerPage = itemsPerPage;

                    zalmezoFilterParameters.filters = new Dictionary<string, ZalmezoFilter>();

                    // Every request restricts results to one authorization type and sorts by
                    // request date descending, so new requests come first.
                    zalmezoFilterParameters.filters.Add
                    (
                        nameof(ZalmezoAuthorizations.TipoAutorizzazioneGuid),
                        new ZalmezoFilter(ZalmezoConsts.DocumentsSecurity_LimitedAccess_G1)
                    );

                    zalmezoFilterParameters.orders = new Dictionary<string, ZalmezoOrder>();

                    zalmezoFilterParameters.orders.Add
                    (
                        nameof(ZalmezoAuthorizations.DataRichiesta),
                        new ZalmezoOrder(ZalmezoOrder.Desc)
                    );

                    // History omits the state filter and lists requests in every workflow state.
                    // Otherwise only those awaiting authorization are shown.
                    if (!history)
                    {
                        zalmezoFilterParameters.filters.Add
                        (
                            nameof(ZalmezoAuthorizations.ModStateId),
                            new ZalmezoFilter(ZalmezoConsts.ZalmezoAuthorizationsWorkflowStates.State_1_AuthorizationRequested)
                        );
                    }

                    ZalmezoLog.LogDebug(className, methodName, nameof(zalmezoFilterParameters), zalmezoFilterParameters);

                    if (zalmezoFilterParameters != null)
                    {
                        // The whole parameter object, including page and itemsPerPage, is sent as
                        // the JSON body of a POST.
                        StringContent content = new StringContent(JsonConvert.SerializeObject(zalmezoFilterParameters), System.Text.Encoding.UTF8, "application/json");

                        HttpRequestMessage httpRequestMessage = new HttpRequestMessage
                        {
                            Method = HttpMethod.Post,
                            RequestUri = new Uri(pageUrl),
                            Content = content
                        };

                        // Headers are derived from the client version. A null or empty dictionary
                        // just sends the request without extra headers.
                        Dictionary<string, string> headers = ZalmezoUtils.GetHeaders(versionClient);

                        ZalmezoLog.LogDebug(className, methodName, nameof(headers), headers?.Keys);

                        if ((headers != null) && (headers.Count > 0))
                        {
                            foreach (KeyValuePair<string, string> header in headers)
                            {
                                httpRequestMessage.Headers.Add(header.Key, header.Value);
                            }
                        }

                        HttpResponseMessage httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

                        ZalmezoLog.LogDebug(className, methodName, nameof(httpResponseMessage), httpResponseMessage);

                        if (httpResponseMessage.IsSuccessStatusCode)
                        {
                            var jsonContainer = await httpResponseMessage.Content.ReadAsStringAsync();
                            ZalmezoAuthorizationsPage zalmezoPage = JsonConvert.DeserializeObject<ZalmezoAuthorizationsPage>(jsonContainer);

                            ZalmezoLog.LogDebug(className, methodName, nameof(zalmezoPage), zalmezoPage);

                            if (zalmezoPage != null)
                            {
                                // Server values replace the local paging counters. totalItems is
                                // what the scroll check compares against, and currentPage becomes
                                // the page the server actually returned.
                                currentPage = zalmezoPage.CurrentPage;
                                itemsPerPage = zalmezoPage.ItemsPerPage;
                                totalItems = zalmezoPage.TotalItems;
                                totalPages = zalmezoPage.TotalPages;

                                // Items are appended in server order. A null Items list throws
                                // here and ends in the catch block with nothing added.
                                int count = zalmezoPage.Items.Count;

                                for (int i = 0; i < count; i++)
                                {
                                    authorizations.Add(zalmezoPage.Items[i]);
                                }

                                OnPropertyChanged(nameof(IsEmpty));
                                OnPropertyChanged(nameof(IsNotEmpty));
                            }
                            else
                            {
                                ZalmezoLog.LogDebug(className, methodName, $"{nameof(zalmezoPage)} = null");
                            }
                        }
                        else
                        {
                            // A 404 or any other non-401 failure shows a short alert and leaves
                            // the loaded rows as they are.
                            if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.NotFound)
                            {
                                string message = AppResources.Error_UrlNotFound;

                                ZalmezoLog.LogDebug(className, methodName, message);

                                ResourceManager.ShortAlert(message);
                            }
                            else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                            {
                                // A 401 triggers at most one token refresh, because the retry
                                // passes false and a second 401 logs out instead of looping. For
                                // example, an expired token leads to a refresh, then Page(false)
                                // gets a 200 and loads items; if the refresh fails, the user is
                                // logged out.
                                if (enableRefreshToken)
                                {
                                    if (await RefreshToken())
                                    {
                                        await Page(false);
                                    }
                                    else
                                    {
                                        await Logout();
                                    }
                                }
                                else
                                {
                                    await Logout();
                                }
                            }
                            else
                            {
                                string message = AppResources.Error;

                                ZalmezoLog.LogDebug(className, methodName, message);

                                ResourceManager.ShortAlert(message);
                            }
                        }
                    }
                    else
                    {
                        ZalmezoLog.LogDebug(className, methodName, $"{nameof(zalmezoFilterParameters)} = null");
                    }
                }
                else
                {
                    ZalmezoLog.LogDebug(className, methodName, $"{nameof(pageUrl)} = null");
                }
            }
            catch (Exception exception)
            {
                // Any exception, including network or JSON failures, is logged and not rethrown,
                // so callers never see it.
                ZalmezoLog.LogException(className, methodName, exception);
            }
            finally
            {
                // Cleared on every path, which reopens the scroll gate in
                // ListView_OnItemAppearing. On a retried 401 the inner call clears it first, then
                // this outer block clears it again.
                IsRefreshing = false;
                IsRefreshingNoItems = false;
                ZalmezoLog.LogEnd(className, methodName);
            }
        }

        private async void ListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is ZalmezoAuthorizations authorization)
            {
                // Clearing the selection lets the same row be tapped again. It re-raises this
                // event with a null item, which the type check above skips.
                listView.SelectedItem = null;
                await Navigation.PushAsync(new AuthorizationPage(authorization.Kbs_Guid));
            }
        }

        private async void ListView_OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            int index = e.ItemIndex;
            int rowNumber = index + 1;

            // Next page is requested when the appearing row is within five of the last loaded row,
            // no refresh is running, and the server reports more items. For example, with 20 rows
            // loaded and 45 in total, row index 14 gives 15 + 5 = 20 >= 20, so the next page is
            // fetched. The refreshing flag stays raised until Page ends, so rows that appear
            // meanwhile request no further page.
            if (!isRefreshing && (rowNumber + ZalmezoConsts.ZalmezoPaginationThreshold) >= authorizations.Count && authorizations.Count < totalItems)
            {
                IsRefreshing = true;
                // Page reads this value when building the request, then replaces it with the page
                // number the server returns.
                currentPage = currentPage + 1;
                await Page(true);
            }
        }
    }
}
