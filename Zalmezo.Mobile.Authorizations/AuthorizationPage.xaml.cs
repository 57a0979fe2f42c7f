/*
 * Loads one authorization record from a REST endpoint and lets the user approve or reject it
 * through workflow actions. The constructor builds the GET URL from the record guid, and
 * OnAppearing only raises IsRefreshing; the bound refresh view then runs RefreshCommand, which
 * calls GetRecord. GetRecord and ExecuteWorkflow both send a request with the client headers,
 * replace Record with the server's answer, and call ManageActions so that only the buttons whose
 * action ids the server lists are enabled. On a 401 each retries once after a token refresh and
 * otherwise logs out, while other failures show a short alert.
 */
using Zalmezo.Mobile.Authorizations.Resources;
using Zalmezo.Mobile.Helper;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;
using System.Windows.Input;

namespace Zalmezo.Mobile.Authorizations
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthorizationPage : BasePage
    {
        /// <summary>
        /// Workflow action ids used twice: ManageActions looks them up in Record.Actions to enable
        /// the buttons, and the click handlers pass them to ExecuteWorkflow, which puts them in the
        /// POST URL.
        /// </summary>
        private const int ApproveActionId = (int)ZalmezoConsts.ZalmezoAuthorizationsWorkflowActions.Action_2_1_2_Authorize;
        private const int RejectActionId = (int)ZalmezoConsts.ZalmezoAuthorizationsWorkflowActions.Action_3_1_3_Refuse;

        /// <summary>
        /// Backing field for IsRefreshing, which the page binds to show the loading state and to
        /// start RefreshCommand.
        /// </summary>
        bool isRefreshing;
        ZalmezoAuthorizations record;

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            // The property name is raised as a string, so it must stay equal to the property name
            // used in the XAML binding.
            set { isRefreshing = value; OnPropertyChanged("IsRefreshing"); }
        }
        public ZalmezoAuthorizations Record { get { return record; } set { record = value; OnPropertyChanged("Record"); } }
        /// <summary>
        /// Each read creates a new Command; it passes true so that the first 401 from this load can
        /// still try a token refresh.
        /// </summary>
        public ICommand RefreshCommand { get { return new Command(async () => await GetRecord(true)); } }

        /// <summary>
        /// The guid is used only to build getRecordUrl; nothing is loaded until the page appears.
        /// </summary>
        public AuthorizationPage(Guid recordGuid) : base()
        {
            InitializeComponent();
            className = ZalmezoUtils.GetTypeName(typeof(AuthorizationPage));
            string methodName = $"{GetType().Name}.{ZalmezoUtils.GetActualAsyncMethodName(".ctor")}";
            ZalmezoLog.LogDebug(className, methodName, nameof(recordGuid), recordGuid);

            // If this URL comes back empty or whitespace, GetRecord only logs it and the page
            // shows no record.
            getRecordUrl = ZalmezoUrlUtils.BuildUrlGetRecord(baseUrl, ZalmezoConsts.ZalmezoController_Bon_Sic_DocumentiAutorizzazioni, recordGuid);

            // The page is its own binding source, so Record, IsRefreshing and RefreshCommand are
            // bound straight from these properties.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Starts the first load through the refresh binding rather than calling GetRecord
            // here.
            IsRefreshing = true;
        }



        /// <summary>
        /// Fetches the record with a GET and either shows it or leaves the page. With
        /// enableRefreshToken true, a 401 refreshes the token and calls itself once with false; a
        /// second 401 then logs out, so at most two requests are sent. For example, call(true) gets
        /// 401, RefreshToken succeeds, call(false) gets 401, and Logout runs.
        /// </summary>
        private async System.Threading.Tasks.Task GetRecord(bool enableRefreshToken)
        {
            string methodName = $"{GetType().Name}.{ZalmezoUtils.GetActualAsyncMethodName()}";
            try
            {
                ZalmezoLog.LogStart(className, methodName, enableRefreshToken);
                IsRefreshing = true;

                // With no URL nothing is sent; finally still clears IsRefreshing.
                if (!string.IsNullOrWhiteSpace(getRecordUrl))
                {
                    // prepare your REST call passing an HTTP method and a resource to locate
                    HttpRequestMessage request = new HttpRequestMessage
                    {
                        Method = HttpMethod.Get,
                        RequestUri = new Uri(getRecordUrl),
                    };

                    // headers
                    var headers = ZalmezoUtils.GetHeaders(versionClient);
                    ZalmezoLog.LogDebug(className, methodName, nameof(headers), headers?.Keys);
                    if (headers != null && headers.Count > 0)
                    {
                        // Every header from GetHeaders is copied onto this request; if Add throws,
                        // the catch below only logs the error.
                        foreach (var header in headers)
                            request.Headers.Add(header.Key, header.Value);
                    }

                    // send the asynchronous REST request
                    var httpResponseMessage = await httpClient.SendAsync(request);
                    ZalmezoLog.LogDebug(className, methodName, nameof(httpResponseMessage), httpResponseMessage);

                    // verify if running status code was a success
                    if (httpResponseMessage.IsSuccessStatusCode)
                    {
                        // get response and load the record
                        var json = await httpResponseMessage.Content.ReadAsStringAsync();

                        // An empty body, or JSON that deserializes to null such as the literal
                        // null, closes the page instead of showing a blank record.
                        if (!string.IsNullOrWhiteSpace(json))
                        {
                            Record = JsonConvert.DeserializeObject<ZalmezoAuthorizations>(json);
                            ZalmezoLog.LogDebug(className, methodName, nameof(Record), Record);
                            // ManageActions runs only for a non-null record, since it reads
                            // Record.Actions.
                            if (Record == null)
                                await Navigation.PopAsync();
                            else
                                ManageActions();
                        }
                        else
                            await Navigation.PopAsync();
                    }
                    else
                    {
                        // manage errors
                        if (httpResponseMessage.StatusCode == HttpStatusCode.NotFound)
                        {
                            // A 404 is treated as a wrong URL: the user sees a short alert and
                            // Record keeps its last value.
                            var error = AppResources.Error_UrlNotFound;
                            ZalmezoLog.LogDebug(className, methodName, error);
                            ResourceManager.ShortAlert(error);
                        }
                        else if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            // The retry passes false, so a refreshed token that is still rejected
                            // ends in Logout instead of looping.
                            if (enableRefreshToken)
                            {
                                if (await RefreshToken())
                                    await GetRecord(false);// try to call GetRecord() again but with enableRefreshToken to false
                                else
                                    await Logout();
                            }
                            else
                                await Logout();
                        }
                        else
                        {
                            // Any other failing status gets a generic alert and the current record
                            // is left unchanged.
                            var error = AppResources.Error;
                            ZalmezoLog.LogDebug(className, methodName, error);
                            ResourceManager.ShortAlert(error);
                        }
                    }
                }
                else
                    ZalmezoLog.LogDebug(className, methodName, $"{nameof(getRecordUrl)} = null");
            }
            catch (Exception ex)
            {
                // Network, URI and JSON exceptions are only logged; the user gets no alert here.
                ZalmezoLog.LogException(className, methodName, ex);
            }
            finally
            {
                // The nested retry clears this flag too; clearing it again here is harmless and
                // ends the refresh animation.
                IsRefreshing = false;
                ZalmezoLog.LogEnd(className, methodName);
            }
        }


        /// <summary>
        /// Posts the whole entity as JSON to a URL built from the action id and replaces Record
        /// with the updated record from the response. The 401 handling matches GetRecord: one retry
        /// with enableRefreshToken false after a successful token refresh, Logout otherwise.
        /// </summary>
        private async System.Threading.Tasks.Task ExecuteWorkflow(ZalmezoAuthorizations entity, int actionId, bool enableRefreshToken)
        {
            string methodName = $"{GetType().Name}.{ZalmezoUtils.GetActualAsyncMethodName()}";
            try
            {
                ZalmezoLog.LogStart(className, methodName);
                // IsRefreshing is not set here: setting it makes the RefreshView run RefreshCommand,
                // and that GetRecord could answer after this call and show the record as it was.

                executeWorkflowUrl = ZalmezoUrlUtils.BuildUrlExecuteWorkflow(baseUrl, ZalmezoConsts.ZalmezoController_Bon_Sic_DocumentiAutorizzazioni, actionId);

                // The URL is rebuilt on every call because it depends on the action id.
                if (!string.IsNullOrWhiteSpace(executeWorkflowUrl))
                {
                    StringContent stringContent = new StringContent(JsonConvert.SerializeObject(entity), Encoding.UTF8, "application/json");

                    // prepare your REST call passing an HTTP method and a resource to locate
                    HttpRequestMessage request = new HttpRequestMessage
                    {
                        Method = HttpMethod.Post,
                        RequestUri = new Uri(executeWorkflowUrl),
                        Content = stringContent,
                    };

                    // headers
                    var headers = ZalmezoUtils.GetHeaders(versionClient);
                    ZalmezoLog.LogDebug(className, methodName, nameof(headers), headers?.Keys);
                    if (headers != null && headers.Count > 0)
                    {
                        foreach (var header in headers)
                            request.Headers.Add(header.Key, header.Value);
                    }

                    // send the asynchronous REST request
                    var httpResponseMessage = await httpClient.SendAsync(request);
                    ZalmezoLog.LogDebug(className, methodName, nameof(httpResponseMessage), httpResponseMessage);

                    // verify if running status code was a success
                    if (httpResponseMessage.IsSuccessStatusCode)
                    {
                        // get response and load the updated record
                        var json = await httpResponseMessage.Content.ReadAsStringAsync();
                        // Unlike GetRecord there is no empty or null check; a null result makes
                        // ManageActions disable both buttons while the page stays open.
                        Record = JsonConvert.DeserializeObject<ZalmezoAuthorizations>(json);
                        ManageActions();
                        ZalmezoLog.LogDebug(className, methodName, nameof(Record), Record);
                    }
                    else
                    {
                        // manage errors
                        if (httpResponseMessage.StatusCode == HttpStatusCode.NotFound)
                        {
                            var error = AppResources.Error_UrlNotFound;
                            ZalmezoLog.LogDebug(className, methodName, error);
                            ResourceManager.ShortAlert(error);
                        }
                        else if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            if (enableRefreshToken)
                            {
                                // The entity and action id are sent again unchanged on the single
                                // retry.
                                if (await RefreshToken())
                                    await ExecuteWorkflow(entity, actionId, false);// try to call ExecuteWorkflow() again but with enableRefreshToken to false
                                else
                                    await Logout();
                            }
                            else
                                await Logout();
                        }
                        else
                        {
                            var error = AppResources.Error;
                            ZalmezoLog.LogDebug(className, methodName, error);
                            ResourceManager.ShortAlert(error);
                        }
                    }
                }
                else
                    ZalmezoLog.LogDebug(className, methodName, $"{nameof(executeWorkflowUrl)} = null");
            }
            catch (Exception ex)
            {
                ZalmezoLog.LogException(className, methodName, ex);
            }
            finally
            {
                // Clears any refresh indicator that may be showing once the action has finished.
                IsRefreshing = false;
                ZalmezoLog.LogEnd(className, methodName);
            }
        }


        /// <summary>
        /// Approve click handler. The button's CommandParameter must hold a ZalmezoAuthorizations,
        /// otherwise nothing is sent. Being async void, it catches everything so that no exception
        /// escapes the event; ExecuteWorkflow already logs its own errors.
        /// </summary>
        async void Approve(object sender, EventArgs e)
        {
            try
            {
                if (((SfButton)sender).CommandParameter is ZalmezoAuthorizations authorization)
                    await ExecuteWorkflow(authorization, ApproveActionId, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same as Approve but sends the refuse action id; any exception, including a sender that
        /// is not an SfButton, is swallowed.
        /// </summary>
        async void Reject(object sender, EventArgs e)
        {
            try
            {
                if (((SfButton)sender).CommandParameter is ZalmezoAuthorizations authorization)
                    await ExecuteWorkflow(authorization, RejectActionId, true);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Derives button state from the record: both buttons are disabled first, so a null record,
        /// a null action list or an empty one leaves them off. For example, Actions containing only
        /// ApproveActionId enables approve and keeps reject disabled.
        /// </summary>
        private void ManageActions()
        {
            approveButton.IsEnabled = false;
            rejectButton.IsEnabled = false;
            if (Record != null && Record.Actions != null && Record.Actions.Count > 0)
            {
                var approve = (Record.Actions.IndexOf(ApproveActionId) != -1);
                var reject = (Record.Actions.IndexOf(RejectActionId) != -1);

                if (approve)
                    approveButton.IsEnabled = true;
                if (reject)
                    rejectButton.IsEnabled = true;
            }
        }

    }
}
