/*
 * Drives the app through a scripted phone to check the account flows end to end: first start,
 * sign-in and its error alerts, a stored session reused at the next start, token refresh, a
 * refused refresh token and sign-out. Each test gets a Phone and its first screen from Setup, then
 * sends text commands with Do and reads the rendered screen text back. Setup.Store holds the
 * server's sessions and devices, so tests both inspect it and change it mid-test to steer the
 * server. Tests that pass reset: false start on what an earlier Phone left on the device, which is
 * disposed first. The last two tests call the API classes directly with chosen base URLs.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Com.OneSignal;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Zalmezo.Mobile.Authentication;
using Zalmezo.Mobile.Authorizations;
using Zalmezo.Mobile.Authorizations.Resources;
using Zalmezo.Mobile.Helper;
using Zalmezo.Mobile.Notification;

namespace Zalmezo.Mobile.Tests
{
    /// <summary>
    /// Start, sign in, keep the session, refresh the token, sign out, device registration.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// Writes the private baseUrl field of the current page by reflection inside phone.Run, so
        /// the next tap sends its request to the given URL. The 0 only gives Run's delegate a value
        /// to return.
        /// </summary>
        private static void SetBaseUrl(Phone.Phone phone, string url)
        {
            phone.Run(() =>
            {
                // Before sign-in, MainPage is still the login NavigationPage, so its CurrentPage
                // is the page whose field is changed.
                Page page = ((NavigationPage)phone.App.MainPage).CurrentPage;
                // The field is looked up on BasePage itself, where it is declared, so this works
                // for any page that derives from BasePage.
                typeof(BasePage).GetField("baseUrl", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, url);
                return 0;
            });
        }

        [Fact]
        public void StartWithNoStoredUserShowsTheLoginPage()
        {
            using Phone.Phone phone = Setup.Start(out string screen);
            // An empty Username box and the Entra button mark the login page.
            Assert.Contains("Username: []", screen);
            Assert.Contains("(Entra)", screen);
        }

        [Fact]
        public void SignInOpensTheRootPageAndRegistersTheDevice()
        {
            using Phone.Phone phone = Setup.SignIn("mario", "mario123", out string screen);
            Assert.Contains("[menu] Mario Rossi", screen);
            // The pending authorizations list is the first content after sign-in, so its row
            // states are already on this screen.
            Assert.Contains("AuthorizationRequested", screen);
            // The signed-in user's language sets the resources culture.
            Assert.Equal("it", AppResources.Culture.Name);
            // Signing in sets the OneSignal external user id to the value expected for this user
            // and subscribes the device.
            Assert.Equal("6f1c2a10-0000-4000-8000-000000000001", OneSignal.Current.ExternalUserId);
            Assert.True(OneSignal.Current.Subscribed);
            // The server has this OneSignal device registered under the signed-in username.
            Assert.Equal("mario", Setup.Store.Devices[OneSignal.Current.DeviceId].username);
            // The user stored on the device carries the access token of the only session the
            // server opened.
            ZalmezoUsers stored = new ZalmezoUsersService().GetUserAsync().Result;
            Assert.Equal(Setup.Store.Sessions.Single().AccessToken, stored.Token);
        }

        [Fact]
        public void SignInErrorsShowTheirAlerts()
        {
            using Phone.Phone phone = Setup.Start(out _);
            // A wrong password gives the invalid-credentials alert.
            phone.Do("type usernameEntry mario");
            phone.Do("type passwordEntry wrong");
            Assert.Contains("(alert) Invalid Credentials. [OK]", phone.Do("tap Entra"));
            phone.Do("type passwordEntry mario123");
            // With the network off the tap gives the network alert, and neither failure so far has
            // created a session.
            phone.Do("network off");
            Assert.Contains("(alert) Network Missing [OK]", phone.Do("tap Entra"));
            phone.Do("network on");
            Assert.Empty(Setup.Store.Sessions);
            // An empty username raises no alert at all.
            phone.Do("type usernameEntry");
            Assert.DoesNotContain("(alert)", phone.Do("tap Entra"));
            phone.Do("type usernameEntry mario");
            // A base path with no matching route gives the not-found alert, while the api/ path
            // answers with a server error shown as the plain Error alert.
            SetBaseUrl(phone, Setup.BaseUrl + "nothing/");
            Assert.Contains("(alert) Url not found! [OK]", phone.Do("tap Entra"));
            SetBaseUrl(phone, Setup.BaseUrl + "api/");
            Assert.Contains("(alert) Error [OK]", phone.Do("tap Entra"));
            Assert.Empty(Setup.Store.Sessions);
        }

        [Fact]
        public void AStoredSessionOpensTheRootPageAtTheNextStart()
        {
            // The first Phone signs john in and is disposed at once, leaving his session stored on
            // the device.
            Setup.SignIn("john", "john123", out _).Dispose();
            // Clearing the culture proves that the next start sets it again from the stored user.
            AppResources.Culture = null;
            using Phone.Phone phone = Setup.Start(out string screen, reset: false);
            Assert.Contains("[menu] John Smith", screen);
            // An English user's date shows month first on a 12-hour clock.
            Assert.Contains("10/17/2026 03:52:00 PM", screen);
            Assert.Equal("en", AppResources.Culture.Name);
        }

        [Fact]
        public void AnExpiredTokenIsRefreshedAndTheCallRetried()
        {
            using Phone.Phone phone = Setup.SignIn("mario", "mario123", out _);
            // Expiring every server session makes the next list call need a new token, which the
            // app gets with the refresh token before retrying the call.
            Setup.Store.Sessions.ForEach(s => s.Expires = DateTime.UtcNow.AddSeconds(-1));
            string screen = phone.Do("refresh");
            Assert.Contains("Giulia Verdi", screen);
            // The refresh added a second session, and the device now stores that session's token.
            Assert.Equal(2, Setup.Store.Sessions.Count);
            Assert.Equal(Setup.Store.Sessions[1].AccessToken, new ZalmezoUsersService().GetUserAsync().Result.Token);
        }

        [Fact]
        public void ARefusedRefreshTokenSignsOut()
        {
            using Phone.Phone phone = Setup.SignIn("mario", "mario123", out _);
            // Ended sessions make the server refuse the refresh token, so the app goes back to
            // login and removes the stored user.
            Setup.Store.Sessions.ForEach(s => s.Ended = true);
            Assert.Contains("(Entra)", phone.Do("refresh"));
            Assert.Null(new ZalmezoUsersService().GetUserAsync().Result);
        }

        [Fact]
        public void SignOutEndsTheSessionAndClearsTheDevice()
        {
            // Not in a using block: it is disposed partway through so the device state it leaves
            // can be checked before a new start.
            Phone.Phone phone = Setup.SignIn("mario", "mario123", out _);
            // Queues a received notification so the test can show that sign-out clears it.
            phone.Do("push " + Guid.NewGuid());
            Assert.Contains("(Entra)", phone.Do("tap Esci"));
            phone.Dispose();
            // Sign-out removes the device registration, ends the session, deletes the stored user,
            // clears the OneSignal id and subscription and empties the received list.
            Assert.Empty(Setup.Store.Devices);
            Assert.True(Setup.Store.Sessions.Single().Ended);
            Assert.Null(new ZalmezoUsersService().GetUserAsync().Result);
            Assert.Null(OneSignal.Current.ExternalUserId);
            Assert.False(OneSignal.Current.Subscribed);
            Assert.Empty(NotificationsUtils.ListNotificationsReceived);
            using Phone.Phone next = Setup.Start(out string screen, reset: false);
            Assert.Contains("(Entra)", screen);
        }

        [Fact]
        public async Task AuthenticationApiAnswers()
        {
            ZalmezoAuthenticationApi api = new ZalmezoAuthenticationApi();
            ZalmezoAuthenticationInputData input = new ZalmezoAuthenticationInputData { baseUrl = Setup.BaseUrl, username = "mario", password = "wrong" };
            // A wrong password comes back as status 1001 rather than a standard HTTP code, and a
            // whitespace password gets the same below.
            Assert.Equal((HttpStatusCode)1001, (await api.ZalmezoAuthentication(input)).statusCode);
            input.baseUrl = Setup.BaseUrl + "nothing/";
            Assert.Equal(HttpStatusCode.NotFound, (await api.ZalmezoAuthentication(input)).statusCode);
            input.baseUrl = Setup.BaseUrl + "api/";
            Assert.Equal(HttpStatusCode.InternalServerError, (await api.ZalmezoAuthentication(input)).statusCode);
            // A free port has no listener, and logout reports that connection failure as
            // InternalServerError.
            input.baseUrl = $"http://127.0.0.1:{Setup.FreePort()}/";
            Assert.Equal(HttpStatusCode.InternalServerError, (await api.ZalmezoLogout(input)).statusCode);
            input.password = " ";
            Assert.Equal((HttpStatusCode)1001, (await api.ZalmezoAuthentication(input)).statusCode);
            // A null input is answered with BadRequest and the message Code error rather than an
            // exception.
            ZalmezoAuthenticationOutputData output = await api.ZalmezoAuthentication(null);
            Assert.Equal(HttpStatusCode.BadRequest, output.statusCode);
            Assert.Equal("Code error", output.message);
        }

        [Fact]
        public async Task RegisterDeviceReadsTheServersBoolean()
        {
            ZalmezoNotificationApi api = new ZalmezoNotificationApi();
            ZalmezoCallParameters.GetInstance().DeviceGuid = Guid.NewGuid();
            foreach ((string body, HttpStatusCode status) in new[] { ("true", HttpStatusCode.OK), ("false", HttpStatusCode.InternalServerError), ("\"yes\"", HttpStatusCode.InternalServerError) })
            {
                // Every canned server answers 200, so only the body decides: JSON true is OK,
                // false is InternalServerError, and a non-boolean body is also InternalServerError
                // but sets a message.
                var (server, url) = await Setup.Canned(200, body);
                ZalmezoNotificationOutputData output = await api.ZalmezoRegisterDevice(new ZalmezoNotificationInputData { baseUrl = url });
                Assert.Equal(status, output.statusCode);
                Assert.Equal(body == "\"yes\"", output.message != null);
                await server.StopAsync();
            }
            // Without a device guid the call answers BadRequest.
            ZalmezoCallParameters.GetInstance().DeviceGuid = null;
            Assert.Equal(HttpStatusCode.BadRequest, (await api.ZalmezoRegisterDevice(new ZalmezoNotificationInputData { baseUrl = Setup.BaseUrl })).statusCode);
        }
    }
}
