// Stand-in for Mapsui 2.x (not served here): Mapsui IReadOnlyViewport and Viewport (centre, resolution, pixel size; no rotation).
using System;
using Mapsui.Geometries;

namespace Mapsui
{
    public interface IReadOnlyViewport
    {
        /// <summary>
        /// Map units per pixel.
        /// </summary>
        double Resolution { get; }

        /// <summary>
        /// The visible area in map units, from centre, resolution and pixel size.
        /// </summary>
        BoundingBox Extent { get; }

        /// <summary>
        /// Raised after the centre, resolution or size changed.
        /// </summary>
        event EventHandler ViewportChanged;
    }

    public class Viewport : IReadOnlyViewport
    {
        private double centerX;
        private double centerY;

        public Viewport(double width, double height, double resolution)
        {
            CheckPositive(width, nameof(width));
            CheckPositive(height, nameof(height));
            CheckPositive(resolution, nameof(resolution));
            Width = width;
            Height = height;
            Resolution = resolution;
        }

        public event EventHandler ViewportChanged;

        public double Resolution { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }

        public BoundingBox Extent
        {
            get
            {
                var halfWidth = Width * Resolution / 2;
                var halfHeight = Height * Resolution / 2;
                return new BoundingBox(centerX - halfWidth, centerY - halfHeight, centerX + halfWidth, centerY + halfHeight);
            }
        }

        public void SetCenter(double x, double y)
        {
            if (double.IsNaN(x) || double.IsNaN(y))
            {
                throw new ArgumentException("The centre must be a number.");
            }

            if (x == centerX && y == centerY)
            {
                return;
            }

            centerX = x;
            centerY = y;
            OnViewportChanged();
        }

        public void SetResolution(double resolution)
        {
            CheckPositive(resolution, nameof(resolution));
            if (resolution == Resolution)
            {
                return;
            }

            Resolution = resolution;
            OnViewportChanged();
        }

        public void SetSize(double width, double height)
        {
            CheckPositive(width, nameof(width));
            CheckPositive(height, nameof(height));
            if (width == Width && height == Height)
            {
                return;
            }

            Width = width;
            Height = height;
            OnViewportChanged();
        }

        private void OnViewportChanged()
        {
            // Raised with EventArgs.Empty in this stub, unlike Mapsui's viewport, which passes a
            // PropertyChangedEventArgs naming the changed property.
            ViewportChanged?.Invoke(this, EventArgs.Empty);
        }

        private static void CheckPositive(double value, string name)
        {
            if (!(value > 0) || double.IsInfinity(value))
            {
                throw new ArgumentOutOfRangeException(name, value, "Must be a positive number.");
            }
        }
    }
}
