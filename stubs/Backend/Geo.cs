// Stand-in for the back end's PostGIS work (not served here): EWKB hex reading and writing, haversine lengths, profiles and nearness.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace Backend
{
    public static class Geo
    {
        private const double EarthRadius = 6371000;

        public static readonly GeometryFactory Factory = new GeometryFactory(new PrecisionModel(), 4326);

        public static Geometry Read(string hex)
        {
            var reader = new WKBReader { HandleSRID = true, HandleOrdinates = Ordinates.XYZM };
            return reader.Read(Convert.FromHexString(hex));
        }

        // PostGIS-style EWKB (little endian, type | 0x80000000 Z | 0x40000000 M | 0x20000000 SRID) of a line or lines.
        public static string ToHex(Geometry geometry, bool z, bool m)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                Write(writer, geometry, z, m, true);
                writer.Flush();
                return Convert.ToHexString(stream.ToArray());
            }
        }

        private static void Write(BinaryWriter writer, Geometry geometry, bool z, bool m, bool srid)
        {
            uint type;
            switch (geometry)
            {
                case LineString _: type = 2; break;
                case MultiLineString _: type = 5; break;
                default: type = 7; break;
            }
            writer.Write((byte)1);
            writer.Write(type | (z ? 0x80000000u : 0) | (m ? 0x40000000u : 0) | (srid ? 0x20000000u : 0));
            if (srid)
            {
                writer.Write(geometry.SRID);
            }
            switch (geometry)
            {
                case LineString line:
                    WriteCoordinates(writer, line.Coordinates, z, m);
                    break;
                default:
                    writer.Write(geometry.NumGeometries);
                    for (int i = 0; i < geometry.NumGeometries; i++)
                    {
                        Write(writer, geometry.GetGeometryN(i), z, m, false);
                    }
                    break;
            }
        }

        private static void WriteCoordinates(BinaryWriter writer, Coordinate[] coordinates, bool z, bool m)
        {
            writer.Write(coordinates.Length);
            foreach (var c in coordinates)
            {
                WriteCoordinate(writer, c, z, m);
            }
        }

        private static void WriteCoordinate(BinaryWriter writer, Coordinate c, bool z, bool m)
        {
            writer.Write(c.X);
            writer.Write(c.Y);
            if (z)
            {
                writer.Write(double.IsNaN(c.Z) ? 0 : c.Z);
            }
            if (m)
            {
                writer.Write(double.IsNaN(c.M) ? 0 : c.M);
            }
        }

        /// <summary>
        /// Measures distance on a sphere of radius 6371000 m. PostGIS measures geography on the WGS
        /// 84 spheroid by default, so lengths and profile distances here can differ slightly from
        /// its results.
        /// </summary>
        public static double Haversine(Coordinate a, Coordinate b)
        {
            double rad = Math.PI / 180;
            double dlat = (b.Y - a.Y) * rad;
            double dlon = (b.X - a.X) * rad;
            double h = Math.Sin(dlat / 2) * Math.Sin(dlat / 2)
                + Math.Cos(a.Y * rad) * Math.Cos(b.Y * rad) * Math.Sin(dlon / 2) * Math.Sin(dlon / 2);
            return 2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        public static List<LineString> Lines(Geometry geometry)
        {
            var lines = new List<LineString>();
            for (int i = 0; i < geometry.NumGeometries; i++)
            {
                if (geometry.GetGeometryN(i) is LineString line)
                {
                    lines.Add(line);
                }
            }
            return lines;
        }

        public static bool IntersectsBox(Geometry geometry, double lat1, double lng1, double lat2, double lng2)
        {
            var box = Factory.ToGeometry(new Envelope(Math.Min(lng1, lng2), Math.Max(lng1, lng2), Math.Min(lat1, lat2), Math.Max(lat1, lat2)));
            return geometry.Intersects(box);
        }

        // The elevation profile: for each line 102 evenly spaced points, M the meters from the line's start.
        public static string Chart(Geometry geometry)
        {
            var lines = Lines(geometry).Select(Profile).ToArray();
            Geometry chart = lines.Length == 1 ? lines[0] : Factory.CreateMultiLineString(lines);
            return ToHex(chart, true, true);
        }

        private static LineString Profile(LineString line)
        {
            const int count = 102;
            var source = line.Coordinates;
            var steps = new double[source.Length];
            for (int i = 1; i < source.Length; i++)
            {
                steps[i] = steps[i - 1] + Haversine(source[i - 1], source[i]);
            }
            double total = steps[source.Length - 1];
            var points = new Coordinate[count];
            int segment = 1;
            for (int i = 0; i < count; i++)
            {
                double distance = total * i / (count - 1);
                while (segment < source.Length - 1 && steps[segment] < distance)
                {
                    segment++;
                }
                var a = source[Math.Max(0, segment - 1)];
                var b = source[Math.Min(segment, source.Length - 1)];
                double span = steps[Math.Min(segment, source.Length - 1)] - steps[Math.Max(0, segment - 1)];
                double f = span > 0 ? (distance - steps[segment - 1]) / span : 0;
                f = Math.Max(0, Math.Min(1, f));
                double za = double.IsNaN(a.Z) ? 0 : a.Z;
                double zb = double.IsNaN(b.Z) ? 0 : b.Z;
                points[i] = new CoordinateZM(a.X + (b.X - a.X) * f, a.Y + (b.Y - a.Y) * f, za + (zb - za) * f, distance);
            }
            return Factory.CreateLineString(points);
        }

        // Nearness in meters, measured on a local flat projection around the line (fine at these distances).
        public static bool WithinMeters(Geometry line, Geometry other, double meters)
        {
            double lat0 = line.EnvelopeInternal.Centre.Y * Math.PI / 180;
            double scale = EarthRadius * Math.PI / 180;
            Geometry Project(Geometry g)
            {
                var copy = g.Copy();
                copy.Apply(new ProjectFilter(Math.Cos(lat0) * scale, scale));
                copy.GeometryChanged();
                return copy;
            }
            return Project(line).IsWithinDistance(Project(other), meters);
        }

        private class ProjectFilter : IEntireCoordinateSequenceFilter
        {
            private readonly double xScale;
            private readonly double yScale;

            public ProjectFilter(double xScale, double yScale)
            {
                this.xScale = xScale;
                this.yScale = yScale;
            }

            public bool Done => false;

            public bool GeometryChanged => true;

            public void Filter(CoordinateSequence seq)
            {
                for (int i = 0; i < seq.Count; i++)
                {
                    seq.SetX(i, seq.GetX(i) * xScale);
                    seq.SetY(i, seq.GetY(i) * yScale);
                }
            }
        }
    }
}
