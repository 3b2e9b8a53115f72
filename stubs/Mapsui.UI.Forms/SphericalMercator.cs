// Stand-in for Mapsui 2.x (not served here): Mapsui.Projection.SphericalMercator, WGS84 lon/lat <-> web mercator metres.
using System;
using Mapsui.Geometries;

namespace Mapsui.Projection
{
    public static class SphericalMercator
    {
        private const double Radius = 6378137;
        private const double DegreesToRadians = Math.PI / 180;
        private const double RadiansToDegrees = 180 / Math.PI;

        public static Point FromLonLat(double lon, double lat)
        {
            var x = lon * DegreesToRadians * Radius;
            var y = Math.Log(Math.Tan(Math.PI / 4 + lat * DegreesToRadians / 2)) * Radius;
            return new Point(x, y);
        }

        public static Point ToLonLat(double x, double y)
        {
            var lon = x / Radius * RadiansToDegrees;
            var lat = (2 * Math.Atan(Math.Exp(y / Radius)) - Math.PI / 2) * RadiansToDegrees;
            return new Point(lon, lat);
        }
    }
}
