/*
 * Lets callers remove inactivity toasts by their tag and group.
 */
namespace PushNotificationController
{
    public interface IInactivityToastHandler
    {
        void ClearInactivityToastHistory(string tag,string group);
    }
}
