/*
 * Checks MapHelpers.BufferExtent, which joins two boxes and pads the result by 15% of its size on
 * each side, or by 150 map units when the box has no size.
 */
using Mapsui.Geometries;
using NordaVio.Mobile.Map;
using Xunit;

namespace NordaVio.Mobile.Tests
{
    public class MapHelpersTests
    {
        [Fact]
        public void BufferExtentJoinsBothBoxesAndAddsFifteenPercent()
        {
            var box = MapHelpers.BufferExtent(new BoundingBox(0, 0, 100, 100), new BoundingBox(50, -100, 200, 50));

            // The union is 0..200 by -100..100. 15% of 200 is 30, so x becomes -30..230 and y
            // becomes -130..130.
            Assert.Equal(new[] { -30.0, -130, 230, 130 }, new[] { box.MinX, box.MinY, box.MaxX, box.MaxY });
        }

        [Fact]
        public void BufferExtentOfAPointIsThreeHundredMapUnitsWide()
        {
            var box = MapHelpers.BufferExtent(new BoundingBox(10, 20, 10, 20), new BoundingBox(10, 20, 10, 20));

            // A point at (10, 20) gets 150 on each side: x -140..160 and y -130..170.
            Assert.Equal(new[] { -140.0, -130, 160, 170 }, new[] { box.MinX, box.MinY, box.MaxX, box.MaxY });
        }
    }
}
