using System;
using System.Linq;
using Mapsui.Projection;

namespace NordaVio.Mobile.Map
{
    public static partial class MapHelpers
    {
        /// <summary>
        /// Projects a longitude/latitude geometry to a Web Mercator map geometry.
        /// </summary>
        public static Mapsui.Geometries.Geometry GetMapsuiGeometryWebMercator(Wkx.Geometry geometry)
        {
            switch (geometry)
            {
                case Wkx.Point point:
                    return SphericalMercator.FromLonLat(point.X.Value, point.Y.Value);
                case Wkx.LineString line:
                    return GetLineString(line);
                case Wkx.MultiLineString lines:
                    return new Mapsui.Geometries.MultiLineString { LineStrings = lines.Geometries.Select(GetLineString).ToList() };
                case Wkx.Polygon polygon:
                    return GetPolygon(polygon);
                case Wkx.MultiPolygon polygons:
                    return new Mapsui.Geometries.MultiPolygon { Polygons = polygons.Geometries.Select(GetPolygon).ToList() };
                default:
                    throw new NotSupportedException("No map geometry for " + geometry.GetType().Name);
            }
        }

        private static Mapsui.Geometries.Polygon GetPolygon(Wkx.Polygon polygon)
        {
            var rings = polygon.Rings.Select(ring => new Mapsui.Geometries.LinearRing(GetLineString(ring).Vertices)).ToList();
            return new Mapsui.Geometries.Polygon(rings[0], rings.Skip(1));
        }

        /// <summary>
        /// The map of a page with the basemap layer the user chose; Map.Home brings it to the start.
        /// </summary>
        public static Mapsui.Map MapCreate(Mapsui.Map map, Mapsui.Geometries.Point startPosition)
        {
            map.RotationLock = true;
            map.Layers.Add(BasemapHelper.GetNewBasemapLayer(new Services.Settings.SettingsService().DefaultBasemapLayer));
            return map;
        }

        /// <summary>
        /// Bytes of a hex string such as the EWKB geometries of the back end.
        /// </summary>
        public static byte[] ToByteArray(this string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }
    }
}
