/*
 * Starts the shared app: it makes sure the data folder exists, opens the SpatiaLite database file
 * there into a static field the whole app shares, then starts navigation to the home view model.
 */
using System.IO;
using NordaVio.Mobile.Services;
using NordaVio.Mobile.Services.Settings;
using NordaVio.Mobile.ViewModels;
using Plugin.SpatialiteForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace NordaVio.Mobile
{
    public partial class App : Application
    {
        public static SpatialiteDatabase spatialite;

        public App()
        {
            InitializeComponent();

            Directory.CreateDirectory(SettingsService.DataFolder);
            spatialite = new SpatialiteDatabase(Path.Combine(SettingsService.DataFolder, "nordavio.sqlite"));

            // The navigation task is discarded, so the constructor returns before home
            // initialisation finishes.
            _ = new NavigationService().NavigateToAsync<HomeViewModel>();
        }
    }
}
