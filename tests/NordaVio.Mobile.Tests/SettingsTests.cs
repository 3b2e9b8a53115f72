/*
 * Drives the settings page opened from the home page. It checks that a territory download fills
 * the SpatiaLite database, that logout clears the stored tokens, and that the chosen basemap is
 * used by the next map. The tests share the App fixture and its stored settings, so a value a test
 * changes stays for later tests unless it is put back.
 */
using System.Linq;
using NordaVio.Mobile.Services.Settings;
using NordaVio.Mobile.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace NordaVio.Mobile.Tests
{
    [Collection("App")]
    public class SettingsTests
    {
        private readonly AppFixture app;

        public SettingsTests(AppFixture app)
        {
            this.app = app;
        }

        static SettingsViewModel OpenSettings()
        {
            var home = AppFixture.Home();
            AppFixture.Run(() => home.SettingsCommand.Execute(null));
            return Assert.IsType<SettingsViewModel>(AppFixture.TopPage.BindingContext);
        }

        [Fact]
        public void ATerritorysTrailsAreKeptInTheSpatialiteDatabase()
        {
            OpenSettings();
            // The button is found by its text in the page's element tree. SendClicked raises its
            // Clicked event as a tap would.
            var button = AppFixture.Descendants(AppFixture.TopPage).OfType<Button>().Single(b => b.Text == "Offline Trails");
            AppFixture.Run(() => ((IButtonController)button).SendClicked());
            var offline = Assert.IsType<OfflineDownloadViewModel>(AppFixture.TopPage.BindingContext);
            // The country is chosen first, because the territory is then picked from
            // QueriedTerritories.
            offline.SelectedCountry = offline.Countries.Single(c => c.name == "US");
            offline.SelectedTerritory = offline.QueriedTerritories.Single(t => t.name == "Ohio");

            // The user picks another territory while the first page loads.
            AppFixture.Run(() =>
            {
                offline.DownloadTerritoryCommand.Execute(null);
                // The selection changes inside the same action, before the loop settles. The
                // status below still names Ohio, so the running download keeps the territory it
                // began with.
                offline.SelectedTerritory = offline.QueriedTerritories.Single(t => t.name == "Michigan");
            });

            Assert.Equal("Finished saving 6 trails from Ohio to local storage.", offline.StatusText);
            var connection = App.spatialite.SQLiteConnection;
            // AsText is a SpatiaLite SQL function, so these queries go through the app's own
            // SpatiaLite connection. The six rows with a geometry are Ohio's six trails.
            Assert.Equal(6, connection.ExecuteScalar<int>("select count(*) from OfflineTrailsDB where geom is not null"));
            Assert.StartsWith("MULTILINESTRING Z(", connection.ExecuteScalar<string>("select AsText(geom) from OfflineTrailsDB where name = ?", "Lotus Pond Trail"));
        }

        [Fact]
        public void LogoutForgetsTheTokensAndGoesHome()
        {
            // Signing in first makes the settings page start in the logged-in state that logout
            // then clears.
            AppFixture.SignIn();
            var settings = OpenSettings();
            Assert.True(settings.IsLoggedIn);

            AppFixture.Run(() => settings.LogoutCommand.Execute(null));

            // A new SettingsService reads the stored values, showing the tokens were cleared in
            // storage and not only on the page.
            var stored = new SettingsService();
            Assert.Equal(string.Empty, stored.AuthAccessToken);
            Assert.Equal(string.Empty, stored.AuthRefreshToken);
            var home = Assert.IsType<HomeViewModel>(AppFixture.TopPage.BindingContext);
            Assert.False(home.IsLoggedIn);
        }

        [Fact]
        public void TheChosenBasemapIsKeptForTheNextMap()
        {
            var settings = OpenSettings();

            try
            {
                settings.DefaultBasemap = "USGS Topo";

                // The basemap layer is the map's first layer, named "Basemap:" followed by the
                // chosen name.
                Assert.Equal("Basemap:USGS Topo", AppFixture.Home().MapControl.Map.Layers.First().Name);
            }
            finally
            {
                // The basemap is put back in finally, because the stored choice would otherwise
                // carry over to later tests of the collection.
                settings.DefaultBasemap = "Open Street Map";
            }
        }
    }
}
