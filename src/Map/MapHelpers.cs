/*
 * Turns trail geometries stored as EWKB into Mapsui map layers and elevation-chart geometries.
 * LoadTrails decodes each trail, converts it with GetMapsuiGeometryWebMercator, pairs it with the
 * attribute dictionary from GenerateAttributes, and GetIconFeatures copies those into layer
 * features. BufferExtent pads a combined extent for zooming. DoesGeometryIntersect and
 * GetWkxChartGeometry send SQL to the shared App.spatialite connection. Hit testing and chart
 * sampling are done there, not in managed code. The chart geometry carries distance in M, and
 * ConvertChartToImperial can then rescale its Z and M values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Mapsui;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Projection;
using Mapsui.Providers;
using Mapsui.Styles;
using NordaVio.Mobile.Models.Trails;
using Wkx;
using BoundingBox = Mapsui.Geometries.BoundingBox;
using Geometry = Mapsui.Geometries.Geometry;
using GeometryCollection = Wkx.GeometryCollection;
using LineString = Wkx.LineString;
using MultiLineString = Wkx.MultiLineString;
using Point = Wkx.Point;

namespace NordaVio.Mobile.Map
{
    public static partial class MapHelpers
    {
        /// <summary>
        /// Exact type comparisons pick the style, so only these four Mapsui types get a line style.
        /// Points and any other geometry, including subclasses of these types, get a half-scale
        /// symbol filled with the colour.
        /// </summary>
        public static ICollection<IStyle> GetStyle(Geometry geom, string color = "Red", double? width = 3.0)
        {
            if (geom.GetType() == typeof(Mapsui.Geometries.LineString) ||
                geom.GetType() == typeof(Mapsui.Geometries.MultiLineString) ||
                geom.GetType() == typeof(Mapsui.Geometries.Polygon) ||
                geom.GetType() == typeof(Mapsui.Geometries.MultiPolygon))
            {
                return new List<IStyle>
                {
                    new VectorStyle
                    {
                        Fill = null,
                        Outline =
                        {
                            Color = Mapsui.Styles.Color.FromString(color),
                            Width = width.Value
                        },
                        Line =
                        {
                            Color = Mapsui.Styles.Color.FromString(color),
                            Width = width.Value
                        }
                    }
                };
            }

            return new List<IStyle>
            {
                new SymbolStyle
                {
                    SymbolScale = 0.5,
                    Fill = new Brush(new Mapsui.Styles.Color(Mapsui.Styles.Color.FromString(color)))
                }
            };
        }

        /// <summary>
        /// One EWKB serializer is reused for every trail. Each trail is decoded, written out as WKT
        /// and parsed again into a plain Wkx geometry before conversion. The layer draws lines
        /// only, at half opacity. IsMapInfoLayer makes Mapsui include its features in map-info
        /// queries.
        /// </summary>
        public static WritableLayer LoadTrails(ObservableCollection<Trail> trails, string name, Mapsui.Styles.Color color, double width)
        {
            var ewkb = new EwkbSerializer();
            var mapTrails = new ObservableCollection<MapTrail>();
            foreach (var trail in trails)
            {
                var readBytes = new MemoryStream(trail.geom_3d.ToByteArray());

                var webMercGeom = GetMapsuiGeometryWebMercator(
                    Wkx.Geometry.Deserialize<WktSerializer>(ewkb.Deserialize(readBytes).SerializeString<WktSerializer>()));
                
                mapTrails.Add(new MapTrail
                {
                    Geometry = webMercGeom,
                    Attributes = GenerateAttributes(trail)
                });
            }

            var trailsGeom = new WritableLayer
            {
                Name = name,
                Style = new VectorStyle
                {
                    Fill = null,
                    Outline = null,
                    Line =
                    {
                        Color = color,
                        Width = width
                    }
                },
                IsMapInfoLayer = true,
                Opacity = 0.5
            };

            foreach (var newFeature in GetIconFeatures(mapTrails))
            {
                trailsGeom.Add(newFeature);
            }

            return trailsGeom;
        }

        /// <summary>
        /// These ten keys must match the ones GetIconFeatures reads, because it indexes each key
        /// directly and a missing one would throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, object> GenerateAttributes(Trail trail)
        {
            return new Dictionary<string, object>
            {
                {"climb", trail.climb},
                {"fall", trail.fall},
                {"id", trail.id},
                {"length", trail.length},
                {"location", trail.location},
                {"loop", trail.loop},
                {"maxelevation", trail.maxelevation},
                {"minelevation", trail.minelevation},
                {"name", trail.name},
                {"tags", trail.tags}
            };
        }

        /// <summary>
        /// Merges the two boxes into their union and then pads each side by 15% of the union's
        /// width and height. Example: X from 1000 to 3000 gives width 2000 and padding 300, so the
        /// result spans 700 to 3300.
        /// </summary>
        public static BoundingBox BufferExtent(BoundingBox boundingBox, BoundingBox trailBoundingBox)
        {
            var minX = boundingBox.MinX;
            var maxX = boundingBox.MaxX;
            var minY = boundingBox.MinY;
            var maxY = boundingBox.MaxY;

            if (minX > trailBoundingBox.MinX)
            {
                minX = trailBoundingBox.MinX;
            }

            if (maxX < trailBoundingBox.MaxX)
            {
                maxX = trailBoundingBox.MaxX;
            }

            if (minY > trailBoundingBox.MinY)
            {
                minY = trailBoundingBox.MinY;
            }

            if (maxY < trailBoundingBox.MaxY)
            {
                maxY = trailBoundingBox.MaxY;
            }

            var extentXDif = maxX - minX;
            var bufferX = extentXDif * .15;
            var extentYDif = (maxY - minY);
            var bufferY = extentYDif * .15;

            // A zero width or height, for example from a single point, would make the percentage
            // padding zero on that axis. In that case every side is padded by a fixed 150 units
            // instead.
            if (extentXDif == 0 || extentYDif == 0)
            {
                return new BoundingBox(minX - 150, minY - 150, maxX + 150, maxY + 150);
            }

            return new BoundingBox(minX - bufferX, minY - bufferY, maxX + bufferX, maxY + bufferY);
        }

        public static Wkx.Geometry GetWkxGeometry(string stringGeom)
        {
            var ewkb = new EwkbSerializer();
            var readBytes = new MemoryStream(stringGeom.ToByteArray());
            return Wkx.Geometry.Deserialize<WktSerializer>(ewkb.Deserialize(readBytes).SerializeString<WktSerializer>());
        }

        /// <summary>
        /// Builds a new MultiLineString and leaves the input unchanged. Each part goes through
        /// ConvertChartLineToImperial.
        /// </summary>
        internal static MultiLineString ConvertChartToImperial(MultiLineString multilines, double unitMulti)
        {
            var newMultiLines = new MultiLineString();
            foreach (var line in multilines.Geometries)
            {
                newMultiLines.Geometries.Add(ConvertChartLineToImperial(line, unitMulti));
            }

            return newMultiLines;
        }

        internal static LineString ConvertChartLineToImperial(LineString line, double unitMulti)
        {
            var newLine = new LineString();
            foreach (var point in line.Points)
            {
                // X and Y are copied unchanged and throw if missing. Z and M are scaled, so a
                // multiplier of 3.28 turns 100 into 328; a null Z or M stays null.
                newLine.Points.Add(new Point(point.X.Value, point.Y.Value, point.Z * unitMulti, point.M * unitMulti));
            }

            return newLine;
        }

        /// <summary>
        /// Each point's X and Y go through SphericalMercator.FromLonLat, and Z and M are dropped.
        /// </summary>
        private static Mapsui.Geometries.LineString GetLineString(Wkx.LineString lineString)
        {
            var points = new ObservableCollection<Mapsui.Geometries.Point>();
            foreach (var point in lineString.Points)
            {
                points.Add(SphericalMercator.FromLonLat(point.X.Value, point.Y.Value));
            }

            return new Mapsui.Geometries.LineString(points);
        }

        public static Features GetIconFeatures(ObservableCollection<MapTrail> layerGeom)
        {
            var features = new Features();
            foreach (var feature in layerGeom)
            {
                 var newFeature = new Feature
                {
                    Geometry = feature.Geometry,
                    ["climb"] = feature.Attributes["climb"],
                    ["fall"] = feature.Attributes["fall"],
                    ["id"] = feature.Attributes["id"],
                    ["length"] = feature.Attributes["length"],
                    ["location"] = feature.Attributes["location"],
                    ["loop"] = feature.Attributes["loop"],
                    ["maxelevation"] = feature.Attributes["maxelevation"],
                    ["minelevation"] = feature.Attributes["minelevation"],
                    ["name"] = feature.Attributes["name"],
                    ["tags"] = feature.Attributes["tags"]
                };

                features.Add(newFeature);
            }

            return features;
        }

        public class MapTrail
        {
            public Geometry Geometry { get; set; }
            public Dictionary<string, object> Attributes { get; set; }
        }

        public class IntersectGeom
        {
            public int geom { get; set; }
        }

        /// <summary>
        /// The point is built with SRID 4326, so X and Y are read as longitude and latitude. The
        /// test is whether the point lies inside the geometry buffered by the radius. Zoom levels
        /// of 11 or below widen the buffer fivefold, to 0.005.
        /// </summary>
        public static bool DoesGeometryIntersect(string geom, Mapsui.Geometries.Point point, int zoom)
        {
            //A Buffer radius of 0.001 (approximately 100 meters) is used here.
            double radius = 0.001;
            Console.WriteLine(zoom);
            if (zoom <= 11)
            {
                radius = 0.005;
            }

            var intersectSQLQuery = "select ST_Within(MakePointZ(?, ? , 0, 4326) , Buffer(GeomFromEWKB(?), ?)) as geom";
            var result = App.spatialite.SQLiteConnection.Query<IntersectGeom>(intersectSQLQuery, point.X, point.Y, geom, radius).FirstOrDefault();
            // SpatiaLite's ST_Within can return 1, 0 or -1, and only 1 counts as a hit.
            if (result.geom == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Samples each of the first lineCount parts of the EWKB geometry; SpatiaLite's GeometryN
        /// counts from 1, which is why i starts at 1. Each part yields 100 points at fractions 0.01
        /// to 1.00, so the start point at fraction 0 is not among them. With a lineCount of 1 a
        /// single LineString is returned rather than a MultiLineString. With 0 an empty
        /// MultiLineString is returned.
        /// </summary>
        public static Wkx.Geometry GetWkxChartGeometry(string geom, int lineCount)
        {
            int i = 1;
            var multiLines = new MultiLineString();
            while (i <= lineCount)
            {
                var wkx = new LineString();
                var j = 1;
                var lengthSQLQuery =
                    "select null Point, GreatCircleLength(GeometryN(GeomFromEWKB(?), ?)) SegmentLength;";
                // GreatCircleLength gives the part's length, used to turn each fraction into a
                // distance along the line.
                var lineLength = App.spatialite.SQLiteConnection.Query<ChartData>(lengthSQLQuery, geom, i).FirstOrDefault()
                    .SegmentLength;
                while (j <= 100)
                {
                    double fraction = ((double)j / 100.0);
                    var pointSQLQuery =
                        "select AsText(ST_Line_Interpolate_Point(GeometryN(GeomFromEWKB(?), ?), ?)) Point, null SegmentLength;";
                    // The returned text has the form POINT ZM(x y z m). Stripping the wrapper and
                    // splitting on spaces leaves the values in order. Invariant culture parses the
                    // dot as the decimal separator whatever the device locale.
                    var points = App.spatialite.SQLiteConnection.Query<ChartData>(pointSQLQuery, geom, i, fraction).FirstOrDefault().Point
                        .Replace("POINT ZM(", "").Replace(")", "").Split(' ');
                    // M is replaced by the distance along the part. Example: a part 2000 long at j
                    // = 25 gives fraction 0.25 and M = 500.
                    wkx.Points.Add(new Point(Convert.ToDouble(points[0], CultureInfo.InvariantCulture), Convert.ToDouble(points[1], CultureInfo.InvariantCulture),
                        Convert.ToDouble(points[2], CultureInfo.InvariantCulture), lineLength * fraction));
                    j++;
                }

                if (lineCount == 1)
                {
                    return wkx;
                }

                multiLines.Geometries.Add(wkx);
                i++;
            }

            return multiLines;
        }

        /// <summary>
        /// Both chart queries select both columns, one of them as null, so the same class can
        /// receive either result.
        /// </summary>
        public class ChartData
        {
            public string Point { get; set; }

            public double SegmentLength { get; set; }

        }
    }
}
