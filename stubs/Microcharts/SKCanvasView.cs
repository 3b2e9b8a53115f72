// Stand-in for SkiaSharp.Views.Forms (not served here): a view that paints itself on a raster SkiaSharp surface.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>
        /// Pixel size of the surface painted last; empty before the first paint.
        /// </summary>
        public SKSize CanvasSize { get; private set; }

        /// <summary>
        /// Paints at once: makes a surface of the view's size (360x100 while the view has no
        /// size yet) and raises PaintSurface with it.
        /// </summary>
        public void InvalidateSurface()
        {
            var width = Width > 0 ? (int)Math.Ceiling(Width) : 360;
            var height = Height > 0 ? (int)Math.Ceiling(Height) : 100;
            var info = new SKImageInfo(width, height);
            using (var surface = SKSurface.Create(info))
            {
                CanvasSize = new SKSize(width, height);
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (width > 0 && height > 0)
            {
                InvalidateSurface();
            }
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}
