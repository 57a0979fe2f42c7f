/*
 * Checks the event log screen: the entries stored on the phone are listed, sent to the server with
 * InvioServer and removed with Cleear log. Each test first causes one logged error by pointing the
 * pending list's call at a port with no listener, then reads the log screen and compares the local
 * and server stores.
 */
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xunit;
using Zalmezo.Mobile.Authorizations;
using Zalmezo.Mobile.Helper;

namespace Zalmezo.Mobile.Tests
{
    /// <summary>
    /// The event log screen: its entries, sending them to the server, clearing them.
    /// </summary>
    public class LogTests
    {
        /// <summary>
        /// Signs in, then has the list's call fail as with the server stopped, which logs an error.
        /// </summary>
        private static Phone.Phone SignInWithAFailedCall()
        {
            // Empties the local log so that the screen holds only the error this helper causes.
            new ZalmezoLogsService().DeleteLogsAsync().Wait();
            Phone.Phone phone = Setup.SignIn("mario", "mario123", out _);
            FieldInfo pageUrl = typeof(BasePage).GetField("pageUrl", BindingFlags.Instance | BindingFlags.NonPublic);
            Page page = phone.Run(() => ((NavigationPage)((MasterDetailPage)phone.App.MainPage).Detail).CurrentPage);
            object url = pageUrl.GetValue(page);
            // Nothing listens on the free port, so the refresh fails with a refused connection.
            // The original URL is put back afterwards so later calls work.
            pageUrl.SetValue(page, $"http://127.0.0.1:{Setup.FreePort()}/api/x/Page");
            phone.Do("refresh");
            pageUrl.SetValue(page, url);
            return phone;
        }

        [Fact]
        public void EventLogShowsSendsAndClearsTheStoredEntries()
        {
            using Phone.Phone phone = SignInWithAFailedCall();
            string screen = phone.Do("tap Event Log");
            Assert.Contains("== Event Log ==", screen);
            Assert.Contains("Error in Zalmezo.Mobile.Authorizations.AuthorizationsPage - AuthorizationsPage.Page: Connection refused", screen);
            // Sending shows Ok and stores the entry on the server with level 0.
            Assert.Contains("(alert) Ok [OK]", phone.Do("tap InvioServer"));
            Assert.Contains(Setup.Store.Logs, l => l.LogDescription.Contains("Connection refused") && l.LogLevel == 0);
            phone.Do("tap Cleear log");
            phone.Do("back");
            screen = phone.Do("tap Event Log");
            Assert.DoesNotContain("  1. ", screen);
            Assert.Empty(new ZalmezoLogsService().GetLogsAsync().Result);
        }

        [Fact]
        public void ARefusedSendShowsKo()
        {
            using Phone.Phone phone = SignInWithAFailedCall();
            phone.Do("tap Event Log");
            // With the sessions ended the server refuses the send, which shows Ko and leaves the
            // server log empty.
            Setup.Store.Sessions.ForEach(s => s.Ended = true);
            Assert.Contains("(alert) Ko [OK]", phone.Do("tap InvioServer"));
            Assert.Empty(Setup.Store.Logs);
        }
    }
}
