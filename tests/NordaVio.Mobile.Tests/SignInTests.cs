using System;
using System.Collections.ObjectModel;
using System.Linq;
using NordaVio.Mobile.Map;
using NordaVio.Mobile.Models;
using NordaVio.Mobile.Services;
using NordaVio.Mobile.Services.Settings;
using NordaVio.Mobile.ViewModels;
using Xunit;

namespace NordaVio.Mobile.Tests
{
    [Collection("App")]
    public class SignInTests
    {
        private readonly AppFixture app;
        private readonly SettingsService settings = new SettingsService();

        public SignInTests(AppFixture app)
        {
            this.app = app;
            // The app review request is switched off in the stored settings before any test here
            // runs.
            settings.ShowAppReview = false;
        }

        [Fact]
        public void SignInKeepsTheUserAndListsTheirSavedTracks()
        {
            AppFixture.SignIn();
            var start = DateTime.UtcNow;
            // Two fixes 30 s apart that climb 5 m, giving the saved track's time and climb checked
            // below.
            var points = new ObservableCollection<GPS>
            {
                new GPS { Latitude = 41.64, Longitude = -81.41, Altitude = 200, Timestamp = start },
                new GPS { Latitude = 41.641, Longitude = -81.41, Altitude = 205, Timestamp = start.AddSeconds(30) }
            };
            // The track belongs to the signed-in user, and its geom is the hex geometry built by
            // gpsHelper from the fixes.
            var track = new track { id = Guid.NewGuid(), userid = settings.AuthUserID, name = "Profile check", activity = "Walk", geom = gpsHelper.GetLineGeomFromTrackingPoints(points) };
            // The track is saved through the data store on the headless platform, without going
            // through the app's pages.
            HeadlessForms.HeadlessPlatform.Invoke(() => new TracksDataStore().SaveTrackAsync(track, settings.AuthAccessToken));

            var home = AppFixture.Home();
            AppFixture.Run(() => home.TabCommand.Execute("Profile"));

            Assert.Equal("3f2b8c1e-7a4d-4e9b-9c61-2d5e8f0a1b23", settings.AuthUserID);
            // The expiry is read back with Convert.ToDateTime, which would shift a stored offset into local time.
            Assert.DoesNotContain("+", settings.AuthRefreshTokenDate);
            Assert.True(home.IsLoggedIn);
            Assert.Equal("Happy Hiker", home.ProfileOutputText);
            var saved = home.SavedTracks.Single(t => t.id == track.id);
            // Time is the 30 s between the two fixes.
            Assert.Equal(30, saved.Time);
            // A 5 m climb is 16.4 feet, shown as 16 feet.
            Assert.Equal("16 feet", saved.imperialClimb);
        }

        [Fact]
        public void AWrongPasswordLeavesTheUserSignedOut()
        {
            // The tokens are cleared first, so a sign-in left by an earlier test cannot make the
            // failed attempt look logged in.
            AppFixture.SignOut();

            AppFixture.SignIn("hiker", "wrong");

            var home = (HomeViewModel)AppFixture.TopPage.BindingContext;
            Assert.False(home.IsLoggedIn);
            Assert.StartsWith("Sign in failed", home.ProfileOutputText);
            // A failed sign-in must leave the stored access token empty.
            Assert.Equal(string.Empty, settings.AuthAccessToken);
        }

        [Fact]
        public void AnExpiredAccessTokenIsRefreshedBeforeACall()
        {
            AppFixture.SignIn();
            var oldToken = settings.AuthAccessToken;
            // The refresh date is moved a minute into the past in the DateTime.ToString form that
            // Convert.ToDateTime reads back. This marks the token as expired.
            settings.AuthRefreshTokenDate = DateTime.UtcNow.AddMinutes(-1).ToString();

            var home = AppFixture.Home();
            // Opening the Favorites tab makes a call that needs a token, so the app has to refresh
            // first.
            AppFixture.Run(() => home.TabCommand.Execute("Favorites"));

            Assert.NotEqual(oldToken, settings.AuthAccessToken);
            // The new expiry read back is in the future, and the access token has changed.
            Assert.True(Convert.ToDateTime(settings.AuthRefreshTokenDate) > DateTime.UtcNow);
        }

        [Fact]
        public void FavoritesToggledInTheTrailDetailShowInTheFavoritesTab()
        {
            AppFixture.SignIn();
            // The test starts from a trail that is not yet a favorite, then toggles it on and off
            // again, checking the Favorites tab after each change.
            var detail = AppFixture.OpenTrail("Blueberry Pond Trail");
            Assert.False(detail.IsFavorited);

            AppFixture.Run(() => detail.FavoriteTrailCommand.Execute(null));
            Assert.True(detail.IsFavorited);
            var home = AppFixture.Home();
            AppFixture.Run(() => home.TabCommand.Execute("Favorites"));
            Assert.Contains("Blueberry Pond Trail", home.FavoriteTrails.Select(t => t.name));

            // The trail is reopened from the favorites list, so IsFavorited must come from the
            // stored favorite and not from the earlier detail page.
            AppFixture.Run(() => home.TrailTappedCommand.Execute(home.FavoriteTrails.First(t => t.name == "Blueberry Pond Trail")));
            detail = (TrailDetailViewModel)AppFixture.TopPage.BindingContext;
            Assert.True(detail.IsFavorited);
            AppFixture.Run(() => detail.FavoriteTrailCommand.Execute(null));
            Assert.False(detail.IsFavorited);
            home = AppFixture.Home();
            AppFixture.Run(() => home.TabCommand.Execute("Favorites"));
            Assert.DoesNotContain("Blueberry Pond Trail", home.FavoriteTrails.Select(t => t.name));
        }
    }
}
