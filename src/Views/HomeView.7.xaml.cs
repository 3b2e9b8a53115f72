using System;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using Mapsui;
using Mapsui.Utilities;
using Mapsui.Layers;
using Mapsui.Geometries;
using Mapsui.Projection;
using Mapsui.Styles;
using Mapsui.Providers;
using BruTile;
using BruTile.Cache;
using BruTile.Predefined;
using Xamarin.Forms;
using Xamarin.Essentials;
using NordaVio.Mobile.Stores;
using NordaVio.Models;
using NordaVio.Mobile.Views.ActivityListViews;
using NordaVio.Mobile.ViewModels;
using NordaVio.Mobile.CustomTiles;
using Plugin.DeviceInfo;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Point = Mapsui.Geometries.Point;
using Geometry = Mapsui.Geometries.Geometry;


namespace NordaVio.Mobile.Views
{
    public partial class HomeView : ContentPage
    {
        HomeViewModel _viewModel;

        public HomeView()
        {
            InitializeComponent();

            BindingContext = _viewModel = new HomeViewModel();

            m_map.UnSnapRotationDegrees = 40;
            m_map.ReSnapRotationDegrees = 2;

            m_locSource = CrossGeolocator.Current;
            m_locSource.PositionChanged += LocSource_PositionChanged;
        }

        async void HomeView_Appearing(object sender, EventArgs e)
        {
            // Only setup map not already loaded
            if (m_map.Layers.Count() == 0)
            {
                await SetupMap();
            }

            System.Diagnostics.Debug.WriteLine($"HomeView_Appearing: m_map.Layers {m_map.Layers.Count()}");
        }

        void HomeView_Disappearing(object sender, EventArgs e)
        {
            if (m_layoutChangedTimer != null)
            {
                m_layoutChangedTimer.Stop();
            }
                

            m_activityLabel.BindingContext = null;
            BindingContext = null; 
        }


        string GetActivityMonthYear(Activity activity)
        {
            return DateTimeHelper.GetMonthShortNameCharacter(activity.StartTime.Value.Month) + activity.StartTime.Value.Year;
        }

        #region Activity list item template

        DataTemplate CreateActivityItemTemplate()
        {
            return new DataTemplate(CreateActivityCell);
        }

        ViewCell CreateActivityCell()
        {
            // activity type and name
            var activityImage = new Image { HeightRequest = 32 };
            activityImage.SetBinding(Image.SourceProperty, new Binding("activity", converter: FindConverter("ActivityConverter")));

            var activityFrame = new Frame
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 0, 0, 0),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Children =
                    {
                        new ContentView { Padding = new Thickness(0, 10, 4, 4), Content = activityImage }
                    }
                }
            };

            var nameLabel = new Label
            {
                TextColor = Xamarin.Forms.Color.Accent,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("name"));

            var titleLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { activityFrame, nameLabel }
            };

            // start date
            var startTimeLabel = new Label
            {
                TextColor = Xamarin.Forms.Color.White,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            startTimeLabel.SetBinding(Label.TextProperty, new Binding("starttime", converter: FindConverter("DatetimeConverter")));

            var dateLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new ContentView
                    {
                        Padding = new Thickness(10, 0, 10, 0),
                        Content = new Image { Source = "calendar.png", WidthRequest = 20 }
                    },
                    startTimeLabel
                }
            };

            // length, climb, fall and time
            var detailGrid = new Grid();
            for (int column = 0; column < 4; column++)
            {
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            detailGrid.Children.Add(CreateDetailIcon("length.png"), 0, 0);
            detailGrid.Children.Add(CreateDetailLabel("imperialLength", FindConverter("ImperialLengthConverter")), 1, 0);
            detailGrid.Children.Add(CreateDetailIcon("climb.png"), 2, 0);
            detailGrid.Children.Add(CreateDetailLabel("imperialClimb"), 3, 0);
            detailGrid.Children.Add(CreateDetailIcon("fall.png"), 4, 0);
            detailGrid.Children.Add(CreateDetailLabel("imperialFall"), 5, 0);
            detailGrid.Children.Add(CreateDetailIcon("clock_white.png"), 6, 0);
            detailGrid.Children.Add(CreateDetailLabel("Time", FindConverter("TimeSpanConverter")), 7, 0);

            var itemLayout = new StackLayout
            {
                Margin = new Thickness(15, 0, 0, 0),
                Orientation = StackOrientation.Vertical,
                Children = { titleLayout, dateLayout, detailGrid }
            };

            var itemGrid = new Grid();
            itemGrid.Children.Add(itemLayout);

            return new ViewCell { View = itemGrid };
        }

        ContentView CreateDetailIcon(string source)
        {
            return new ContentView
            {
                Padding = new Thickness(10, 20, 10, 20),
                Content = new Image { Source = source, WidthRequest = 20 }
            };
        }

        Label CreateDetailLabel(string path, IValueConverter converter = null)
        {
            var label = new Label
            {
                TextColor = Xamarin.Forms.Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, new Binding(path, converter: converter));
            label.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
            label.FontSize = 13;

            return label;
        }

        IValueConverter FindConverter(string key)
        {
            object value;

            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value as IValueConverter;
            }

            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as IValueConverter;
            }

            return null;
        }

        #endregion Activity list item template

        #region Map Related

        bool m_bMapInitialised = false;

        async Task SetupMap()
        {
            m_map.Insets = new Xamarin.Forms.Thickness(0.0, 0.0, 0.0, 120.0);

            m_map.RotationLock = false;
            m_map.Layers.Clear();

            // add base map
            CreateCustomTileLayer(); 

            // add track info layer
            m_map.Map.Layers.Add(CreateLayer(new TrackStyle()));
            if (MapTrackInfoLayer.Instance.CenterMapOnTrackInfo)
            {
                m_map.Map.ViewportChanged += UpdateTrackScale;
                MapTrackInfoLayer.Instance.CenterMapOnTrackInfo = false;
            }


            // set initial map march values

            m_map.MyLocationEnabled = true;
            m_map.MyDirectionEnabled = true;
            m_map.Navigator.ZoomLock = false;


            Position position = await GetCurrentPosition();
            if (position != null)
            {
                System.Diagnostics.Debug.WriteLine($"Position {position.Latitude}, {position.Longitude}, {position.Speed}, {position.Heading}, {position.HeadingAccuracy}");
            
                m_map.InitialMapZoom = GlobalSettings.Instance.MapZoom;
                m_map.InitialMapNavigationMode = GlobalSettings.Instance.MapNavigationMode;

                m_map.MyLocation = MapHelper.CreateMyLocationLayer(position); 
            }

            m_bMapInitialised = true;
        }

        void CreateCustomTileLayer()
        {
            m_map.CustomTilesFolder = $"{GlobalSettings.Instance.CustomTilesFolder}/{GlobalSettings.Instance.CustomTilesFile}";

            m_map.Map.Layers.Add(CreateCustomTileLayer($"{GlobalSettings.Instance.CustomTilesFolder}/{GlobalSettings.Instance.CustomTilesFile}")); 
        }

        MemoryLayer CreateLayer(IStyle trackStyle = null)
        {
            m_gps = new Point();

            return new MemoryLayer
            {
                DataSource = new MemoryProvider(MapTrackInfoLayer.Instance.TrackInfoLine),
                Name = "TrackInfoLayer",
                IsMapInfoLayer = true,
                Style = new VectorStyle
                {
                    Fill = new Mapsui.Styles.Brush(new Mapsui.Styles.Color(0xFF, 0xEC, 0xB3, 128)),
                    Line = new Pen
                    {
                        Color = Mapsui.Styles.Color.Red,
                        Width = 8,
                    },
                },
                Enabled = false
            };
        }

        void UpdateTrackScale(object sender, ViewChangedEventArgs e)
        {
            AlignMapNavigation();
        }

        #region AlignMapNavigation

        bool m_bAlignMapNavigation;

        Point m_gps;

        double m_gpsDistOutside = 300;
        double m_gpsDistInside = 100;
        double m_gpsDistEdge = 10000;		// dist has to be greater than
        double m_startZoom = Single.MaxValue;
        double m_lastZoom = Single.MaxValue;
        double m_newZoom = Single.MaxValue;
        double m_maxScale = 61.4;

        void AlignMapNavigation()
        {
            if (m_locSource != null && m_bMapInitialised == true)
            {
                if (m_currLocation != null)
                {
                    MyLocationLayer.Instance.UpdateMyLocation(new Position(m_currLocation.Latitude, m_currLocation.Longitude));

                    m_gps.X = m_currLocation.Longitude;
                    m_gps.Y = m_currLocation.Latitude;

                    m_gps = SphericalMercator.FromLonLat(m_gps.X, m_gps.Y);

                    if (m_gps.X != 0 && m_gps.Y != 0)
                    {                    
                        if (GlobalSettings.Instance.FollowMe == true)
                        {
                            m_map.MyLocEnabled = true;
                            m_bAlignMapNavigation = true;
                            m_map.UnSnapRotationDegrees = 40;
                            m_map.ReSnapRotationDegrees = 2;
                        }
                        else
                        {
                            UpdateMapNavigation(m_gps, GlobalSettings.Instance.TrackMapZoomControl == true ? MapTrackInfoLayer.Instance.TrackInfoLine : null);
                        }                        
                    }
                }
            }
        }

        void UpdateMapNavigation(Point from, Geometry geometry)
        {
            double scale = m_map.Map.Viewport.Scale;

            // target position and scale
            Point target = new Point(0, 0);
            double distInside;
            double distOutside;

            if (m_bAlignMapNavigation == true)
            {
                if (geometry is Point)
                {
                    // move to position
                    target.X = from.X - (geometry as Point).X;
                    target.Y = from.Y - (geometry as Point).Y;

                    // retrofit by translation
                    double dist = target.Length();

                    distInside = Math.Min(dist, m_map.Map.Viewport.Width / 5);
                    distOutside = Math.Min(dist, m_map.Map.Viewport.Width / 3);
                }
                else if (geometry is LineString || geometry is MultiLineString)
                {
                    // calcluate update zoom levels
                    m_gpsDistOutside = m_map.Map.Viewport.Width / 3;
                    m_gpsDistInside = m_map.Map.Viewport.Width / 5;
                    m_gpsDistEdge = 10000;

                    double dist = geometry.GetDistanceTo(from);

                    distInside = Math.Min(dist, m_gpsDistInside);
                    distOutside = Math.Min(dist, m_gpsDistOutside);

                    // calculate scale from dist
                    scale = distInside == 0 ? m_maxScale : distOutside / distInside * m_map.Map.Viewport.Scale;
                    scale = Math.Min(distOutside / m_gpsDistOutside * 1.6, Math.Max(scale, 0.6));
                    scale = scale > 0 ? scale : 0.6;

                    // calculate orientation
                    target = geometry.GetClosestPointOnGeometryTo(from);			// closest point
                    target = target.Add(geometry.GetTrailOrientation(target, 100));	// closest point + direction in metres
					target = target.Substract(from);								// next position - current position
                    
                }
                else
                {
					// calcluate update zoom levels
					m_gpsDistEdge = 10000;

					double dist = from.Length();

					distInside = Math.Min(dist, 8.0);
					distOutside = Math.Min(dist, 22.0);
                }

                if (m_startZoom == Single.MaxValue)
                {
                    m_startZoom = m_map.Map.Viewport.Scale;
                }
            }

            if (scale != Single.MaxValue && scale != scale)
            {
                scale = 0.6;
            }


            if (double.IsNaN(target.X) == true || double.IsNaN(target.Y) == true)
            {
                target = from;
            }

            if (target.X != 0 && target.Y != 0)
            {
                m_map.MyLocationFollow = target;
            }

            if ((int)scale != Single.MaxValue && (int)scale == (int)scale)
            {
                if (m_lastZoom == Single.MaxValue)
                {
                    m_map.Map.Viewport.Zoom(scale, target);
                    m_lastZoom = scale;
                }
                else if (m_lastZoom != scale)
                {
                    m_map.Map.Viewport.Zoom(scale, target);
                }

                m_lastZoom = scale;
            }
        }

        #endregion

        #endregion Map Related

        #region Location and updates

        IGeolocator m_locSource;

        Position m_currLocation;

        async Task<Position> GetCurrentPosition()
        {
            if (m_locSource.IsGeolocationAvailable && m_locSource.IsGeolocationEnabled)
            {
                return await m_locSource.GetPositionAsync(TimeSpan.FromSeconds(1));
            }

            return null;
        }

        void LocSource_PositionChanged(object sender, PositionEventArgs e)
        {
            Position position = e.Position;
            m_currLocation = position;

            if (position != null)
            {
                m_map.MyLocationLayer.UpdateMyDirection(position.Heading, 0);
            }

            AlignMapNavigation();
        }

        #endregion Location and updates
    }
}
