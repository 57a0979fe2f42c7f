/*
 * Checks the authorization screens through the scripted phone: the pending list and its paging,
 * the history, a request's detail with approve and reject, and the handling of 401 answers and
 * unknown requests. Rows keeps only the numbered list lines of a screen, and Record finds a server
 * record by the number in its guid. Tests change records or sessions directly in Setup.Store, then
 * send refresh, select or tap to see how the app reacts to the server-side change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xunit;
using Zalmezo.Mobile.Helper;
using Zalmezo.WebApi;

namespace Zalmezo.Mobile.Tests
{
    /// <summary>
    /// The pending list, the history, a request's detail, approve and reject.
    /// </summary>
    public class AuthorizationsTests
    {
        /// <summary>
        /// A row is a line indented by two spaces whose first non-blank character is a digit, as in
        /// the "  1. " lines; headings and field lines are dropped.
        /// </summary>
        private static string[] Rows(string screen) => screen.Split('\n').Where(l => l.StartsWith("  ") && char.IsDigit(l.Trim()[0])).ToArray();

        /// <summary>
        /// Pads the number to 12 digits after a fixed prefix, so 16 gives a guid ending in
        /// 000000000016. Single throws unless exactly one record matches.
        /// </summary>
        private static ZalmezoAuthorizations Record(int number) => Setup.Store.Authorizations.Single(r => r.Kbs_Guid == new Guid($"a0000000-0000-4000-8000-{number:D12}"));

        [Fact]
        public void PendingListShowsTheWaitingRequestsNewestFirstAndTheNextPageOnScroll()
        {
            using Phone.Phone phone = Setup.SignIn("mario", "mario123", out string screen);
            string[] rows = Rows(screen);
            // The first page holds 15 rows, the newest request first.
            Assert.Equal(15, rows.Length);
            Assert.Equal("  1. Giulia Verdi | 17/10/2026 15:52:00 | AuthorizationRequested | Commessa | C-2026-014 Ponte Adige | Rev.Interna | DOC-0116-R2", rows[0].TrimEnd());
            Assert.Contains("03/10/2026", rows[14]);
            // A scroll loads the next page, which adds the one remaining pending row to make 16,
            // all waiting. DOC-0122 is not pending and never appears here.
            rows = Rows(phone.Do("scroll"));
            Assert.Equal(16, rows.Length);
            Assert.All(rows, r => Assert.Contains("AuthorizationRequested", r));
            Assert.DoesNotContain(rows, r => r.Contains("DOC-0122"));
        }

        [Fact]
        public void RowsThatAppearTogetherLoadOnlyTheNextPage()
        {
            using Phone.Phone phone = Setup.SignIn("mario", "mario123", out _);
            // Adds a copy from Store.Answer with a fresh guid for every record, which doubles the
            // pending rows from 16 to 32.
            Setup.Store.Authorizations.AddRange(Setup.Store.Authorizations.Select(r => { ZalmezoAuthorizations copy = Store.Answer(r); copy.Kbs_Guid = Guid.NewGuid(); return copy; }).ToList());
            phone.Do("refresh");
            phone.Run(() =>
            {
                ListView list = ((NavigationPage)((MasterDetailPage)phone.App.MainPage).Detail).CurrentPage.FindByName<ListView>("listView");
                List<Cell> cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems.ToList();
                // Raises CellAppearing for every cell from the eleventh on, as when several rows
                // come into view at once. Only one more page may load, so 15 plus 15 gives 30
                // rows, and one scroll then reaches all 32.
                cells.Skip(10).ToList().ForEach(list.SendCellAppearing);
                return 0;
            });
            Assert.Equal(30, Rows(phone.Do("")).Length);
            Assert.Equal(32, Rows(phone.Do("scroll")).Length);
        }

        [Fact]
        public void NoItemsShowsWhenNothingWaits()
        {
            using Phone.Phone phone = Setup.SignIn("mario", "mario123", out _);
            // State 4 leaves no request waiting, so the refreshed list shows No items and no rows.
            Setup.Store.Authorizations.ForEach(r => r.ModStateId = 4);
            string screen = phone.Do("refresh");
            Assert.Contains("No items", screen);
            Assert.Empty(Rows(screen));
        }

        [Fact]
        public void HistoryListsEveryStateAndTheMenuGoesBack()
        {
            using Phone.Phone phone = Setup.SignIn("mario", "mario123", out _);
            string screen = phone.Do("menu 2");
            Assert.Contains("== Storico Autorizzazioni ==", screen);
            Assert.Contains("AuthorizationApproved", screen);
            Assert.Contains("AuthorizationRefused", screen);
            Assert.Contains("AuthorizationExpired", screen);
            // The history holds every state and reaches 21 rows after one scroll.
            Assert.Equal(21, Rows(phone.Do("scroll")).Length);
            // Menu item 1 returns to the pending list, which never shows approved requests.
            screen = phone.Do("menu 1");
            Assert.Contains("== Autorizzazioni ==", screen);
            Assert.DoesNotContain("AuthorizationApproved", screen);
        }

        [Fact]
        public void DetailShowsTheRequestWithTheButtonsThatTheServerAllows()
        {
            using Phone.Phone phone = Setup.SignIn("mario", "mario123", out _);
            // Row 1 opens its detail. OK and Rifiuta are followed directly by a newline, meaning
            // neither is marked disabled.
            string screen = phone.Do("select 1");
            Assert.Contains("Id Richiedente: [Giulia Verdi]", screen);
            Assert.Contains("Data Richiesta: [17/10/2026 15:52:00]", screen);
            Assert.Contains("Codice Cliente: [CL-4416]", screen);
            Assert.Contains("Titolo: [Piano di sicurezza]", screen);
            // Carriage returns are removed so the newline check holds whatever line endings the
            // screen uses.
            Assert.Contains("(OK)\n", screen.Replace("\r", ""));
            Assert.Contains("(Rifiuta)\n", screen.Replace("\r", ""));
            phone.Do("back");
            phone.Do("menu 2");
            // The second history row is already refused, so the server allows neither action and
            // both buttons are disabled.
            screen = phone.Do("select 2");
            Assert.Contains("Stato: [AuthorizationRefused]", screen);
            Assert.Contains("(OK) disabled", screen);
            Assert.Contains("(Rifiuta) disabled", screen);
        }

        [Fact]
        public void ApproveMovesTheRequestFromThePendingListToTheHistory()
        {
            using Phone.Phone phone = Setup.SignIn("mario", "mario123", out _);
            phone.Do("select 1");
            // The first pending row is record 16. Approving shows the new state, today's
            // authorization date and disabled buttons, and sets the record's state to 2 on the
            // server.
            string screen = phone.Do("tap OK");
            Assert.Contains("Stato: [AuthorizationApproved]", screen);
            Assert.Contains($"Data Autorizzazione: [{DateTime.Now:dd/MM/yyyy}", screen);
            Assert.Contains("(OK) disabled", screen);
            Assert.Equal(2, Record(16).ModStateId);
            phone.Do("back");
            // After going back, the refreshed pending list no longer holds the request and the
            // history shows it approved.
            Assert.DoesNotContain("17/10/2026", phone.Do("refresh"));
            Assert.Contains("17/10/2026 15:52:00 | AuthorizationApproved", phone.Do("menu 2"));
        }

        [Fact]
        public void RejectRefusesTheRequest()
        {
            using Phone.Phone phone = Setup.SignIn("mario", "mario123", out _);
            // Row 2 is record 15. Rejecting sets its state to 3 and stamps its authorization date.
            phone.Do("select 2");
            Assert.Contains("Stato: [AuthorizationRefused]", phone.Do("tap Rifiuta"));
            Assert.Equal(3, Record(15).ModStateId);
            Assert.NotNull(Record(15).DataAutorizzazione);
        }

        [Fact]
        public void AnActionThatTheServerNoLongerAllowsShowsError()
        {
            using Phone.Phone phone = Setup.SignIn("mario", "mario123", out _);
            phone.Do("select 1");
            // The record is refused on the server after its detail opened with OK enabled, so the
            // tap gets the Error alert and the state stays 3.
            Record(16).ModStateId = 3;
            Assert.Contains("(alert) Error [OK]", phone.Do("tap OK"));
            Assert.Equal(3, Record(16).ModStateId);
        }

        [Fact]
        public void A401RefreshesOnceAndASecondSignsOut()
        {
            using Phone.Phone phone = Setup.SignIn("mario", "mario123", out _);
            // With the session expired the detail call is refused once; the app refreshes the
            // token and the detail still loads.
            Setup.Store.Sessions.ForEach(s => s.Expires = DateTime.UtcNow.AddSeconds(-1));
            Assert.Contains("Titolo: [Piano di sicurezza]", phone.Do("select 1"));
            phone.Do("back");
            TimeSpan lifetime = Setup.Store.TokenLifetime;
            // A negative lifetime makes each new token expire at once, so the retried call is
            // refused a second time and the app signs out. The lifetime is restored right after
            // the call, before any assertion.
            Setup.Store.TokenLifetime = TimeSpan.FromSeconds(-1);
            Setup.Store.Sessions.ForEach(s => s.Expires = DateTime.UtcNow.AddSeconds(-1));
            string screen = phone.Do("refresh");
            Setup.Store.TokenLifetime = lifetime;
            Assert.Contains("(Entra)", screen);
            // Three sessions for mario: one from sign-in, one from the first refresh and one from
            // the second.
            Assert.Equal(3, Setup.Store.Sessions.Count(s => s.User.username == "mario"));
        }

        [Fact]
        public void AnUnknownRequestShowsUrlNotFound()
        {
            using Phone.Phone phone = Setup.SignIn("mario", "mario123", out _);
            // Opening a notification for a random request guid makes the app show the Url not
            // found alert.
            Assert.Contains("(alert) Url not found! [OK]", phone.Do($"open {Guid.NewGuid()} {ZalmezoConsts.ZalmezoAuthorizationsWorkflow} {Guid.NewGuid()}"));
        }
    }
}
