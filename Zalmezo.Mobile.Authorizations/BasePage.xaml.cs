/*
 * Base Xamarin.Forms page that derived pages extend to share logout, token refresh, navigation,
 * culture and pagination helpers. Logout tells the server to unregister the device and end the
 * session, deletes stored users, clears local notification and user data, detaches OneSignal, and
 * shows a new login page. RefreshToken returns true only when the refresh answers OK; any other
 * status or a null response ends in Logout. The fields carry state that subclasses share: the call
 * parameters object, an HttpClient, the app version, the base URL and pagination counters.
 */
using Zalmezo.Mobile.Authentication;
using Zalmezo.Mobile.Helper;
using Zalmezo.Mobile.Notification;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Zalmezo.Mobile.Authorizations.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Com.OneSignal;
using System.Threading;
using System.Globalization;

namespace Zalmezo.Mobile.Authorizations
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BasePage : ContentPage
	{
        protected string webApiUrl;
        protected string pageUrl;
        protected string getRecordUrl;
        protected string executeWorkflowUrl;
        protected int currentPage;
        protected int itemsPerPage;
        protected int itemsPerList;
        protected int totalItems;
        protected int totalPages;

        /// <summary>
        /// Used as the class argument of every log call, while each methodName is prefixed with the
        /// runtime type so entries from derived pages can be told apart.
        /// </summary>
        protected string className = ZalmezoUtils.GetTypeName(typeof(BasePage));

        /// <summary>
        /// Logout and OneSignalGetDeviceId write into this object and SetApplicationLanguage reads
        /// the culture from it.
        /// </summary>
        protected ZalmezoCallParameters zalmezoCallParameters = ZalmezoCallParameters.GetInstance();
        protected HttpClient httpClient = new HttpClient();
        protected int? versionClient = ZalmezoConsts.AppVersion;
        protected string baseUrl = BuildConfigurations.BaseUrl;

        public BasePage()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Event handler form of Logout; as async void its exceptions would not reach any caller,
        /// so they are caught and logged here.
        /// </summary>
        protected async void Logout(object sender, EventArgs e)
        {
            string methodName = GetType().Name + "." + ZalmezoUtils.GetActualAsyncMethodName("Logout");
            try
            {
                ZalmezoLog.LogStart(className, methodName);
                await Logout();
            }
            catch (Exception exception)
            {
                ZalmezoLog.LogException(className, methodName, exception);
            }
            finally
            {
                ZalmezoLog.LogEnd(className, methodName);
            }
        }

        /// <summary>
        /// Server calls run first, then local data is cleared, then navigation; there is no catch
        /// here, so a failing server call stops the sequence before local data is cleared and
        /// passes the exception to the caller.
        /// </summary>
        protected async Task Logout()
        {
            ZalmezoNotificationApi zalmezoNotificationApi = new ZalmezoNotificationApi();
            ZalmezoNotificationInputData zalmezoNotificationInputData = new ZalmezoNotificationInputData()
            {
                baseUrl = baseUrl,
                versionClient = versionClient,
            };
            await zalmezoNotificationApi.ZalmezoUnregisterDevice(zalmezoNotificationInputData);

            ZalmezoAuthenticationApi zalmezoAuthenticationApi = new ZalmezoAuthenticationApi();
            ZalmezoAuthenticationInputData zalmezoAuthenticationInputData = new ZalmezoAuthenticationInputData()
            {
                baseUrl = baseUrl,
                versionClient = versionClient,
            };
            await zalmezoAuthenticationApi.ZalmezoLogout(zalmezoAuthenticationInputData);

            await App.ZalmezoUsersService.DeleteUsersAsync();

            NotificationsUtils.ClearNotificationsData();
            // The user data is replaced with an empty ZalmezoUser rather than null.
            zalmezoCallParameters.SetUserData(new ZalmezoUser());
            // Removes the external user id and turns off the push subscription, so this device
            // stops receiving pushes for the signed-out user.
            OneSignal.Current.RemoveExternalUserId();
            OneSignal.Current.SetSubscription(false);

            GoToLoginPage();
        }

        protected async Task<bool> RefreshToken()
        {
            bool result = false;
            string methodName = GetType().Name + "." + ZalmezoUtils.GetActualAsyncMethodName("RefreshToken");
            try
            {
                ZalmezoAuthenticationApi zalmezoAuthenticationApi = new ZalmezoAuthenticationApi();
                ZalmezoAuthenticationInputData zalmezoAuthenticationInputData = new ZalmezoAuthenticationInputData()
                {
                    baseUrl = baseUrl,
                    versionClient = versionClient,
                };
                ZalmezoLog.LogDebug(className, methodName, "inputData", zalmezoAuthenticationInputData);
                // Sends the refresh request with the same base URL and version as the other calls.
                ZalmezoAuthenticationOutputData zalmezoAuthenticationOutputData = await zalmezoAuthenticationApi.ZalmezoRefreshToken(zalmezoAuthenticationInputData);
                ZalmezoLog.LogDebug(className, methodName, "outputData", zalmezoAuthenticationOutputData);
                if (zalmezoAuthenticationOutputData != null)
                {
                    if (zalmezoAuthenticationOutputData.statusCode == HttpStatusCode.OK)
                    {
                        result = true;
                    }
                    else if (zalmezoAuthenticationOutputData.statusCode == (HttpStatusCode)ZalmezoStatusCode.InvalidCredential)
                    {
                        ZalmezoLog.LogDebug(className, methodName, "Invalid credentials");
                        await Logout();
                    }
                    else if (zalmezoAuthenticationOutputData.statusCode == (HttpStatusCode)ZalmezoStatusCode.InternetOff)
                    {
                        ZalmezoLog.LogDebug(className, methodName, "Network missing");
                        await Logout();
                    }
                    else if (zalmezoAuthenticationOutputData.statusCode == HttpStatusCode.NotFound)
                    {
                        ZalmezoLog.LogDebug(className, methodName, "Not found");
                        await Logout();
                    }
                    else
                    {
                        ZalmezoLog.LogDebug(className, methodName, "Generic error");
                        await Logout();
                    }
                }
                else
                {
                    ZalmezoLog.LogDebug(className, methodName, "outputData = null");
                    await Logout();
                }
            }
            catch (Exception exception)
            {
                // An exception from the API call or from Logout leaves result false and, unlike a
                // failed status, triggers no further Logout here.
                ZalmezoLog.LogException(className, methodName, exception);
            }
            finally
            {
                // The end entry records the returned result.
                ZalmezoLog.LogEnd(className, methodName, result);
            }
            return result;
        }

        protected async void GoToLoginPage()
        {
            // Replacing MainPage discards the current navigation stack; PopToRootAsync then runs
            // on this page's old Navigation, and as async void any error is not seen by the
            // caller.
            Application.Current.MainPage = new NavigationPage(new LoginPage());
            await Navigation.PopToRootAsync();
        }

        protected async void GoToRootPage()
        {
            // Unlike the login page, RootPage is set directly without being wrapped in a
            // NavigationPage.
            Application.Current.MainPage = new RootPage();
            await Navigation.PopToRootAsync();
        }

        protected async void GoToLogPage(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new LogPage());
        }

        protected void SetApplicationLanguage()
        {
            CultureInfo cultureInfo = zalmezoCallParameters.GetCulture();
            if (cultureInfo != null)
            {
                // Both culture and UI culture are set, and AppResources.Culture makes resource
                // strings load in that language; a null culture leaves all three unchanged.
                Thread.CurrentThread.CurrentCulture = cultureInfo;
                Thread.CurrentThread.CurrentUICulture = cultureInfo;
                AppResources.Culture = cultureInfo;
            }
        }

        protected void StartPagination()
        {
            // Resets the counters to their constant start values; itemsPerList is not touched.
            currentPage = ZalmezoConsts.ZalmezoPaginationStartCurrentPage;
            itemsPerPage = ZalmezoConsts.ZalmezoPaginationStartItemsPerPage;
            totalItems = ZalmezoConsts.ZalmezoPaginationStartValue;
            totalPages = ZalmezoConsts.ZalmezoPaginationStartValue;
        }

        protected void OneSignalGetDeviceId(string deviceId, string pushToken)
        {
            // DeviceGuid is set only when deviceId parses as a Guid; a blank or malformed id keeps
            // the previous value.
            if (!string.IsNullOrWhiteSpace(deviceId) && Guid.TryParse(deviceId, out Guid result))
            {
                zalmezoCallParameters.DeviceGuid = result;
            }
        }
    }
}
