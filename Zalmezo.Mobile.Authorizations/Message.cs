using Xamarin.Forms;

[assembly: Dependency(typeof(Zalmezo.Mobile.Authorizations.Message))]
namespace Zalmezo.Mobile.Authorizations
{
    /// <summary>
    /// Shows a message as an alert with one button on the page on screen.
    /// </summary>
    public class Message : IMessage
    {
        #region Public methods

        public void LongAlert(string message)
        {
            Show(message);
        }

        public void ShortAlert(string message)
        {
            Show(message);
        }

        #endregion Public methods

        #region Private methods

        private static void Show(string message)
        {
            Application.Current.MainPage.DisplayAlert(null, message, "OK");
        }

        #endregion Private methods
    }
}
