/*
 * Declares how a font size becomes the platform's own size.
 */
namespace NordaVio.Mobile
{
    public interface INativeFont
    {
        float GetNativeSize(double size);
    }
}
