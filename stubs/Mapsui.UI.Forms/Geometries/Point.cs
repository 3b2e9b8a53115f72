// Stand-in for Mapsui 2.x (not served here): Mapsui.Geometries.Point with settable X and Y.
using System;

namespace Mapsui.Geometries
{
    public class Point : Geometry
    {
        public Point()
        {
        }

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public override BoundingBox BoundingBox => new BoundingBox(X, Y, X, Y);

        public override double Distance(Point point)
        {
            return Math.Sqrt((X - point.X) * (X - point.X) + (Y - point.Y) * (Y - point.Y));
        }
    }
}
