// Stand-in for the Wkx library (not served here): point, line, polygon and collection types.
using System.Collections.Generic;
using System.Linq;

namespace Wkx
{
    public class Point : Geometry
    {
        public Point()
        {
        }

        public Point(double x, double y, double? z = null, double? m = null)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.M = m;
        }

        public double? X { get; }
        public double? Y { get; }
        public double? Z { get; }
        public double? M { get; }

        public bool IsEmpty => !this.X.HasValue && !this.Y.HasValue;

        internal override IEnumerable<Point> GetPoints()
        {
            return this.IsEmpty ? Enumerable.Empty<Point>() : new[] { this };
        }
    }

    public class LineString : Geometry
    {
        public LineString()
        {
        }

        public LineString(IEnumerable<Point> points)
        {
            this.Points.AddRange(points);
        }

        public List<Point> Points { get; } = new List<Point>();

        internal override IEnumerable<Point> GetPoints()
        {
            return this.Points;
        }
    }

    /// <summary>
    /// Rings[0] is the exterior ring, any further rings are holes.
    /// </summary>
    public class Polygon : Geometry
    {
        public Polygon(IEnumerable<LineString> rings)
        {
            this.Rings.AddRange(rings);
        }

        public List<LineString> Rings { get; } = new List<LineString>();

        internal override IEnumerable<Point> GetPoints()
        {
            return this.Rings.SelectMany(r => r.Points);
        }
    }

    public class MultiLineString : Geometry
    {
        public MultiLineString()
        {
        }

        public MultiLineString(IEnumerable<LineString> lineStrings)
        {
            this.Geometries.AddRange(lineStrings);
        }

        public List<LineString> Geometries { get; } = new List<LineString>();

        internal override IEnumerable<Point> GetPoints()
        {
            return this.Geometries.SelectMany(g => g.GetPoints());
        }
    }

    public class MultiPolygon : Geometry
    {
        public MultiPolygon(IEnumerable<Polygon> polygons)
        {
            this.Geometries.AddRange(polygons);
        }

        public List<Polygon> Geometries { get; } = new List<Polygon>();

        internal override IEnumerable<Point> GetPoints()
        {
            return this.Geometries.SelectMany(g => g.GetPoints());
        }
    }

    public class GeometryCollection : Geometry
    {
        public List<Geometry> Geometries { get; } = new List<Geometry>();

        internal override IEnumerable<Point> GetPoints()
        {
            return this.Geometries.SelectMany(g => g.GetPoints());
        }
    }
}
