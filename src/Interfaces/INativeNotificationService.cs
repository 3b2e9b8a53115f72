/*
 * Declares how the app updates and stops its foreground notification.
 */
namespace NordaVio.Mobile
{
    public interface INativeNotificationService
    {
        void UpdatedNotification(string text);

        void StopForegroundNotificationService();
    }
}
