// Stand-in for Mapsui 2.x (not served here): Mapsui.Geometries.LineString and LinearRing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mapsui.Geometries
{
    public class LineString : Geometry
    {
        public LineString()
        {
        }

        public LineString(IEnumerable<Point> vertices)
        {
            Vertices = new List<Point>(vertices);
        }

        public IList<Point> Vertices { get; set; } = new List<Point>();

        /// <summary>
        /// The first vertex; throws on a line without vertices.
        /// </summary>
        public Point StartPoint => Vertices[0];

        public override BoundingBox BoundingBox
        {
            get
            {
                if (Vertices.Count == 0)
                {
                    return null;
                }

                return new BoundingBox(Vertices.Min(p => p.X), Vertices.Min(p => p.Y), Vertices.Max(p => p.X), Vertices.Max(p => p.Y));
            }
        }

        public override double Distance(Point point)
        {
            if (Vertices.Count == 0)
            {
                return double.MaxValue;
            }

            var result = Vertices[0].Distance(point);
            for (var i = 1; i < Vertices.Count; i++)
            {
                result = Math.Min(result, SegmentDistance(Vertices[i - 1], Vertices[i], point));
            }

            return result;
        }

        private static double SegmentDistance(Point a, Point b, Point p)
        {
            var dx = b.X - a.X;
            var dy = b.Y - a.Y;
            var lengthSquared = dx * dx + dy * dy;
            if (lengthSquared == 0)
            {
                return a.Distance(p);
            }

            // Project p onto the segment and clamp to its ends.
            var t = Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lengthSquared));
            return new Point(a.X + t * dx, a.Y + t * dy).Distance(p);
        }
    }

    public class LinearRing : LineString
    {
        public LinearRing()
        {
        }

        public LinearRing(IEnumerable<Point> vertices) : base(vertices)
        {
        }

        /// <summary>
        /// Even-odd ray casting; the ring need not repeat its first vertex at the end.
        /// </summary>
        public bool IsPointWithin(Point point)
        {
            var inside = false;
            for (int i = 0, j = Vertices.Count - 1; i < Vertices.Count; j = i++)
            {
                var a = Vertices[i];
                var b = Vertices[j];
                if ((a.Y > point.Y) != (b.Y > point.Y) &&
                    point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    inside = !inside;
                }
            }

            return inside;
        }
    }
}
