namespace NordaVio.Mobile
{
    /// <summary>
    /// Implemented by the platform head: opens the store's review page for the app.
    /// </summary>
    public interface INativeAppReview
    {
        void AppReview(string packageName);
    }
}
