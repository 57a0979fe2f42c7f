using Xamarin.Forms;

namespace Zalmezo.Mobile.Authorizations
{
    /// <summary>
    /// Shows a message to the user through the platform's IMessage.
    /// </summary>
    public static class ResourceManager
    {
        #region Public methods

        public static void ShortAlert(string message)
        {
            DependencyService.Get<IMessage>().ShortAlert(message);
        }

        public static void LongAlert(string message)
        {
            DependencyService.Get<IMessage>().LongAlert(message);
        }

        #endregion Public methods
    }
}
