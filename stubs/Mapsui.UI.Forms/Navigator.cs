// Stand-in for Mapsui 2.x (not served here): Mapsui INavigator and Navigator, which move a Viewport at once (no animation).
using System;
using System.Collections.Generic;
using Mapsui.Animations;
using Mapsui.Geometries;
using Mapsui.Utilities;

namespace Mapsui
{
    public interface INavigator
    {
        /// <summary>
        /// Web mercator zoom-level resolutions, zoom 0 to 20.
        /// </summary>
        IReadOnlyList<double> Resolutions { get; }

        void NavigateTo(BoundingBox extent, ScaleMethod scaleMethod = ScaleMethod.Fit);
        void CenterOn(Point center);
        void CenterOnAndZoomTo(Point center, double resolution, long duration = 0, Easing easing = null);
    }

    public class Navigator : INavigator
    {
        private static readonly double[] ZoomResolutions = CreateResolutions();

        private readonly Viewport viewport;

        public Navigator(Viewport viewport)
        {
            this.viewport = viewport ?? throw new ArgumentNullException(nameof(viewport));
        }

        public IReadOnlyList<double> Resolutions => ZoomResolutions;

        /// <summary>
        /// Centres on the box and picks the resolution that fits it (Fit) or fills the view with it
        /// (Fill). A box without width or height only moves the centre.
        /// </summary>
        public void NavigateTo(BoundingBox extent, ScaleMethod scaleMethod = ScaleMethod.Fit)
        {
            if (extent == null)
            {
                throw new ArgumentNullException(nameof(extent));
            }

            var resolutionX = extent.Width / viewport.Width;
            var resolutionY = extent.Height / viewport.Height;
            var resolution = scaleMethod == ScaleMethod.Fill
                ? Math.Min(resolutionX, resolutionY)
                : Math.Max(resolutionX, resolutionY);

            CenterOn(extent.Centroid);
            if (resolution > 0)
            {
                viewport.SetResolution(resolution);
            }
        }

        public void CenterOn(Point center)
        {
            if (center == null)
            {
                throw new ArgumentNullException(nameof(center));
            }

            viewport.SetCenter(center.X, center.Y);
        }

        public void ZoomTo(double resolution)
        {
            viewport.SetResolution(resolution);
        }

        /// <summary>
        /// Duration and easing are accepted but ignored: the change is applied at once.
        /// </summary>
        public void CenterOnAndZoomTo(Point center, double resolution, long duration = 0, Easing easing = null)
        {
            CenterOn(center);
            ZoomTo(resolution);
        }

        private static double[] CreateResolutions()
        {
            var result = new double[21];
            for (var zoom = 0; zoom < result.Length; zoom++)
            {
                result[zoom] = 156543.03392804097 / Math.Pow(2, zoom);
            }

            return result;
        }
    }
}
