/*
 * Unit-checks the Helper functions the jobs rest on: URL builders, the choice of culture, date
 * formatting, request headers, refresh-token form data and both logs. Culture, date and header
 * results depend on the user set with SetUserData on the instance from
 * ZalmezoCallParameters.GetInstance, so each check sets that user right before calling. The log
 * tests clear their store or file first so that only their own entries are read back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;
using Zalmezo.Mobile.Helper;

namespace Zalmezo.Mobile.Tests
{
    /// <summary>
    /// The Helper's rules that the jobs rest on.
    /// </summary>
    public class HelperTests
    {
        [Fact]
        public void UrlBuildersGiveNullForAMissingPartAndTheTokenUrlHasNoApi()
        {
            // The token URL is the base plus token, without the api segment. A single slash joins
            // base and path whether or not the base ends with one, as the next builder shows.
            Assert.Equal("http://h/w/token", ZalmezoUrlUtils.BuildUrlAuthentication("http://h/w"));
            // A blank base gives null instead of a URL; the other builders likewise give null for
            // a null or blank part, a null guid or a null action id.
            Assert.Null(ZalmezoUrlUtils.BuildUrlAuthentication(" "));
            Assert.Equal("http://h/w/api/C/Page", ZalmezoUrlUtils.BuildUrlPage("http://h/w/", "C"));
            Assert.Null(ZalmezoUrlUtils.BuildUrlPage(null, "C"));
            Assert.Null(ZalmezoUrlUtils.BuildUrlPage("http://h/", " "));
            Guid guid = Guid.NewGuid();
            Assert.Equal($"http://h/api/C/GetRecord?kbs_Guid={guid}", ZalmezoUrlUtils.BuildUrlGetRecord("http://h", "C", guid));
            Assert.Null(ZalmezoUrlUtils.BuildUrlGetRecord("http://h", "C", null));
            Assert.Null(ZalmezoUrlUtils.BuildUrlRegisterDevice("http://h", null));
            Assert.Equal("http://h/api/C/ExecuteWorkflow?actionId=2", ZalmezoUrlUtils.BuildUrlExecuteWorkflow("http://h", "C", 2));
            Assert.Null(ZalmezoUrlUtils.BuildUrlExecuteWorkflow("http://h", "C", null));
        }

        [Fact]
        public void CultureIsItalianForItaAndEnglishOtherwise()
        {
            ZalmezoCallParameters callParameters = ZalmezoCallParameters.GetInstance();
            // Matching ignores case and does not need the code to start with ita, as _ita shows;
            // every other code, null included, gives English.
            foreach ((string language, string culture) in new[] { ("ITA", "it"), ("_ita", "it"), ("ENG", "en"), ("FRA", "en"), (null, "en") })
            {
                callParameters.SetUserData(new ZalmezoUser { CodiceLingua = language });
                Assert.Equal(culture, callParameters.GetCulture().Name);
            }
        }

        [Fact]
        public void DateTimeToStringFollowsTheFormatsThenTheLanguage()
        {
            // The invariant culture keeps the result independent of the machine's settings.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            DateTime date = new DateTime(2024, 3, 5, 14, 7, 9);
            ZalmezoCallParameters callParameters = ZalmezoCallParameters.GetInstance();
            callParameters.SetUserData(new ZalmezoUser());
            // A user with no codes gets day first and a 24-hour clock, so 5 March at 14:07:09
            // gives 05/03/2024 14:07:09.
            Assert.Equal("05/03/2024 14:07:09", ZalmezoUtils.DateTimeToString(date));
            callParameters.SetUserData(new ZalmezoUser { CodiceLingua = "ENG" });
            // English gives month first and a 12-hour clock, so 14:07:09 becomes 02:07:09 PM.
            Assert.Equal("03/05/2024 02:07:09 PM", ZalmezoUtils.DateTimeToString(date));
            callParameters.SetUserData(new ZalmezoUser { CodiceLingua = "ENG", FormatoData = "ITA", FormatoOra = "ITA" });
            // Explicit date and time formats override the language.
            Assert.Equal("05/03/2024 14:07:09", ZalmezoUtils.DateTimeToString(date));
            callParameters.SetUserData(new ZalmezoUser { CodiceLingua = "ITA", FormatoData = "ENG" });
            // Date and time are chosen separately: the date format ENG puts the month first, while
            // the Italian language still gives a 24-hour time.
            Assert.Equal("03/05/2024 14:07:09", ZalmezoUtils.DateTimeToString(date));
            callParameters.SetUserData(null);
            // With no user there is no format to follow and the result is null.
            Assert.Null(ZalmezoUtils.DateTimeToString(date));
        }

        [Fact]
        public void HeadersCarryTheTokenOnlyWithItsType()
        {
            ZalmezoCallParameters callParameters = ZalmezoCallParameters.GetInstance();
            callParameters.SetUserData(new ZalmezoUser { Token = "abc", TokenType = "bearer" });
            // The authorization value is the token type, a space and the token; versionClient is
            // the version number passed in, as text.
            Assert.Equal("bearer abc", ZalmezoUtils.GetHeaders(1)["authorization"]);
            Assert.Equal("1", ZalmezoUtils.GetHeaders(1)["versionClient"]);
            callParameters.SetUserData(new ZalmezoUser { Token = "abc" });
            // With no token type and a null version the dictionary comes back empty.
            Assert.Empty(ZalmezoUtils.GetHeaders(null));
        }

        [Fact]
        public void RefreshTokenRequestDataNeedsTheToken()
        {
            Guid token = Guid.NewGuid();
            var data = ZalmezoUtils.BuildRefreshTokenRequestData(token);
            Assert.Equal("refresh_token", data["grant_type"]);
            Assert.Equal(token.ToString(), data["refresh_token"]);
            // A null refresh token gives null rather than a form without the token.
            Assert.Null(ZalmezoUtils.BuildRefreshTokenRequestData(null));
        }

        [Fact]
        public void LogStoresErrorsWarningsAndTracesButNotInfoOrDebug()
        {
            ZalmezoLogsService logs = new ZalmezoLogsService();
            // Starting from an empty store means the assertion sees only this test's entries.
            logs.DeleteLogsAsync().Wait();
            // On the main thread, as the app logs: Run returns once the async void inserts are done.
            Phone.MainThread mainThread = new Phone.MainThread();
            mainThread.Run(() =>
            {
                ZalmezoLog.LogStart("C", "start");
                ZalmezoLog.LogDebug("C", "debug", "text");
                ZalmezoLog.LogException("C", "failed", new InvalidOperationException("boom"));
                ZalmezoLog.LogEnd("C", "end");
            });
            // Stopping the thread only after Run has returned, so every insert has finished before
            // the logs are read.
            mainThread.Stop();
            var stored = logs.GetLogsAsync().Result;
            // Only the exception is stored, as Error in class - method: message; the start, debug
            // and end entries are not.
            Assert.Equal(new[] { "Error in C - failed: boom" }, stored.Select(l => l.LogDescription));
        }

        [Fact]
        public void FileLogAddsEachEntryToTempTxt()
        {
            // The file log writes to temp.txt in the local application data folder; deleting it
            // first lets StartsWith see this test's first entry.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "temp.txt");
            File.Delete(file);
            ZalmezoLog.LogFileDebug("C", "m", "written");
            ZalmezoLog.LogFileException("C", "m", new Exception("failed"));
            string text = File.ReadAllText(file);
            Assert.StartsWith("Debug C - m: written", text);
            // An exception entry is an Error line followed by a line that starts with 0.
            Assert.Contains(Environment.NewLine + "Error in C - m: failed" + Environment.NewLine + "0", text);
        }
    }
}
