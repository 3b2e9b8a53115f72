/*
 * Loads the page's compiled XAML layout, then gives the page a new OfflineDownloadViewModel as its
 * binding context.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Mapsui.Projection;
using BruTile;
using BruTile.Cache;

using NordaVio.Mobile.ViewModels;
using Mapsui.UI.Forms;

namespace NordaVio.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineDownloadView : ContentPage
    {
        public OfflineDownloadView()
        {
            InitializeComponent();
            // Each new page creates its own view model, and the page's XAML bindings resolve
            // against it.
            BindingContext = new OfflineDownloadViewModel();
        }
    }
}
