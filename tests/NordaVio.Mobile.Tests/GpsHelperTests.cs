/*
 * Checks how gpsHelper.GetLineGeomFromTrackingPoints turns GPS fixes into a hex geometry. Without
 * stop points it makes one LineString, with Z taken from altitude and M counting seconds from the
 * first fix. With stop points it makes a MultiLineString that ends a line at each stop, and the
 * SRID 4326 survives either way. Results are read back through TrailHelper.GetWkxGeomWebMercator,
 * or straight with EwkbSerializer when the SRID is checked.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using NordaVio.Mobile.Map;
using NordaVio.Mobile.Models;
using Wkx;
using Xunit;

namespace NordaVio.Mobile.Tests
{
    public class GpsHelperTests
    {
        /// <summary>
        /// A fixed UTC start makes every fix's timestamp, and so every M value, predictable.
        /// </summary>
        static readonly DateTime Start = new DateTime(2026, 6, 1, 10, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Altitude is 200 plus the seconds, so a fix at 15 s has Z 215. Longitude is held fixed,
        /// so only latitude and time vary between fixes.
        /// </summary>
        static GPS At(int seconds, double latitude, bool stop = false) =>
            new GPS { Latitude = latitude, Longitude = -81.41, Altitude = 200 + seconds, Timestamp = Start.AddSeconds(seconds), StopPoint = stop };

        /// <summary>
        /// The tests expect the Y read back through this helper to still equal the latitude given.
        /// </summary>
        static Geometry Read(string hex) => TrailHelper.GetWkxGeomWebMercator(hex);

        [Fact]
        public void PointsWithoutStopsMakeOneLineTimedFromTheStart()
        {
            var line = (LineString)Read(gpsHelper.GetLineGeomFromTrackingPoints(new ObservableCollection<GPS> { At(0, 41.64), At(5, 41.641), At(15, 41.642) }));

            // M is the time since the first fix in seconds: 0, 5 and 15 for fixes at those
            // offsets.
            Assert.Equal(new double?[] { 0, 5, 15 }, line.Points.Select(p => p.M));
            Assert.Equal(215, line.Points[2].Z);
            Assert.Equal(41.642, line.Points[2].Y.Value, 9);
        }

        [Fact]
        public void StopPointsEndEachLineAndPausesAreKeptInM()
        {
            var points = new ObservableCollection<GPS>
            {
                At(0, 41.64), At(5, 41.641), At(10, 41.642, true),
                At(100, 41.643), At(110, 41.644, true)
            };

            var lines = (MultiLineString)Read(gpsHelper.GetLineGeomFromTrackingPoints(points));

            Assert.Equal(2, lines.Geometries.Count);
            // M keeps counting from the first fix across lines, so the second line starts at 100
            // rather than 0.
            Assert.Equal(new double?[] { 0, 5, 10 }, lines.Geometries[0].Points.Select(p => p.M));
            Assert.Equal(new double?[] { 100, 110 }, lines.Geometries[1].Points.Select(p => p.M));
            // Each line lasts 10 s (0 to 10 and 100 to 110), so 20 is expected; the 90 s pause
            // between the lines is not counted.
            Assert.Equal(10 + 10, TrailHelper.GetSeconds(lines));
        }

        [Fact]
        public void StopPointsAroundOneLineKeepItsSrid()
        {
            var hex = gpsHelper.GetLineGeomFromTrackingPoints(new ObservableCollection<GPS> { At(0, 41.64), At(5, 41.641, true), At(10, 41.642, true) });

            // The hex is read with EwkbSerializer directly, so the SRID written by the helper is
            // checked without the Web Mercator step.
            Assert.Equal(4326, new EwkbSerializer().Deserialize(new MemoryStream(Convert.FromHexString(hex))).Srid);
        }
    }
}
