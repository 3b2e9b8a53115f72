using NordaVio.Mobile.ViewModels;
using NordaVio.Mobile.Views;
using NordaVio.Mobile.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using Mapsui.Geometries;
using Mapsui.Projection;
using Xamarin.Essentials;
using IdentityModel.Client;
using Newtonsoft.Json;
using System.Net.Http;
using Plugin.SpatialiteForms;

namespace NordaVio.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ContentPage
    {
		List<ContentView> views;
        public HomeView()
        {
            InitializeComponent();

			this.Title = "Browse Trails";

			views = new List<ContentView>();
			ContentView cv1 = new ContentView();
			cv1.Content = null;
			views.Add(cv1);

			ContentView cv2 = new ContentView();
			var label2 = new Label { Text = "Side Menu" };
			cv2.Content = label2;
			views.Add(cv2);

			ContentView cv3 = new ContentView();
			var label3 = new Label { Text = "Side Menu 2" };
			cv3.Content = label3;
			views.Add(cv3);

			myCarouselViewCtrl.ItemsSource = views;

			myCarouselViewCtrl.IsSwipingEnabled = true;
			myCarouselViewCtrl.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
			myCarouselViewCtrl.IndicatorsShape = IndicatorsShape.Circle;
			myCarouselViewCtrl.IndicatorsTintColor = Color.Silver;
			myCarouselViewCtrl.CurrentPageIndicatorTintColor = Color.DodgerBlue;

			var startPosition = new PointMapsui(-11555433.312298, 6406441.901227);

			myMap.Map = MapHelpers.MapCreate(myMap.Map, startPosition);
			myMap.Map.Home = n => n.CenterOnAndZoomTo(startPosition, n.Resolutions[9], 4000, Mapsui.Animations.Easing.CubicInOut);
		}
	}
}
