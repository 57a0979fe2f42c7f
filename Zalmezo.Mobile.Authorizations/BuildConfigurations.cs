using System;

namespace Zalmezo.Mobile.Authorizations
{
    /// <summary>
    /// Settings of this build: the push service's application id and the servers' addresses, which
    /// the environment variables ZALMEZO_BASE_URL and ZALMEZO_NOTIFICATIONS_URL override.
    /// </summary>
    public static class BuildConfigurations
    {
        #region Properties

        public static readonly Guid OneSignalApplicationId = new Guid("5a1e7c3d-0b4f-4c2a-9e61-7d2f8b3a4c10");

        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("ZALMEZO_BASE_URL") ?? "https://demo.example/WebApi/";

        public static readonly string NotificationsUrl = Environment.GetEnvironmentVariable("ZALMEZO_NOTIFICATIONS_URL") ?? "https://notifications.example/WebApi/";

        #endregion Properties
    }
}
