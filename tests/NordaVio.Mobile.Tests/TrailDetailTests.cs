/*
 * Opens trail details through AppFixture and checks their sections, amenities ordered by station,
 * the elevation profile read by touch, basemap switching, a favourite that needs sign-in, and the
 * review prompt that detail views raise as their count grows. GetElevPntIndex links a touch
 * position to a profile point, both in the touch test and on its own in the theory.
 */
using System;
using System.Linq;
using NordaVio.Mobile.Services.Settings;
using NordaVio.Mobile.ViewModels;
using NordaVio.Mobile.Views;
using TouchTracking;
using TouchTracking.Forms;
using Xamarin.Forms;
using Xunit;

namespace NordaVio.Mobile.Tests
{
    [Collection("App")]
    public class TrailDetailTests
    {
        private readonly AppFixture app;

        public TrailDetailTests(AppFixture app)
        {
            this.app = app;
            // xUnit builds a new instance for each test, so ShowAppReview is off at the start of
            // every test; the review test turns it back on itself.
            new SettingsService().ShowAppReview = false;
        }

        [Fact]
        public void TrailOpensWithItsSectionsAmenitiesByStationAndProfile()
        {
            var detail = AppFixture.OpenTrail("Lotus Pond Trail");

            Assert.Equal("Lotus Pond Trail", detail.Title);
            Assert.Equal(new[] { "Trail Section 1 of 2", "Trail Section 2 of 2" }, detail.Trail.Sections.Select(s => s.Name));
            var amenities = detail.Trail.Sections[0].Amenities;
            Assert.Equal(new[] { "boardwalk", "parking", "restroom", "water" }, amenities.Select(a => a.description).OrderBy(d => d));
            // Amenities must already be listed in order of their distance along the section.
            Assert.Equal(amenities.OrderBy(a => a.stationDistance), amenities);
            Assert.All(amenities, a => Assert.EndsWith(" feet", a.station));

            // A finger on the middle of the profile chart.
            var page = AppFixture.TopPage;
            // Laying the page out at 360 by 640 gives the views real sizes; before layout a
            // Xamarin.Forms view's Width is -1.
            page.Layout(new Rectangle(0, 0, 360, 640));
            // The profile chart is found as the first descendant view carrying a TouchEffect, and
            // the press is sent at half its width.
            var touchGrid = AppFixture.Descendants(page).OfType<View>().First(v => v.Effects.OfType<TouchEffect>().Any());
            var touch = touchGrid.Effects.OfType<TouchEffect>().Single();
            AppFixture.Run(() => touch.OnTouchAction(touchGrid, new TouchActionEventArgs(1, TouchActionType.Pressed, new TouchTrackingPoint((float)touchGrid.Width / 2, 10), true)));

            // The expected point is found with the same GetElevPntIndex at half the chart's width,
            // and its Z is shown rounded in feet.
            var point = detail.Trail.Sections[0].Geometry.Points[detail.GetElevPntIndex((float)touchGrid.Width / 2, touchGrid.Width)];
            Assert.Equal($"Elevation: {Math.Round(point.Z.Value)} feet", detail.Elevation);
            Assert.StartsWith("Distance: ", detail.Distance);
            Assert.StartsWith("Slope: ", detail.Slope);

            AppFixture.Run(() => touch.OnTouchAction(touchGrid, new TouchActionEventArgs(1, TouchActionType.Released, new TouchTrackingPoint(0, 10), false)));
            // Releasing the finger clears the elevation label.
            Assert.Equal(string.Empty, detail.Elevation);

            var basemap = detail.MapControl.Map.Layers.First();
            // Cancelling the basemap choice must leave the same basemap layer first.
            AppFixture.Run(() => detail.ChangeBasemapCommand.Execute(null), "Cancel");
            Assert.Same(basemap, detail.MapControl.Map.Layers.First());
        }

        [Theory]
        [InlineData(0, 0)]
        [InlineData(180, 50)]
        [InlineData(400, 101)]
        public void ProfileIndexStaysWithinTheChartsPoints(float x, int index)
        {
            // On a 360-wide chart, x of 180 is the middle and gives index 50, while 400 lies past
            // the right edge and gives 101.
            Assert.Equal(index, new TrailDetailViewModel().GetElevPntIndex(x, 360));
        }

        [Fact]
        public void FavoriteNeedsSignInAndLeadsToTheProfileTab()
        {
            AppFixture.SignOut();
            var detail = AppFixture.OpenTrail("Sugarbush Trail");

            // While signed out, "OK" is passed to Run with the favourite command, and the home
            // view model must then be on top with the Profile tab shown and nobody logged in.
            AppFixture.Run(() => detail.FavoriteTrailCommand.Execute(null), "OK");

            var home = Assert.IsType<HomeViewModel>(AppFixture.TopPage.BindingContext);
            Assert.True(home.IsProfileVisible);
            Assert.False(home.IsLoggedIn);
        }

        [Fact]
        public void EveryFifthDetailViewAsksForAReview()
        {
            var settings = new SettingsService();
            settings.ShowAppReview = true;
            // The count starts at 3: opening a trail makes 4 and the tap makes 5, the view
            // answered with "Maybe Later Brah", which keeps ShowAppReview on.
            settings.AppReviewDetailPageCount = 3;

            AppFixture.OpenTrail("Sugarbush Trail");
            var home = AppFixture.Home();
            AppFixture.Run(() => home.TrailTappedCommand.Execute(home.Trails.First()), "Maybe Later Brah");
            Assert.True(settings.ShowAppReview);

            // From 9 one more view makes 10; answering that it was already reviewed turns
            // ShowAppReview off.
            settings.AppReviewDetailPageCount = 9;
            AppFixture.Run(() => home.TrailTappedCommand.Execute(home.Trails.First()), "I already reviewed this app.");
            Assert.False(settings.ShowAppReview);
            Assert.Equal(10, settings.AppReviewDetailPageCount);
        }
    }
}
