using Newtonsoft.Json;
using Plugin.Geolocator;
using NordaVio.Mobile.Services.Maps;
using NordaVio.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NordaVio.Mobile.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrackDetailView : ContentPage {
    }
}
