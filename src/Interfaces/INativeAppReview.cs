/*
 * Declares the request to open an app review for a package.
 */
namespace NordaVio.Mobile
{
    public interface INativeAppReview
    {
        void AppReview(string packageName);
    }
}
