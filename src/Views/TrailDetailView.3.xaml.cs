using System.Net.Http;
using NordaVio.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NordaVio.Mobile.Helpers;
using Newtonsoft.Json;
using NordaVio.Mobile.Models;
using NordaVio.Mobile.Services;
using Xamarin.Essentials;
using NordaVio.Mobile.Data;

namespace NordaVio.Mobile.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrailDetailView : ContentPage {
    }
}
