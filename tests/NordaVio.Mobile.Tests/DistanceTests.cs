/*
 * Checks the distance helpers. FormatDistance takes meters or feet as given and words them,
 * FormatFeetDistance switches to miles at half a mile, and HaversineDistance returns feet.
 */
using NordaVio.Mobile.Helpers;
using Xunit;

namespace NordaVio.Mobile.Tests
{
    public class DistanceTests
    {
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
            // One degree of latitude along a meridian is about 111.2 km, which is about 364812
            // feet. Precision 0 compares both values rounded to whole numbers.
            Assert.Equal(364812, DistanceUtils.HaversineDistance(41, -81, 42, -81), 0);
        }
    }
}
