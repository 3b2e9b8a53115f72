// Stand-in for Mapsui 2.x (not served here): Mapsui.Geometries.Geometry, the base of the map geometries.
using System;
using System.Collections.Generic;

namespace Mapsui.Geometries
{
    public abstract class Geometry
    {
        /// <summary>
        /// Null for a geometry without coordinates.
        /// </summary>
        public abstract BoundingBox BoundingBox { get; }

        /// <summary>
        /// Shortest planar distance in map units from the point to this geometry (0 inside a
        /// polygon); double.MaxValue for a geometry without coordinates.
        /// </summary>
        public abstract double Distance(Point point);

        internal static BoundingBox JoinBoxes(IEnumerable<Geometry> geometries)
        {
            BoundingBox result = null;
            foreach (var geometry in geometries)
            {
                var box = geometry?.BoundingBox;
                if (box != null)
                {
                    result = result == null ? box : result.Join(box);
                }
            }

            return result;
        }

        internal static double MinDistance(IEnumerable<Geometry> geometries, Point point)
        {
            var result = double.MaxValue;
            foreach (var geometry in geometries)
            {
                if (geometry != null)
                {
                    result = Math.Min(result, geometry.Distance(point));
                }
            }

            return result;
        }
    }
}
