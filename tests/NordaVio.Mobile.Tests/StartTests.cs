using System.Linq;
using Mapsui.Layers;
using NordaVio.Mobile.Services;
using NordaVio.Mobile.ViewModels;
using NordaVio.Mobile.Views;
using Xamarin.Forms;
using Xunit;

namespace NordaVio.Mobile.Tests
{
    [Collection("App")]
    public class StartTests
    {
        private readonly AppFixture app;

        public StartTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void AppShowsHomeWithItsViewModelAndTheMapTab()
        {
            HeadlessForms.HeadlessPlatform.Invoke(() => { new App(); });

            var navigation = Assert.IsType<NavigationPage>(Application.Current.MainPage);
            var home = Assert.IsType<HomeView>(navigation.RootPage);
            var viewModel = Assert.IsType<HomeViewModel>(home.BindingContext);

            Assert.True(viewModel.IsMapVisible && viewModel.IsMapListVisible);
            Assert.StartsWith("Basemap:Open Street Map", viewModel.MapControl.Map.Layers.First().Name);
            Assert.NotNull(App.spatialite.SQLiteConnection.ExecuteScalar<string>("select spatialite_version()"));
        }

        [Fact]
        public async System.Threading.Tasks.Task TrailsDataStoreReturnsTheTrailsOfABoxOnly()
        {
            var store = new TrailsDataStore();

            // lat 41.634..41.645, lon -81.42..-81.415 holds Old Valley Trail only.
            var inside = await store.GetItemsAsync(41.634, -81.415, 41.645, -81.42, 14);
            var farAway = await store.GetItemsAsync(40.9, -81.0, 41.0, -81.1, 14);

            Assert.Equal(new[] { "Old Valley Trail" }, inside.Select(t => t.name));
            Assert.Empty(farAway);
        }
    }
}
