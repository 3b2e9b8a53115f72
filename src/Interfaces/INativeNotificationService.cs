namespace NordaVio.Mobile
{
    /// <summary>
    /// Implemented by the platform head: the foreground notification shown while tracking.
    /// </summary>
    public interface INativeNotificationService
    {
        void UpdatedNotification(string text);

        void StopForegroundNotificationService();
    }
}
