/*
 * Derives trail statistics from line geometries and builds the trail feature for the map. Geometry
 * strings are turned into bytes, read as EWKB, written out as WKT and parsed back into Wkx
 * geometry. Distance and climb methods walk consecutive vertices, treating X as longitude and Y as
 * latitude, and return feet or formatted "feet" and "mph" strings. With GetDistance set, each
 * LineString is rebuilt with Web Mercator X/Y and a running distance in feet stored as M. Only
 * LineString and MultiLineString inputs are handled.
 */
using Mapsui.Projection;
using Mapsui.Providers;
using Mapsui.Styles;
using NordaVio.Mobile.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Wkx;

namespace NordaVio.Mobile.Map
{
    public static class TrailHelper
    { 
        public static Feature LoadTrail(string geometry)
        {
            // The geometry is parsed without the distance option, so it keeps the coordinates it
            // was parsed with before MapHelpers turns it into a Mapsui geometry.
            Mapsui.Geometries.Geometry geom = MapHelpers.GetMapsuiGeometryWebMercator(GetWkxGeomWebMercator(geometry));

            var feature = new Feature
            {
                Geometry = geom,
                Styles = MapHelpers.GetStyle(geom, "Red", 3)
            };
            return feature;
        }

        /// <summary>
        /// Returns the summed length in feet. For a MultiLineString, each part is measured
        /// separately, so the gaps between parts are not counted. Any other geometry type gives 0.
        /// </summary>
        internal static double GetDistanceFromWkxGeom(Geometry wkxGeom)
        {
            double sum = 0f;
            if (wkxGeom.GetType() == typeof(MultiLineString))
            {
                foreach (LineString geom in (wkxGeom as MultiLineString).Geometries)
                {
                    // Each line needs at least one point, or indexing Points[0] fails.
                    Point last = geom.Points[0];
                    foreach (Point p in geom.Points.Skip(1))
                    {
                        sum += DistanceUtils.HaversineDistance(last.Y.Value, last.X.Value, p.Y.Value, p.X.Value);
                        last = p;
                    }
                }
            }
            else if (wkxGeom.GetType() == typeof(LineString))
            {
                Point last = (wkxGeom as LineString).Points[0];
                foreach (Point p in (wkxGeom as LineString).Points.Skip(1))
                {
                    sum += DistanceUtils.HaversineDistance(last.Y.Value, last.X.Value, p.Y.Value, p.X.Value);
                    last = p;
                }
            }
            return sum;
        }

        internal static double GetSeconds(Geometry wkxGeom)
        {
            double seconds = 0f;
            if (wkxGeom.GetType() == typeof(MultiLineString))
            {
                foreach (LineString geom in (wkxGeom as MultiLineString).Geometries)
                {
                    double start = Convert.ToDouble(geom.Points.FirstOrDefault().M);
                    double end = Convert.ToDouble(geom.Points.LastOrDefault().M);
                    seconds += (end - start);
                }
            }
            else if (wkxGeom.GetType() == typeof(LineString))
            {
                double start = Convert.ToDouble((wkxGeom as LineString).Points.FirstOrDefault().M);
                double end = Convert.ToDouble((wkxGeom as LineString).Points.LastOrDefault().M);
                seconds += (end - start);
            }
            return seconds;
        }

        internal static string GetImperialMinElevation(Geometry wkxGeom)
        {
            if (wkxGeom.GetType() == typeof(MultiLineString))
            {
                // Any per-line minimum below this starting value replaces it. For example, parts
                // with minimum Z values of 120 and 95 give 95, and 95 × 3.281 prints as "312
                // feet".
                double min = 999999;
                foreach (LineString geom in (wkxGeom as MultiLineString).Geometries)
                {
                    double? zMinElev = geom.Points.Min(s => s.Z);
                    if (min > Convert.ToDouble(zMinElev))
                    {
                        min = Convert.ToDouble(zMinElev);
                    }
                }
                // 3.281 converts meters to feet.
                return string.Format("{0} feet", Math.Round(min * 3.281, 0));
            }
            else
            {
                double? zMinElev = Convert.ToDouble((wkxGeom as LineString).Points.Min(s => s.Z));
                
                return string.Format("{0} feet", Math.Round(zMinElev.Value * 3.281, 0));
            }
        }
        /// <summary>
        /// Turns an average speed in feet per second into miles per hour. 0.681818 is 3600/5280.
        /// For example, 5280 feet over 1800 seconds is about 2.93 ft/s, which prints as "2.0 mph".
        /// Zero or negative time gives "0 mph".
        /// </summary>
        internal static string GetImperialPace(double feet, double seconds)
        {
            if (seconds > 0)
            {
                const double mph = 0.681818;
                double pace = (feet / seconds) * mph;
                return string.Format("{0:0.0} mph", pace);
            }
            else
            {
                return "0 mph";
            }

        }

        internal static string GetImperialMaxElevation(Geometry wkxGeom)
        {
            if (wkxGeom.GetType() == typeof(MultiLineString))
            {
                // Starting at double.MinValue means any real per-line maximum replaces it.
                double max = double.MinValue;
                foreach (LineString geom in (wkxGeom as MultiLineString).Geometries)
                {
                    double? zMaxElev = geom.Points.Max(s => s.Z);
                    if (max < Convert.ToDouble(zMaxElev))
                    {
                        max = Convert.ToDouble(zMaxElev);
                    }
                }
                return string.Format("{0} feet", Math.Round(max * 3.281, 0));
            }
            else
            {
                double? zMaxElev = Convert.ToDouble((wkxGeom as LineString).Points.Max(s => s.Z));

                return string.Format("{0} feet", Math.Round(zMaxElev.Value * 3.281, 0));
            }
        }

        /// <summary>
        /// Sums only the positive Z changes between consecutive vertices. For example, Z values of
        /// 100, 110, 105 and 120 rise by 10 and then 15, giving 25 × 3.281 = 82.025 and the text
        /// "82 feet". Other geometry types give "0 feet".
        /// </summary>
        internal static string GetImperialClimb(Geometry wkxGeom)
        {
            double climb = 0f;
            if (wkxGeom.GetType() == typeof(MultiLineString))
            {
                foreach (LineString geom in (wkxGeom as MultiLineString).Geometries)
                {
                    double? lastz = geom.Points[0].Z;
                    foreach (Point p in geom.Points.Skip(1))
                    {
                        double rise = p.Z.Value - lastz.Value;
                        if (rise > 0)
                        {
                            climb += rise;
                        }
                        // The next rise is measured from this vertex, not from the line's first
                        // vertex.
                        lastz = p.Z.Value;
                    }
                }
            }
            else if (wkxGeom.GetType() == typeof(LineString))
            {
                double? lastz = (wkxGeom as LineString).Points[0].Z;
                foreach (Point p in (wkxGeom as LineString).Points.Skip(1))
                {
                    double rise = p.Z.Value - lastz.Value;
                    if (rise > 0)
                    {
                        climb += rise;
                    }
                    lastz = p.Z.Value;
                }
            }
            return string.Format("{0} feet", Math.Round(climb * 3.281, 0));
        }

        /// <summary>
        /// Mirror of the climb calculation that sums only the drops. With the same Z values 100,
        /// 110, 105 and 120, the only drop is 5, which prints as "16 feet".
        /// </summary>
        internal static string GetImperialFall(Geometry wkxGeom)
        {
            double fall = 0f;
            if (wkxGeom.GetType() == typeof(MultiLineString))
            {
                foreach (LineString geom in (wkxGeom as MultiLineString).Geometries)
                {
                    double? lastz = geom.Points[0].Z;
                    foreach (Point p in geom.Points.Skip(1))
                    {
                        double drop = lastz.Value - p.Z.Value;
                        if (drop > 0)
                        {
                            fall += drop;
                        }
                        lastz = p.Z.Value;
                    }
                }
            }
            else if (wkxGeom.GetType() == typeof(LineString))
            {
                double? lastz = (wkxGeom as LineString).Points[0].Z;
                foreach (Point p in (wkxGeom as LineString).Points.Skip(1))
                {
                    double drop = lastz.Value - p.Z.Value;
                    if (drop > 0)
                    {
                        fall += drop;
                    }
                    lastz = p.Z.Value;
                }
            }
            return string.Format("{0} feet", Math.Round(fall * 3.281, 0));
        }

        /// <summary>
        /// Decodes an EWKB string into Wkx geometry by going through WKT. Without GetDistance, the
        /// geometry is returned as parsed. With GetDistance, it is rebuilt through Get4DwkxGeom
        /// with projected X/Y and cumulative distance as M.
        /// </summary>
        internal static Geometry GetWkxGeomWebMercator(string geom_3d, bool GetDistance = false)
        {
            var serializer = new EwkbSerializer();
            using (var stream = new System.IO.MemoryStream(geom_3d.ToByteArray()))
            {
                string wkt = serializer.Deserialize(stream).SerializeString<WktSerializer>();

                if (!GetDistance)
                {
                    return Geometry.Deserialize<WktSerializer>(wkt);
                }
                else
                {
                    //need to add distance in wkb M value
                    return Get4DwkxGeom(Geometry.Deserialize<WktSerializer>(wkt));
                }
            }
        }
        /// <summary>
        /// Runs the same EWKB decode as above but returns the WKT text instead of a parsed
        /// geometry.
        /// </summary>
        internal static string GetWkt(string geom_3d)
        {
            var serializer = new EwkbSerializer();
            using (var stream = new System.IO.MemoryStream(geom_3d.ToByteArray()))
            {
                string wkt = serializer.Deserialize(stream).SerializeString<WktSerializer>();
                return wkt;
            }
        }

        /// <summary>
        /// Rebuilds each LineString, or the single LineString, through GetLineWithMvalue. Any other
        /// geometry type throws.
        /// </summary>
        private static Geometry Get4DwkxGeom(Geometry wkxGeom)
        {
            if (wkxGeom.GetType() == typeof(MultiLineString))
            {
                ObservableCollection<LineString> geoms = new ObservableCollection<LineString>();
                foreach (LineString geom in (wkxGeom as MultiLineString).Geometries)
                {
                    geoms.Add(GetLineWithMvalue(geom));
                }
                return new MultiLineString(geoms);
            }
            else if (wkxGeom.GetType() == typeof(LineString))
            {
                return GetLineWithMvalue((wkxGeom as LineString));
            }
            throw new Exception("No method for points or polygons");
        }

        /// <summary>
        /// Relies on a default-constructed Point being empty, so the first vertex is recognized and
        /// given M = 0. Each later vertex adds the Haversine distance in feet from the previous
        /// one. For example, gaps of 100 ft and 250 ft give M values of 0, 100 and 350.
        /// </summary>
        private static LineString GetLineWithMvalue(LineString line)
        {
            ObservableCollection<Point> points = new ObservableCollection<Point>();
            Point last = new Point();
            double distance = 0;
            foreach (Point p in line.Points)
            {
                if (last.IsEmpty)
                {
                    last = new Point(p.X.Value, p.Y.Value, p.Z.Value, 0);
                }
                else
                {
                    double delta = DistanceUtils.HaversineDistance(last.Y.Value, last.X.Value, p.Y.Value, p.X.Value);
                    distance += delta;
                    // last keeps the unprojected longitude and latitude, because the next
                    // Haversine step needs degrees rather than Web Mercator values.
                    last = new Point(p.X.Value, p.Y.Value, p.Z.Value, distance);
                }
                //Need to convert units to WebMercator
                var converted = SphericalMercator.FromLonLat(last.X.Value, last.Y.Value);
                // The output point takes its X/Y from the projected lon/lat and its M from the
                // running distance, while Z is set to 0, so elevation is not carried over.
                points.Add(new Point(converted.X, converted.Y, 0, last.M));
            }
            return new LineString(points);
        }

    }
}
