/*
 * Builds endpoint URLs by joining trimmed parts: the base URL with a trailing slash, then "api/",
 * then the controller with a trailing slash, then the method name and an optional query string.
 * The private helpers normalize each part and return null for a blank one. Every public builder
 * except BuildUrlAuthentication passes that null on and also turns any exception into null, so
 * callers check for null rather than catching. Example: BuildUrlCount(" srv ", "Documenti") gives
 * "srv/api/Documenti/Count".
 */
using System;

namespace Zalmezo.Mobile.Helper
{
    public static class ZalmezoUrlUtils
    {
        #region private members

        /// <summary>
        /// Parts are joined with this one divider and are never URL-encoded.
        /// </summary>
        private const string sitePathDivider = "/";

        #endregion

        #region Private methods

        /// <summary>
        /// Trims, then adds a slash only when none ends the string, so "srv" and "srv/" both give
        /// "srv/" while "srv//" stays as it is. Blank or null input gives null.
        /// </summary>
        private static string BuildUrl(string baseUrl)
        {
            if (!string.IsNullOrWhiteSpace(baseUrl))
            {
                baseUrl = baseUrl.Trim();

                if (!baseUrl.EndsWith(sitePathDivider))
                {
                    baseUrl += sitePathDivider;
                }
            }
            else
            {
                baseUrl = null;
            }

            return baseUrl;
        }

        /// <summary>
        /// Same rules as BuildUrl, applied to a controller name: "Documenti" gives "Documenti/".
        /// </summary>
        private static string BuildController(string controller)
        {
            if (!string.IsNullOrWhiteSpace(controller))
            {
                controller = controller.Trim();

                if (!controller.EndsWith(sitePathDivider))
                {
                    controller += sitePathDivider;
                }
            }
            else
            {
                controller = null;
            }

            return controller;
        }

        /// <summary>
        /// Only trimmed: as the last path segment a method takes no slash, so a query string can
        /// follow it. Blank input gives null.
        /// </summary>
        private static string BuildMethod(string method)
        {
            if (!string.IsNullOrWhiteSpace(method))
            {
                method = method.Trim();
            }
            else
            {
                method = null;
            }

            return method;
        }

        /// <summary>
        /// Appends the trimmed "api" segment with its slash; a blank base or a blank suffix
        /// constant gives null. Example: "srv" becomes "srv/api/".
        /// </summary>
        private static string BuildUrlApi(string baseUrl)
        {
            baseUrl = BuildUrl(baseUrl);

            if (!string.IsNullOrWhiteSpace(baseUrl))
            {
                string urlSuffixApi = ZalmezoConsts.ZalmezoUrlSuffixApi;

                if (!string.IsNullOrWhiteSpace(urlSuffixApi))
                {
                    urlSuffixApi = urlSuffixApi.Trim();
                    if (!urlSuffixApi.EndsWith(sitePathDivider))
                    {
                        urlSuffixApi += sitePathDivider;
                    }

                    baseUrl += urlSuffixApi;
                }
                else
                {
                    baseUrl = null;
                }
            }
            else
            {
                baseUrl = null;
            }

            return baseUrl;
        }

        /// <summary>
        /// Null when either part is blank, so a missing controller never leaves a bare "srv/api/".
        /// Example: ("srv", "Documenti") gives "srv/api/Documenti/".
        /// </summary>
        private static string BuildUrlApiController(string baseUrl, string controller)
        {
            baseUrl = ZalmezoUrlUtils.BuildUrlApi(baseUrl);
            controller = ZalmezoUrlUtils.BuildController(controller);

            if (!string.IsNullOrWhiteSpace(baseUrl) && !string.IsNullOrWhiteSpace(controller))
            {
                baseUrl = baseUrl + controller;
            }
            else
            {
                baseUrl = null;
            }

            return baseUrl;
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// Has no try/catch, unlike the other public builders. "srv" gives "srv/token", with no
        /// "api/" segment and no final slash.
        /// </summary>
        public static string BuildUrlAuthentication(string baseUrl)
        {
            baseUrl = BuildUrl(baseUrl);

            if (!string.IsNullOrWhiteSpace(baseUrl))
            {
                string urlSuffixAuthentication = ZalmezoConsts.ZalmezoUrlSuffixAuthentication;

                if (!string.IsNullOrWhiteSpace(urlSuffixAuthentication))
                {
                    urlSuffixAuthentication = urlSuffixAuthentication.Trim();
                    baseUrl += urlSuffixAuthentication;
                }
                else
                {
                    baseUrl = null;
                }
            }
            else
            {
                baseUrl = null;
            }

            return baseUrl;
        }

        public static string BuildUrlCount(string baseUrl, string controller)
        {
            string url = null;

            try
            {
                url = BuildUrlApiController(baseUrl, controller);
                // The method constant goes through BuildMethod, so a blank constant also yields
                // null.
                string method = BuildMethod(ZalmezoConsts.ZalmezoControllerMethodCount);

                if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(method))
                {
                    url = url + method;
                }
                else
                {
                    url = null;
                }
            }
            catch (Exception exception)
            {
                // Any exception from any helper ends as a null URL instead of propagating.
                url = null;
            }

            return url;
        }

        /// <summary>
        /// Like BuildUrlCount, but with the List method: "srv/api/Documenti/List".
        /// </summary>
        public static string BuildUrlList(string baseUrl, string controller)
        {
            string url = null;

            try
            {
                url = BuildUrlApiController(baseUrl, controller);
                string method = BuildMethod(ZalmezoConsts.ZalmezoControllerMethodList);

                if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(method))
                {
                    url = url + method;
                }
                else
                {
                    url = null;
                }
            }
            catch (Exception exception)
            {
                url = null;
            }

            return url;
        }

        /// <summary>
        /// Like BuildUrlCount, but with the Page method; the paging values themselves are not part
        /// of the URL.
        /// </summary>
        public static string BuildUrlPage(string baseUrl, string controller)
        {
            string url = null;

            try
            {
                url = BuildUrlApiController(baseUrl, controller);
                string method = BuildMethod(ZalmezoConsts.ZalmezoControllerMethodPage);

                if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(method))
                {
                    url = url + method;
                }
                else
                {
                    url = null;
                }
            }
            catch (Exception exception)
            {
                url = null;
            }

            return url;
        }

        /// <summary>
        /// Requires recordGuid and returns null without it. The Guid goes into the kbs_Guid query
        /// parameter.
        /// </summary>
        public static string BuildUrlGetRecord(string baseUrl, string controller, Guid? recordGuid)
        {
            string url = null;

            try
            {
                url = BuildUrlApiController(baseUrl, controller);
                string method = BuildMethod(ZalmezoConsts.ZalmezoControllerMethodGetRecord);

                if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(method) && recordGuid.HasValue)
                {
                    // A Guid prints in its hyphenated 36-character form, which needs no escaping
                    // in a query string.
                    url = $"{url}{method}?kbs_Guid={recordGuid.ToString()}";
                }
                else
                {
                    url = null;
                }
            }
            catch (Exception exception)
            {
                url = null;
            }

            return url;
        }

        /// <summary>
        /// Unlike GetRecord, recordGuid is optional. Without it the URL ends at GetNewItem; with
        /// it, "?recordGuid=" and the Guid are added.
        /// </summary>
        public static string BuildUrlGetNewItem(string baseUrl, string controller, Guid? recordGuid)
        {
            string url = null;

            try
            {
                url = BuildUrlApiController(baseUrl, controller);
                string method = BuildMethod(ZalmezoConsts.ZalmezoControllerMethodGetNewItem);

                if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(method))
                {
                    url += method;

                    if (recordGuid.HasValue)
                    {
                        url = $"{url}?recordGuid={recordGuid.ToString()}";
                    }
                }
                else
                {
                    url = null;
                }
            }
            catch (Exception exception)
            {
                url = null;
            }

            return url;
        }

        /// <summary>
        /// Requires actionId and returns null when it is missing. An actionId of 3 yields
        /// "srv/api/&lt;controller&gt;/ExecuteWorkflow?actionId=3".
        /// </summary>
        public static string BuildUrlExecuteWorkflow(string baseUrl, string controller, int? actionId)
        {
            string url = null;

            try
            {
                url = BuildUrlApiController(baseUrl, controller);
                string method = BuildMethod(ZalmezoConsts.ZalmezoControllerMethodExecuteWorkflow);

                if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(method) && actionId.HasValue)
                {
                    url = $"{url}{method}?actionId={actionId.ToString()}";
                }
                else
                {
                    url = null;
                }
            }
            catch (Exception exception)
            {
                url = null;
            }

            return url;
        }

        /// <summary>
        /// Public overload of the private BuildUrlApi. The method is appended untrimmed, not passed
        /// through BuildMethod, and nothing follows it, so a caller can include its own query
        /// string; a whitespace-only method gives null.
        /// </summary>
        public static string BuildUrlApi(string baseUrl, string controller, string method)
        {
            string url = null;

            try
            {
                url = ZalmezoUrlUtils.BuildUrlApiController(baseUrl, controller);

                if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(method))
                {
                    url += method;
                }
                else
                {
                    url = null;
                }
            }
            catch (Exception exception)
            {
                url = null;
            }

            return url;
        }

        /// <summary>
        /// The controller is fixed to KbsGeneric, so only baseUrl varies:
        /// "srv/api/KbsGeneric/Logout".
        /// </summary>
        public static string BuildUrlLogout(string baseUrl)
        {
            string url = null;

            try
            {
                url = BuildUrlApiController(baseUrl, ZalmezoConsts.ZalmezoController_KbsGeneric);
                string method = BuildMethod(ZalmezoConsts.ZalmezoControllerMethodLogout);

                if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(method))
                {
                    url += method;
                }
                else
                {
                    url = null;
                }
            }
            catch (Exception exception)
            {
                url = null;
            }

            return url;
        }

        /// <summary>
        /// Uses the fixed controller Tab_Utenti_Dispositivi. A null deviceGuid gives null;
        /// otherwise the Guid goes into the deviceGuid query parameter.
        /// </summary>
        public static string BuildUrlRegisterDevice(string baseUrl, Guid? deviceGuid)
        {
            string url = null;

            try
            {
                url = BuildUrlApiController(baseUrl, ZalmezoConsts.ZalmezoController_Tab_Utenti_Dispositivi);
                string method = BuildMethod(ZalmezoConsts.ZalmezoControllerMethodRegisterDevice);

                if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(method) && deviceGuid.HasValue)
                {
                    url = $"{url}{method}?deviceGuid={deviceGuid.ToString()}";
                }
                else
                {
                    url = null;
                }
            }
            catch (Exception exception)
            {
                url = null;
            }

            return url;
        }

        /// <summary>
        /// Same shape as BuildUrlRegisterDevice, but with the UnregisterDevice method.
        /// </summary>
        public static string BuildUrlUnregisterDevice(string baseUrl, Guid? deviceGuid)
        {
            string url = null;

            try
            {
                url = BuildUrlApiController(baseUrl, ZalmezoConsts.ZalmezoController_Tab_Utenti_Dispositivi);
                string method = BuildMethod(ZalmezoConsts.ZalmezoControllerMethodUnregisterDevice);

                if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(method) && deviceGuid.HasValue)
                {
                    url = $"{url}{method}?deviceGuid={deviceGuid.ToString()}";
                }
                else
                {
                    url = null;
                }
            }
            catch (Exception exception)
            {
                url = null;
            }

            return url;
        }

        /// <summary>
        /// This and the seven notification builders after it share the fixed Webhooks controller
        /// and differ only in the method; this one gives "srv/api/Webhooks/NotificationDisplayed".
        /// </summary>
        public static string BuildUrlNotificationDisplayed(string baseUrl)
        {
            string url = null;

            try
            {
                url = BuildUrlApiController(baseUrl, ZalmezoConsts.ZalmezoController_Webhooks);
                string method = BuildMethod(ZalmezoConsts.ZalmezoControllerMethodNotificationDisplayed);

                if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(method))
                {
                    url += method;
                }
                else
                {
                    url = null;
                }
            }
            catch (Exception exception)
            {
                url = null;
            }

            return url;
        }

        /// <summary>
        /// Gives "srv/api/Webhooks/NotificationClicked".
        /// </summary>
        public static string BuildUrlNotificationClicked(string baseUrl)
        {
            string url = null;

            try
            {
                url = BuildUrlApiController(baseUrl, ZalmezoConsts.ZalmezoController_Webhooks);
                string method = BuildMethod(ZalmezoConsts.ZalmezoControllerMethodNotificationClicked);

                if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(method))
                {
                    url += method;
                }
                else
                {
                    url = null;
                }
            }
            catch (Exception exception)
            {
                url = null;
            }

            return url;
        }

        /// <summary>
        /// Gives "srv/api/Webhooks/NotificationDismissed".
        /// </summary>
        public static string BuildUrlNotificationDismissed(string baseUrl)
        {
            string url = null;

            try
            {
                url = BuildUrlApiController(baseUrl, ZalmezoConsts.ZalmezoController_Webhooks);
                string method = BuildMethod(ZalmezoConsts.ZalmezoControllerMethodNotificationDismissed);

                if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(method))
                {
                    url += method;
                }
                else
                {
                    url = null;
                }
            }
            catch (Exception exception)
            {
                url = null;
            }

            return url;
        }

        /// <summary>
        /// Uses the method name exactly as spelled in ZalmezoConsts, giving
        /// "srv/api/Webhooks/NotificationHided".
        /// </summary>
        public static string BuildUrlNotificationHided(string baseUrl)
        {
            string url = null;

            try
            {
                url = BuildUrlApiController(baseUrl, ZalmezoConsts.ZalmezoController_Webhooks);
                string method = BuildMethod(ZalmezoConsts.ZalmezoControllerMethodNotificationHided);

                if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(method))
                {
                    url += method;
                }
                else
                {
                    url = null;
                }
            }
            catch (Exception exception)
            {
                url = null;
            }

            return url;
        }

        /// <summary>
        /// The plural Set variants target separate methods on the same controller, here
        /// "srv/api/Webhooks/SetNotificationsDisplayed".
        /// </summary>
        public static string BuildUrlSetNotificationsDisplayed(string baseUrl)
        {
            string url = null;

            try
            {
                url = BuildUrlApiController(baseUrl, ZalmezoConsts.ZalmezoController_Webhooks);
                string method = BuildMethod(ZalmezoConsts.ZalmezoControllerMethodSetNotificationsDisplayed);

                if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(method))
                {
                    url += method;
                }
                else
                {
                    url = null;
                }
            }
            catch (Exception exception)
            {
                url = null;
            }

            return url;
        }

        /// <summary>
        /// Gives "srv/api/Webhooks/SetNotificationsClicked".
        /// </summary>
        public static string BuildUrlSetNotificationsClicked(string baseUrl)
        {
            string url = null;

            try
            {
                url = BuildUrlApiController(baseUrl, ZalmezoConsts.ZalmezoController_Webhooks);
                string method = BuildMethod(ZalmezoConsts.ZalmezoControllerMethodSetNotificationsClicked);

                if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(method))
                {
                    url += method;
                }
                else
                {
                    url = null;
                }
            }
            catch (Exception exception)
            {
                url = null;
            }

            return url;
        }

        /// <summary>
        /// Gives "srv/api/Webhooks/SetNotificationsDismissed".
        /// </summary>
        public static string BuildUrlSetNotificationsDismissed(string baseUrl)
        {
            string url = null;

            try
            {
                url = BuildUrlApiController(baseUrl, ZalmezoConsts.ZalmezoController_Webhooks);
                string method = BuildMethod(ZalmezoConsts.ZalmezoControllerMethodSetNotificationsDismissed);

                if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(method))
                {
                    url += method;
                }
                else
                {
                    url = null;
                }
            }
            catch (Exception exception)
            {
                url = null;
            }

            return url;
        }

        /// <summary>
        /// Gives "srv/api/Webhooks/SetNotificationsHided"; a blank base URL gives null.
        /// </summary>
        public static string BuildUrlSetNotificationsHided(string baseUrl)
        {
            string url = null;

            try
            {
                url = BuildUrlApiController(baseUrl, ZalmezoConsts.ZalmezoController_Webhooks);
                string method = BuildMethod(ZalmezoConsts.ZalmezoControllerMethodSetNotificationsHided);

                if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(method))
                {
                    url += method;
                }
                else
                {
                    url = null;
                }
            }
            catch (Exception exception)
            {
                url = null;
            }

            return url;
        }

        #endregion Public static methods
    }
}
