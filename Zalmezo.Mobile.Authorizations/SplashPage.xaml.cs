/*
 * Startup page that, each time it appears, checks the stored user and then either restores that
 * session and opens the root page or logs out, using members of its base class.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zalmezo.Mobile.Helper;

namespace Zalmezo.Mobile.Authorizations
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPage : BasePage
    {
        public SplashPage()
        {
            InitializeComponent();
            // imposta nome classe (per log)
            className = ZalmezoUtils.GetTypeName(typeof(SplashPage));
            // debug
            var methodName = $"{GetType().Name}.{ZalmezoUtils.GetActualAsyncMethodName(".ctor")}";
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // CheckUser is async void, so OnAppearing returns before the check finishes and cannot
            // see its errors.
            CheckUser();
        }

        private async void CheckUser()
        {
            var methodName = $"{GetType().Name}.{ZalmezoUtils.GetActualAsyncMethodName("CheckUser")}";
            try
            {
                // log
                ZalmezoLog.LogStart(className, methodName);

                // controllo utente
                var zalmezoUser = await App.ZalmezoUsersService.GetUserAsync();
                ZalmezoLog.LogDebug(className, methodName, "zalmezoDatabaseUser", zalmezoUser);
                // The session counts as valid only when the stored record exists and both Token
                // and TokenType are non-blank; any other case logs out.
                if ((null != zalmezoUser) && (false == string.IsNullOrWhiteSpace(zalmezoUser.Token)) && (false == string.IsNullOrWhiteSpace(zalmezoUser.TokenType)))
                {
                    // oggetto user
                    var user = ZalmezoUtils.GetZalmezoUser(zalmezoUser);
                    ZalmezoLog.LogDebug(className, methodName, "zalmezoUser", user);
                    // A null result means the stored record could not be turned into a user
                    // object, so it is handled like a missing login.
                    if (null != user)
                    {
                        // imposta utente
                        zalmezoCallParameters.SetUserData(user);

                        // imposta lingua
                        SetApplicationLanguage();

                        // estrae la homepage
                        GoToRootPage();
                    }
                    else
                    {
                        // logout
                        await Logout();
                    }
                    return;
                }
                else
                {
                    // logout
                    await Logout();
                }
                // Both returns still run the finally block, so LogEnd is written on every path.
                return;
            }
            catch (Exception ex)
            {
                // log
                ZalmezoLog.LogException(className, methodName, ex);
            }
            finally
            {
                // log
                ZalmezoLog.LogEnd(className, methodName);
            }
        }
    }
}
