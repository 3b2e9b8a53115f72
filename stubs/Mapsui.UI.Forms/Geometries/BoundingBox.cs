// Stand-in for Mapsui 2.x (not served here): Mapsui.Geometries.BoundingBox, an axis-aligned box in map units.
using System;

namespace Mapsui.Geometries
{
    public class BoundingBox
    {
        public BoundingBox(double minX, double minY, double maxX, double maxY)
        {
            MinX = minX;
            MinY = minY;
            MaxX = maxX;
            MaxY = maxY;
        }

        public double MinX { get; }
        public double MinY { get; }
        public double MaxX { get; }
        public double MaxY { get; }

        public double Width => MaxX - MinX;
        public double Height => MaxY - MinY;
        public Point Centroid => new Point((MinX + MaxX) / 2, (MinY + MaxY) / 2);

        /// <summary>
        /// The smallest box holding both boxes; a null argument gives a copy of this box.
        /// </summary>
        public BoundingBox Join(BoundingBox box)
        {
            if (box == null)
            {
                return new BoundingBox(MinX, MinY, MaxX, MaxY);
            }

            return new BoundingBox(Math.Min(MinX, box.MinX), Math.Min(MinY, box.MinY),
                Math.Max(MaxX, box.MaxX), Math.Max(MaxY, box.MaxY));
        }
    }
}
