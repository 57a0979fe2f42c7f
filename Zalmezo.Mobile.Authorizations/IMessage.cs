/*
 * Contract for showing a message to the user as a long or short alert.
 */
namespace Zalmezo.Mobile.Authorizations
{
    public interface IMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
