/*
 * Constants shared across the helper: pagination defaults, the URL segments and controller and
 * method names that ZalmezoUrlUtils joins into endpoint URLs, the language codes and locale names
 * used by GetCulture, status codes, and workflow enums. Being const, the strings and numbers are
 * compiled into their callers, so changing one needs those callers rebuilt. The Guid is static
 * readonly instead, because a Guid can't be const.
 */
using System;
using System.Collections.Generic;

namespace Zalmezo.Mobile.Helper
{
    public class ZalmezoConsts
    {
        #region Pagination

        public const int ZalmezoPaginationStartValue = -1;

        /// <summary>
        /// First page number that ZalmezoFilterParameters sets on creation.
        /// </summary>
        public const int ZalmezoPaginationStartCurrentPage = 1;

        /// <summary>
        /// Default page size that ZalmezoFilterParameters sets on creation.
        /// </summary>
        public const int ZalmezoPaginationStartItemsPerPage = 15;

        public const int ZalmezoPaginationThreshold = 5;

        #endregion Pagination

        #region Controller

        /// <summary>
        /// Segment placed after the base URL for data calls; ZalmezoUrlUtils adds a slash after it,
        /// giving "base/api/".
        /// </summary>
        public const string ZalmezoUrlSuffixApi = "api";

        /// <summary>
        /// Appended straight after the base URL's trailing slash, with no "api/" segment and no
        /// final slash, giving "base/token".
        /// </summary>
        public const string ZalmezoUrlSuffixAuthentication = "token";

        /// <summary>
        /// Controller names become the path segment after "api/" exactly as written, case included;
        /// the builders add the slash after each one.
        /// </summary>
        public const string ZalmezoController_AssAnagraficaImpresa = "AssAnagraficaImpresa";

        public const string ZalmezoController_Documenti = "Documenti";

        public const string ZalmezoController_Kbs_EventLogs = "Kbs_EventLogs";

        public const string ZalmezoController_KbsConfiguration = "KbsConfiguration";

        /// <summary>
        /// The fixed controller used by BuildUrlLogout.
        /// </summary>
        public const string ZalmezoController_KbsGeneric = "KbsGeneric";

        public const string ZalmezoController_Kgc_Consuntivazioni = "Kgc_Consuntivazioni";

        public const string ZalmezoController_Log_Entita = "Log_Entita";

        /// <summary>
        /// The fixed controller for BuildUrlRegisterDevice and BuildUrlUnregisterDevice.
        /// </summary>
        public const string ZalmezoController_Tab_Utenti_Dispositivi = "Tab_Utenti_Dispositivi";

        public const string ZalmezoController_Kbs_NotificationsAddressees = "Kbs_NotificationsAddressees";

        /// <summary>
        /// The fixed controller for all eight notification URL builders.
        /// </summary>
        public const string ZalmezoController_Webhooks = "Webhooks";

        public const string ZalmezoController_Bon_Sic_DocumentiAutorizzazioni = "Bon_Sic_DocumentiAutorizzazioni";

        #endregion

        #region ControllerMethod

        /// <summary>
        /// Method names form the last path segment. BuildMethod only trims them and adds no slash,
        /// so a query string can follow directly.
        /// </summary>
        public const string ZalmezoControllerMethodCount = "Count";

        public const string ZalmezoControllerMethodList = "List";

        public const string ZalmezoControllerMethodPage = "Page";

        public const string ZalmezoControllerMethodGetRecord = "GetRecord";

        public const string ZalmezoControllerMethodGetNewItem = "GetNewItem";

        public const string ZalmezoControllerMethodExecuteWorkflow = "ExecuteWorkflow";

        public const string ZalmezoControllerMethodRegisterDevice = "RegisterDevice";

        public const string ZalmezoControllerMethodUnregisterDevice = "UnregisterDevice";

        public const string ZalmezoControllerMethodLogout = "Logout";

        public const string ZalmezoControllerMethodNotificationDisplayed = "NotificationDisplayed";

        public const string ZalmezoControllerMethodNotificationClicked = "NotificationClicked";

        public const string ZalmezoControllerMethodNotificationDismissed = "NotificationDismissed";

        public const string ZalmezoControllerMethodNotificationHided = "NotificationHided";
        public const string ZalmezoControllerMethodSetNotificationsDisplayed = "SetNotificationsDisplayed";

        public const string ZalmezoControllerMethodSetNotificationsClicked = "SetNotificationsClicked";

        public const string ZalmezoControllerMethodSetNotificationsDismissed = "SetNotificationsDismissed";

        public const string ZalmezoControllerMethodSetNotificationsHided = "SetNotificationsHided";

        #endregion ControllerMethod

        #region Syncfusion

        public const string SyncfusionLicense = "YOUR_SYNCFUSION_LICENSE_KEY";

        #endregion Syncfusion

        #region Database

        public const string ZalmezoDatabaseName = "Zalmezo.Mobile.db";

        #endregion Database

        #region Security

        public static readonly Guid DocumentsSecurity_LimitedAccess_G1 = new Guid("00000000-0000-0000-0000-300000000001");

        #endregion Security

        #region Language

        /// <summary>
        /// Compared in GetCulture against the upper-cased user code, so these must stay upper case
        /// to ever match. Each language has a plain form and an underscore-prefixed form.
        /// </summary>
        public const string ZalmezoLanguage_ITA = "ITA";

        public const string ZalmezoLanguage__ITA = "_ITA";

        public const string ZalmezoLanguage_ENG = "ENG";

        public const string ZalmezoLanguage__ENG = "_ENG";

        #endregion Language

        #region Locale

        /// <summary>
        /// Culture names handed to CultureInfo; "en" is also the fallback whenever the mapping
        /// fails.
        /// </summary>
        public const string ZalmezoLocale_IT = "it";

        public const string ZalmezoLocale_EN = "en";

        #endregion Locale

        #region NotificationsAdditionalData

        public const string ZalmezoNotificationsAdditionalDataWorkflow = "Workflow";

        public const string ZalmezoNotificationsAdditionalDataRecordGuid = "RecordGuid";

        #endregion NotificationsAdditionalData

        #region NotificationsEvents

        public const string ZalmezoNotificationsReceived = "NotificationsReceived";

        public const string ZalmezoNotificationsOpened = "NotificationsOpened";

        #endregion NotificationsEvents

        #region StatusCode

        public const int ZalmezoStatusCode_Obsolescence = 491;

        public const int ZalmezoStatusCode_InvalidCredentials = 1001;

        public const int ZalmezoStatusCode_NetworkMissing = 1002;

        #endregion

        #region Error

        public const string ZalmezoError_CodeError = "Code error";

        #endregion

        #region AuthorizationsWorkflow

        public const string ZalmezoAuthorizationsWorkflow = "BON_SIC_DOCUMENTIAUTORIZZAZIONI";

        /// <summary>
        /// Explicit values keep each member's number fixed even if members are reordered or added.
        /// </summary>
        public enum ZalmezoAuthorizationsWorkflowStates
        {
            State_1_AuthorizationRequested = 1,
            State_2_AuthorizationApproved = 2,
            State_3_AuthorizationRefused = 3,
            State_4_AuthorizationExpired = 4
        }

        public enum ZalmezoAuthorizationsWorkflowActions
        {
            Action_1__1_1_InsertAuthorization = 1,
            Action_2_1_2_Authorize = 2,
            Action_3_1_3_Refuse = 3,
            Action_4_3_1_Reactivate = 4,
            Action_5_2_4_Expire = 5,
            Action_6_1_4_Expire = 6
        }

        #endregion AuthorizationsWorkflow

        /// <summary>
        /// Default list size that ZalmezoFilterParameters puts in itemsPerList.
        /// </summary>
        public const int ZalmezoItemsPerList_Default = 1000;

        public const int ZalmezoItemsPerList_NoFilter = 0;

        /// <summary>
        /// Copied into ZalmezoCallParameters.VersionClient each time an instance is built.
        /// </summary>
        public const int AppVersion = 1;
    }
}
