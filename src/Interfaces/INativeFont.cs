namespace NordaVio.Mobile
{
    /// <summary>
    /// Implemented by the platform head: converts a font size to the platform's pixel size.
    /// </summary>
    public interface INativeFont
    {
        float GetNativeSize(double size);
    }
}
