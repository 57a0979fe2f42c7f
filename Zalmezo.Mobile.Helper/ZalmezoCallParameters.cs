/*
 * Keeps per-thread call context by installing itself as Thread.CurrentPrincipal. Any code on the
 * same thread that calls GetInstance then gets the same object, with its CorrelationGuid, user,
 * and the exception and trace lists gathered so far. ZalmezoLog reads CorrelationGuid from it for
 * every entry, so all logs from one thread share a Guid until the principal is replaced.
 * GetCulture turns the user's language code into a CultureInfo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using System.Threading;

namespace Zalmezo.Mobile.Helper
{
    public class ZalmezoCallParameters : IPrincipal
    {
        #region Private members

        /// <summary>
        /// Copied from ZalmezoConsts.AppVersion at construction and readonly after that, so it
        /// reports the value built into the app.
        /// </summary>
        private readonly int? versionClient;

        private List<Exception> exception;

        private List<Trace> trace;
        
        #endregion Private members

        #region Properties

        public ZalmezoUser User { get; private set; }

        public Guid? CorrelationGuid { get; private set; }

        public int? VersionClient
        {
            get
            {
                return versionClient;
            }
        }

        public Guid? DeviceGuid { get; set; }

        public List<Exception> Exception { get { return exception; } }

        public List<Trace> Trace { get { return trace; } }

        #endregion Properties

        #region Contructors

        /// <summary>
        /// Private, so instances come only from GetInstance, which installs them on the thread;
        /// each instance gets a fresh CorrelationGuid.
        /// </summary>
        private ZalmezoCallParameters(ZalmezoUser user)
        {
            User = user;
            CorrelationGuid = Guid.NewGuid();
            versionClient = ZalmezoConsts.AppVersion;
            DeviceGuid = null;
            exception = new List<Exception>();
            trace = new List<Trace>();
        }

        #endregion Contructors

        #region Public methods

        public static ZalmezoCallParameters GetInstance()
        {
            try
            {
                // A thread principal of another type makes this cast throw InvalidCastException,
                // which leads to the catch. A null principal casts to null without throwing and is
                // returned as it is.
                return (ZalmezoCallParameters)Thread.CurrentPrincipal;
            }
            catch
            {
                ZalmezoCallParameters zalmezoCallParameters = new ZalmezoCallParameters(new ZalmezoUser());
                // The identity of the principal being replaced is carried over onto the new one.
                IIdentity identity = Thread.CurrentPrincipal.Identity;
                zalmezoCallParameters.Identity = identity;
                Thread.CurrentPrincipal = zalmezoCallParameters;

                return zalmezoCallParameters;
            }
        }

        /// <summary>
        /// For a new instance this uses the given user. When a ZalmezoCallParameters is already
        /// installed, user is ignored and the existing User is kept, so SetUserData is the way to
        /// change it.
        /// </summary>
        public static ZalmezoCallParameters GetInstance(ZalmezoUser user)
        {
            try
            {
                return (ZalmezoCallParameters)Thread.CurrentPrincipal;
            }
            catch
            {
                ZalmezoCallParameters zalmezoCallParameters = new ZalmezoCallParameters(user);
                IIdentity identity = Thread.CurrentPrincipal.Identity;
                zalmezoCallParameters.Identity = identity;
                Thread.CurrentPrincipal = zalmezoCallParameters;

                return zalmezoCallParameters;
            }
        }

        /// <summary>
        /// Null is skipped and duplicates are kept, so each non-null call adds one entry.
        /// </summary>
        public void SetException(Exception exception)
        {
            if (exception != null)
            {
                this.exception.Add(exception);
            }
        }

        /// <summary>
        /// Swaps in a new exception list and also clears the trace list, so afterwards both are
        /// empty; a list reference taken earlier from Exception still holds the old entries.
        /// </summary>
        public void ClearException()
        {
            this.exception = new List<Exception>();
            ClearTrace();
        }

        public void SetTrace(Trace trace)
        {
            if (trace != null)
            {
                this.trace.Add(trace);
            }
        }

        public void ClearTrace()
        {
            this.trace = new List<Trace>();
        }

        public void SetUserData(ZalmezoUser userData)
        {
            User = userData;
        }

        /// <summary>
        /// Upper-cases User.CodiceLingua, so the match ignores case, and maps "ITA" or "_ITA" to
        /// "it". Every other code, a blank code or a null user gives "en". Example: "_ita" becomes
        /// "_ITA" and yields the Italian culture.
        /// </summary>
        public CultureInfo GetCulture()
        {
            CultureInfo currentCulture = new CultureInfo(ZalmezoConsts.ZalmezoLocale_EN);

            try
            {
                string culture = ZalmezoConsts.ZalmezoLocale_EN;
                if (User != null && !string.IsNullOrWhiteSpace(User.CodiceLingua))
                {
                    switch (User.CodiceLingua.ToUpper())
                    {
                        case ZalmezoConsts.ZalmezoLanguage_ITA:
                        case ZalmezoConsts.ZalmezoLanguage__ITA:
                            culture = ZalmezoConsts.ZalmezoLocale_IT;
                            break;
                        case ZalmezoConsts.ZalmezoLanguage_ENG:
                        case ZalmezoConsts.ZalmezoLanguage__ENG:
                            culture = ZalmezoConsts.ZalmezoLocale_EN;
                            break;
                        default:
                            culture = ZalmezoConsts.ZalmezoLocale_EN;
                            break;
                    }
                }

                currentCulture = new CultureInfo(culture);
            }
            catch (Exception exception)
            {
                // Any failure while building the culture falls back to English.
                currentCulture = new CultureInfo(ZalmezoConsts.ZalmezoLocale_EN);
            }

            return currentCulture;
        }

        #endregion Public methods

        #region Interface IPrincipal

        public IIdentity Identity { get; set; }

        /// <summary>
        /// The principal reports no roles: this returns false for any name.
        /// </summary>
        bool IPrincipal.IsInRole(string role)
        {
            return false;
        }
        #endregion
    }
}
