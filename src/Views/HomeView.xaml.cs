/*
 * Sets up the home page: it makes the view model the binding context, loads the XAML, centers the
 * map on a fixed start point and passes the map control to the view model, then gives three lists
 * their row templates.
 */
using Mapsui.Projection;
using NordaVio.Mobile.Map;
using NordaVio.Mobile.ViewModels;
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
            BindingContext = _viewModel = new HomeViewModel();

            // Named controls such as myMap exist only after this call, so the later steps must
            // follow it.
            InitializeComponent();

            // The start area: the box of the trails the back end names first.
            var startPosition = SphericalMercator.FromLonLat(-81.41070585079789, 41.64637736568594);

            myMap.Map = MapHelpers.MapCreate(myMap.Map, startPosition);
            // Home animates back to the start point at resolution index 14, with duration 4000.
            myMap.Map.Home = n => n.CenterOnAndZoomTo(startPosition, n.Resolutions[14], 4000, Mapsui.Animations.Easing.CubicInOut);
            _viewModel.MapControl = myMap;

            // The page is handed to the template through parentValues.
            ItemsListView.ItemTemplate = new DataTemplate(new TrailItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate);
            SetTrailRowTemplate(FavoritesListView);
            TracksListView.ItemTemplate = CreateActivityItemTemplate();
        }
        #endregion

        private sealed partial class TrailItemTemplate
        {
            internal object[] parentValues;
        }
    }
}
