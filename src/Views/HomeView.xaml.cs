using IdentityModel.OidcClient;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.Rendering.Skia;
using Mapsui.Projection;
using Mapsui.Utilities;
using Mapsui.Widgets;
using Mapsui.Styles;
using Mapsui.Widgets.Zoom;
using Plugin.DeviceInfo;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using SkiaSharp;
using NordaVio.IO;
using NordaVio.IO.Messages.ClientMessages;
using NordaVio.Map;
using NordaVio.Mobile.Exceptions;
using NordaVio.Mobile.Messages;
using NordaVio.Mobile.Pages;
using NordaVio.Mobile.ViewModel;
using NordaVio.Model;
using NordaVio.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NordaVio.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ContentPage
    {
        #region constructors
        public HomeView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
