using System.Linq;
using Mapsui.Geometries;
using Mapsui.Projection;
using NordaVio.Mobile.ViewModels;
using Xunit;

namespace NordaVio.Mobile.Tests
{
    [Collection("App")]
    public class HomeTests
    {
        private readonly AppFixture app;

        public HomeTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Both corners go through SphericalMercator.FromLonLat because the navigator takes map
        /// units, not degrees. The first pair must be the south-west corner.
        /// </summary>
        static BoundingBox Box(double minLon, double minLat, double maxLon, double maxLat)
        {
            var min = SphericalMercator.FromLonLat(minLon, minLat);
            var max = SphericalMercator.FromLonLat(maxLon, maxLat);
            return new BoundingBox(min.X, min.Y, max.X, max.Y);
        }

        [Fact]
        public void TrailsListFollowsTheMapsVisibleArea()
        {
            var home = AppFixture.Home();
            Assert.Equal(5, home.Trails.Count);

            AppFixture.Run(() => home.TabCommand.Execute("Trails"));
            // The box is about 0.005° by 0.011° and holds only Old Valley Trail. LoadItemsCommand
            // is then run explicitly so the list is rebuilt for this extent.
            home.MapControl.Navigator.NavigateTo(Box(-81.42, 41.634, -81.415, 41.645));
            AppFixture.Run(() => home.LoadItemsCommand.Execute(null));

            Assert.True(home.IsTrailsListVisible && !home.IsMapVisible);
            var trail = Assert.Single(home.Trails);
            Assert.Equal("Old Valley Trail", trail.name);
            Assert.Equal("1.2 miles", trail.imperialLength);
            Assert.False(home.IsZoomedOutToFar);
        }

        [Fact]
        public void ZoomedOutTooFarLoadsNoTrails()
        {
            var home = AppFixture.Home();

            // A view 15° wide and 10° tall is expected to count as zoomed out too far, so nothing
            // loads.
            home.MapControl.Navigator.NavigateTo(Box(-90, 35, -75, 45));
            AppFixture.Run(() => home.LoadItemsCommand.Execute(null));

            Assert.True(home.IsZoomedOutToFar);
            Assert.Empty(home.Trails);
        }

        [Fact]
        public void MapTapOnATrailOpensItAndBesideItDoesNothing()
        {
            var home = AppFixture.Home();

            // A tap away from every trail must leave the same home view model on top.
            AppFixture.Run(() => home.MapControl.TapAt(SphericalMercator.FromLonLat(-81.30, 41.70)));
            Assert.Same(home, AppFixture.TopPage.BindingContext);

            // The sixth vertex of the trail's geometry lies on the trail. Its X and Y are passed
            // to FromLonLat as longitude and latitude.
            var start = ((Wkx.LineString)Map.TrailHelper.GetWkxGeomWebMercator(home.Trails.First(t => t.name == "Old Valley Trail").geom_3d)).Points[5];
            AppFixture.Run(() => home.MapControl.TapAt(SphericalMercator.FromLonLat(start.X.Value, start.Y.Value)));

            var detail = Assert.IsType<TrailDetailViewModel>(AppFixture.TopPage.BindingContext);
            Assert.Equal("Old Valley Trail", detail.Trail.name);
        }

        [Fact]
        public void TheToolbarHoldsTheItemsOfTheShownTab()
        {
            var home = AppFixture.Home();
            var page = AppFixture.TopPage;

            AppFixture.Run(() => home.TabCommand.Execute("Track"));
            // On the Track tab the first item shows save.png, and the second has no file icon
            // (null) and is named Restart Tracking.
            Assert.Equal(new[] { "save.png", null }, page.ToolbarItems.Select(i => (i.IconImageSource as Xamarin.Forms.FileImageSource)?.File));
            Assert.Equal("Restart Tracking", page.ToolbarItems[1].Name);

            AppFixture.Run(() => home.TabCommand.Execute("Map"));
            // Switching to the Map tab replaces them with the single search item.
            Assert.Equal("search.png", ((Xamarin.Forms.FileImageSource)Assert.Single(page.ToolbarItems).IconImageSource).File);
        }
    }
}
