/*
 * Starts the app on the headless Xamarin.Forms platform and checks its first screen: a navigation
 * page rooted at the home view, bound to a home view model, showing the map and the map list over
 * an OpenStreetMap basemap.
 */
using System.Linq;
using Mapsui.Layers;
using NordaVio.Mobile.ViewModels;
using NordaVio.Mobile.Views;
using Xamarin.Forms;
using Xunit;

namespace NordaVio.Mobile.Tests
{
    /// <summary>
    /// The App collection makes xUnit share one AppFixture with the other App test classes and run
    /// them one after another.
    /// </summary>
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
        }
    }
}
