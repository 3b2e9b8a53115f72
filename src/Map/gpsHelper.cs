/*
 * Converts GPS positions between map features and stored line geometry. LoadGpsPointGeometry turns
 * a fix into a styled point feature carrying an ID attribute, and GetLineFromPnts reads that
 * attribute back to order such points into a green line. GetLineGeomFromTrackingPoints encodes
 * tracked GPS records as a hex EWKB line in SRID 4326, with the M value holding cumulative travel
 * seconds.
 */
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.Styles;
using NordaVio.Mobile.Models;
using Plugin.Geolocator.Abstractions;
using System.Collections.Generic;
using Mapsui.Projection;
using System.Collections.ObjectModel;
using System;
using System.Linq;
using Wkx;

namespace NordaVio.Mobile.Map
{
    public static class gpsHelper
    {
        public static Feature LoadGpsPointGeometry(Position position, int ID)
        {
            // Longitude and latitude are projected to spherical mercator to match the tile
            // basemaps. The "ID" attribute is what GetLineFromPnts later sorts by.
            var userLocation = new Feature
            {
                Geometry = SphericalMercator.FromLonLat(position.Longitude, position.Latitude),
                Styles = new List<IStyle>
                    {
                        new SymbolStyle
                        {
                            SymbolScale = 0.3,
                            Fill = new Mapsui.Styles.Brush(new Mapsui.Styles.Color(0, 0, 255, 180))
                        }
                    },
                ["ID"]=ID
            };
            return userLocation;
        }

        public static string GetLineGeomFromTrackingPoints(ObservableCollection<GPS> points)
        {
            var linePoints = new List<Wkx.Point>();

            // The -0.001 sentinel marks the first point processed, which gets M = 0. Each later
            // point adds the absolute seconds since the previous one, so timestamps 10:00:00,
            // 10:00:05 and 10:00:12 give M values 0, 5 and 12.
            DateTime previousDate = new DateTime();
            double traveltime = -0.001;

            // With more than one stop point, the track is cut into segments that each end at a
            // stop point. Otherwise all points form one line.
            if (points.Where(x => x.StopPoint == true).Count() > 1)
            {

                var lines = new Wkx.MultiLineString();
                foreach (var p in points)
                {
                    // A point whose timestamp equals the previous point's is skipped, so a
                    // duplicate fix adds no vertex.
                    if (previousDate != p.Timestamp)
                    {
                        if (traveltime == -0.001)
                        {
                            traveltime = 0;
                            linePoints.Add(new Wkx.Point(p.Longitude, p.Latitude, p.Altitude, traveltime));

                        }
                        else
                        {
                            if (!p.StopPoint)
                            {
                                traveltime += Math.Abs((p.Timestamp - previousDate).TotalSeconds);

                                linePoints.Add(new Wkx.Point(p.Longitude, p.Latitude, p.Altitude, traveltime));
                            }
                            else
                            {
                                traveltime += Math.Abs((p.Timestamp - previousDate).TotalSeconds);

                                linePoints.Add(new Wkx.Point(p.Longitude, p.Latitude, p.Altitude, traveltime));

                                if (linePoints.Count() > 1)
                                {
                                    lines.Geometries.Add(new Wkx.LineString(linePoints));
                                }
                                // The buffer is cleared but traveltime is not, so M keeps rising
                                // across segments. Points after the last stop point never form a
                                // segment and are dropped.
                                linePoints.Clear();
                            }


                        }
                    }
                    previousDate = p.Timestamp;

                }
                // Returns null rather than throwing when no segment had two or more points.
                if (lines.Geometries.Count() == 0)
                {
                    return null;
                }

                lines.Dimension = Wkx.Dimension.XYZM;
                lines.Srid = 4326;



                // A single segment is serialised as a plain LineString with its own SRID, not as a
                // one-member MultiLineString.
                if (lines.Geometries.Count == 1)
                {
                    lines.Geometries[0].Srid = 4326;
                    // BitConverter yields dash-separated byte pairs, so removing the dashes gives
                    // one continuous hex string.
                    return BitConverter.ToString(lines.Geometries.FirstOrDefault().SerializeByteArray<EwkbSerializer>()).Replace("-", string.Empty);
                }
                else if (lines.Geometries.Count > 1)
                {


                    return BitConverter.ToString(lines.SerializeByteArray<EwkbSerializer>()).Replace("-", string.Empty);



                }
                else
                {
                    throw new Exception("Corrupt GPS data");
                }
            }

            else
            {
                // This path has no duplicate-timestamp check, so every point becomes a vertex.
                foreach (var p in points)
                {

                    if (traveltime == -0.001)
                    {
                        traveltime = 0;
                        linePoints.Add(new Wkx.Point(p.Longitude, p.Latitude, p.Altitude, traveltime));

                    }
                    else
                    {

                        traveltime += Math.Abs((p.Timestamp - previousDate).TotalSeconds);

                        linePoints.Add(new Wkx.Point(p.Longitude, p.Latitude, p.Altitude, traveltime));
                    }


                    previousDate = p.Timestamp;

                }
                // Fewer than two points cannot make a line, so an empty or single-point collection
                // throws.
                if (linePoints.Count() > 1)
                {
                    var lineString = new Wkx.LineString(linePoints) { Srid = 4326 };

                    string hexString = BitConverter.ToString(lineString.SerializeByteArray<EwkbSerializer>()).Replace("-", string.Empty);

                    return hexString;
                }
                else
                {
                    throw new Exception("Corrupt GPS data");
                }


            }



        }

        public static Feature GetLineFromPnts(IEnumerable<IFeature> pntFeats)
        {
            var feat = new Mapsui.Geometries.LineString();
            var points = new ObservableCollection<GPS>();
            foreach(var pnt in pntFeats)
            {
                // The ID attribute is read as text and then converted. A missing attribute gives a
                // null string, which Convert.ToInt32 turns into 0.
                string ID = (pnt?["ID"])?.ToString();

                // The feature's X and Y are stored in Longitude and Latitude unchanged, so the
                // line stays in projected map coordinates rather than degrees.
                points.Add(
                    new GPS
                    {
                        ID = Convert.ToInt32(ID),
                        Latitude = ((Mapsui.Geometries.Point)pnt.Geometry).Y,
                        Longitude = ((Mapsui.Geometries.Point)pnt.Geometry).X
                    });

            }
            // Duplicates are removed using GPS equality, and ordering by ID then sets the vertex
            // order of the line.
            points = new ObservableCollection<GPS>(points.Distinct());
            foreach (var pnt in points.OrderBy(x => x.ID))
            {
                feat.Vertices.Add(new Mapsui.Geometries.Point { X = pnt.Longitude, Y = pnt.Latitude });
            }
            var result = new Feature
            {
                Geometry = feat,
                Styles = MapHelpers.GetStyle(feat, "Green", 2)
            };

            return result;
        }
    }
}
