using NordaVio.Mobile.Helpers;
using Xunit;

namespace NordaVio.Mobile.Tests
{
    public class DistanceTests
    {
        [Theory]
        [InlineData(400, true, "400 meters")]
        [InlineData(1234, true, "1.2 kilometers")]
        [InlineData(100, false, "328 feet")]
        [InlineData(804.672, false, "0.5 miles")]
        public void FormatLengthDistanceSwitchesUnitsAtHalfAKilometerOrHalfAMile(double meters, bool metric, string expected)
        {
            Assert.Equal(expected, DistanceFormat.FormatLengthDistance(meters, metric));
        }

        [Fact]
        public void FormatDistanceTakesMetersOrFeetUnconverted()
        {
            Assert.Equal("2639 feet", DistanceFormat.FormatDistance(2639, false));
            Assert.Equal("0.5 miles", DistanceFormat.FormatFeetDistance(2640));
            Assert.Equal("0.6 kilometers", DistanceFormat.FormatDistance(600, true));
        }

        [Fact]
        public void HaversineGivesFeet()
        {
            Assert.Equal(364812, DistanceUtils.HaversineDistance(41, -81, 42, -81), 0);
            Assert.Equal(0, DistanceUtils.HaversineDistance(41.5, -81.4, 41.5, -81.4));
            Assert.Equal(1.609344, DistanceUtils.MilesToKilometers(1));
        }
    }
}
