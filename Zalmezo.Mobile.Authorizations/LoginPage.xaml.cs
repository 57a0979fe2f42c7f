/*
 * Signs a user in from the username and password fields and reacts to the returned status code. On
 * success it sets the app language, links the user to OneSignal push notifications, registers the
 * device with the backend and navigates to the root page. Any other status is logged and shown as
 * a short alert. The handler logs its own start and end, and it catches and logs any exception.
 */
using Com.OneSignal;
using Zalmezo.Mobile.Authentication;
using Zalmezo.Mobile.Authorizations.Resources;
using Zalmezo.Mobile.Helper;
using Zalmezo.Mobile.Notification;
using System;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalmezo.Mobile.Authorizations {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : BasePage {
        /// <summary>
        /// The custom Zalmezo codes are cast to HttpStatusCode so the handler can compare them
        /// directly with statusCode next to the standard codes.
        /// </summary>
        private const HttpStatusCode InvalidCredentialStatusCode = (HttpStatusCode)ZalmezoStatusCode.InvalidCredential;
        private const HttpStatusCode NetworkMissingStatusCode = (HttpStatusCode)ZalmezoStatusCode.InternetOff;

        public LoginPage() {
            InitializeComponent();
            // The logging calls in Login use className to tag their entries.
            className = ZalmezoUtils.GetTypeName(typeof(LoginPage));
        }

        /// <summary>
        /// Because this is an async void event handler, an exception that escaped it could not be
        /// awaited by its caller, so the whole body sits inside try/catch.
        /// </summary>
        private async void Login(object sender, EventArgs e) {
            // Built from the runtime type name plus the resolved method name, so it still names
            // the actual class when this page is subclassed.
            string methodName = GetType().Name + "." + ZalmezoUtils.GetActualAsyncMethodName(nameof(Login));
            try {
                ZalmezoLog.LogStart(className, methodName);
                if (usernameEntry != null && passwordEntry != null) {
                    string username = usernameEntry.Text;
                    string password = passwordEntry.Text;
                    // An empty or whitespace-only username or password ends the handler with no
                    // alert, only the start and end log lines.
                    if (!String.IsNullOrWhiteSpace(username) && !String.IsNullOrWhiteSpace(password)) {
                        ZalmezoAuthenticationApi zalmezoAuthenticationApi = new ZalmezoAuthenticationApi();
                        ZalmezoAuthenticationInputData authenticationInputData = new ZalmezoAuthenticationInputData() {
                            baseUrl = baseUrl,
                            username = username,
                            versionClient = versionClient
                        };
                        ZalmezoLog.LogDebug(className, methodName, "inputData", authenticationInputData);
                        // The password is set only after the input is logged, so the object holds
                        // no password when it is logged.
                        authenticationInputData.password = password;
                        ZalmezoAuthenticationOutputData authenticationOutputData = await zalmezoAuthenticationApi.ZalmezoAuthentication(authenticationInputData);
                        ZalmezoLog.LogDebug(className, methodName, "outputData", authenticationOutputData);
                        // A null result is only logged, and the user sees no alert.
                        if (authenticationOutputData != null) {
                            if (authenticationOutputData.statusCode == HttpStatusCode.OK) {
                                SetApplicationLanguage();
                                // Reads the user from ZalmezoCallParameters, so it must run after
                                // a successful authentication and before the device is registered.
                                OneSignal.Current.SetExternalUserId(ZalmezoCallParameters.GetInstance().User.Kbs_Guid.ToString());
                                // Passes OneSignalGetDeviceId as the callback that OneSignal calls
                                // once its ids are available.
                                OneSignal.Current.IdsAvailable(OneSignalGetDeviceId);
                                OneSignal.Current.SetSubscription(true);
                                ZalmezoNotificationApi zalmezoNotificationApi = new ZalmezoNotificationApi();
                                ZalmezoNotificationInputData notificationInputData = new ZalmezoNotificationInputData() {
                                    baseUrl = baseUrl,
                                    versionClient = versionClient
                                };
                                // Navigation waits for this call but ignores its result. If the
                                // call throws, the catch logs the exception and the user stays on
                                // this page.
                                await zalmezoNotificationApi.ZalmezoRegisterDevice(notificationInputData);
                                GoToRootPage();
                            } else if (authenticationOutputData.statusCode == InvalidCredentialStatusCode) {
                                string message = AppResources.Authentication_InvalidCredentials;
                                ZalmezoLog.LogDebug(className, methodName, message);
                                ResourceManager.ShortAlert(message);
                            } else if (authenticationOutputData.statusCode == NetworkMissingStatusCode) {
                                string message = AppResources.Error_NetworkMissing;
                                ZalmezoLog.LogDebug(className, methodName, message);
                                ResourceManager.ShortAlert(message);
                            } else if (authenticationOutputData.statusCode == HttpStatusCode.NotFound) {
                                string message = AppResources.Error_UrlNotFound;
                                ZalmezoLog.LogDebug(className, methodName, message);
                                ResourceManager.ShortAlert(message);
                            } else {
                                string message = AppResources.Error;
                                ZalmezoLog.LogDebug(className, methodName, message);
                                ResourceManager.ShortAlert(message);
                            }
                        } else
                            ZalmezoLog.LogDebug(className, methodName, "outputData = null");
                    }
                } else
                    ZalmezoLog.LogDebug(className, methodName, "usernameEntry = null o passwordEntry = null");
            } catch (Exception ex) {
                // The exception is only logged, and the user gets no alert.
                ZalmezoLog.LogException(className, methodName, ex);
            } finally {
                // Runs on every path, including the silent early exits and exceptions, so every
                // LogStart has a matching LogEnd.
                ZalmezoLog.LogEnd(className, methodName);
            }
        }
    }
}
