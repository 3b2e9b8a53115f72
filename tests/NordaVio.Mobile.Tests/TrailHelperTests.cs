/*
 * Builds a small walk with elevation in Z and seconds in M, serializes it as an EWKB hex string,
 * and checks the statistics TrailHelper reads from the geometry it parses, for one line, for two
 * lines with a gap between them, and for the form whose M holds feet along the line.
 */
using System;
using System.Linq;
using NordaVio.Mobile.Helpers;
using NordaVio.Mobile.Map;
using Wkx;
using Xunit;

namespace NordaVio.Mobile.Tests
{
    public class TrailHelperTests
    {
        // Elevations 100, 105, 103, 110 m; M is seconds since the start.
        static readonly Point[] Walk =
        {
            new Point(-81.41, 41.64, 100, 0),
            new Point(-81.41, 41.641, 105, 10),
            new Point(-81.409, 41.641, 103, 20),
            new Point(-81.409, 41.642, 110, 60)
        };

        /// <summary>
        /// Sets SRID 4326 and writes the geometry as EWKB, turning the bytes into a hex string
        /// without dashes.
        /// </summary>
        static string Hex(Geometry geometry)
        {
            geometry.Srid = 4326;
            return BitConverter.ToString(geometry.SerializeByteArray<EwkbSerializer>()).Replace("-", string.Empty);
        }

        [Fact]
        public void StatisticsOfALineWithZAndM()
        {
            var geometry = TrailHelper.GetWkxGeomWebMercator(Hex(new LineString(Walk)));

            // The walk climbs 5 m and then 7 m, 12 m or about 39.4 feet, falls 2 m or about 6.6
            // feet, and ranges from 100 m (328 feet) to 110 m (361 feet).
            Assert.Equal("39 feet", TrailHelper.GetImperialClimb(geometry));
            Assert.Equal("7 feet", TrailHelper.GetImperialFall(geometry));
            Assert.Equal("361 feet", TrailHelper.GetImperialMaxElevation(geometry));
            Assert.Equal("328 feet", TrailHelper.GetImperialMinElevation(geometry));
            // Seconds come from M, 60 at the last point minus 0 at the first.
            Assert.Equal(60, TrailHelper.GetSeconds(geometry));
            // The walk goes north, east, north, with the two northward steps of equal length.
            var feet = DistanceUtils.HaversineDistance(41.64, -81.41, 41.641, -81.41) * 2 + DistanceUtils.HaversineDistance(41.641, -81.41, 41.641, -81.409);
            Assert.Equal(feet, TrailHelper.GetDistanceFromWkxGeom(geometry), 6);
            // 10560 feet is two miles, covered in 3600 seconds.
            Assert.Equal("2.0 mph", TrailHelper.GetImperialPace(10560, 3600));
        }

        [Fact]
        public void MultiLineStatisticsSkipTheGapBetweenLines()
        {
            var lines = new MultiLineString(new[] { new LineString(Walk.Take(2)), new LineString(Walk.Skip(2)) });
            var geometry = TrailHelper.GetWkxGeomWebMercator(Hex(lines));

            // 100 -> 105 and 103 -> 110: the drop from 105 to 103 lies between the lines.
            Assert.Equal("39 feet", TrailHelper.GetImperialClimb(geometry));
            Assert.Equal("0 feet", TrailHelper.GetImperialFall(geometry));
            // Seconds are added per line: 10 minus 0 plus 60 minus 20.
            Assert.Equal(10 + 40, TrailHelper.GetSeconds(geometry));
            Assert.Equal("328 feet", TrailHelper.GetImperialMinElevation(geometry));
        }

        [Fact]
        public void DistanceGeometryIsWebMercatorWithFeetAlongTheLine()
        {
            var line = (LineString)TrailHelper.GetWkxGeomWebMercator(Hex(new LineString(Walk)), true);

            // With the second argument true, M holds feet along the line, so the first point has 0
            // and the second the length of the first step.
            Assert.Equal(0, line.Points[0].M);
            Assert.Equal(DistanceUtils.HaversineDistance(41.64, -81.41, 41.641, -81.41), line.Points[1].M.Value, 6);
            Assert.Equal(Mapsui.Projection.SphericalMercator.FromLonLat(-81.41, 41.64).X, line.Points[0].X.Value, 6);
            // Assert.Throws needs the exact Exception type, so a single point must fail with a
            // plain Exception.
            Assert.Throws<Exception>(() => TrailHelper.GetWkxGeomWebMercator(Hex(new Point(-81.41, 41.64, 100)), true));
        }
    }
}
