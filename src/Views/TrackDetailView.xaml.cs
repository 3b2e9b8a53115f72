/*
 * Builds the track detail page entirely in code: a map over the top part of the screen and, below
 * it, a tab strip over three stacked panels for details, amenities and an elevation profile. Every
 * control is bound by path string to the page's BindingContext, so track data, commands and the
 * three tab flags all come from that object. Converters are looked up in the application resources
 * by key. The constructor registers the page under a name after the tree is built, and the static
 * fields expose the most recently built page's controls to other code.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Mapsui.Geometries;
using Newtonsoft.Json;
using Acr.UserDialogs;
using Plugin.Geolocator;

using NordaVio.Mobile.Models;
using NordaVio.Mobile.ViewModels;
using NordaVio.Mobile.Services;
using Microcharts;
using Microcharts.Forms;
using SkiaSharp;
using TouchTracking;
using SkiaSharp.Views.Forms;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms.Internals;

namespace NordaVio.Mobile.Views
{
    public partial class TrackDetailView : ContentPage
    {
        /// <summary>
        /// Static, so each newly constructed page overwrites these five references and they always
        /// point at the latest instance.
        /// </summary>
        public static ContentPage TrackDetailPage;
        public static Mapsui.UI.Forms.MapControl myMap;
        public static Grid AmenitiesGrid;
        public static ChartView chartView;
        public static SKCanvasView canvasView;

        public TrackDetailView()
        {
            InitializeComponent();
            // The amenity rows find this page by name, as a XAML page would register it.
            NameScope.SetNameScope(this, new NameScope());
            NameScope.GetNameScope(this).RegisterName("TrackDetailPage", this);
        }

        /// <summary>
        /// The statics are assigned before layout so they are already set while the rest of the
        /// tree is built. Children added to the same grid cell draw in insertion order. In row 1,
        /// the background image sits beneath a half-transparent black shade, and the tab content
        /// sits on top of both.
        /// </summary>
        private void InitializeComponent()
        {
            var map = new Mapsui.UI.Forms.MapControl();
            var amenitiesGrid = new Grid { Padding = new Thickness(15) };
            var profileChart = new ChartView { HorizontalOptions = LayoutOptions.FillAndExpand };
            var profileCanvas = new SKCanvasView();

            TrackDetailPage = this;
            myMap = map;
            AmenitiesGrid = amenitiesGrid;
            chartView = profileChart;
            canvasView = profileCanvas;

            BackgroundColor = Color.Black;
            this.SetBinding(TitleProperty, "Title");

            ToolbarItems.Add(CreateToolbarItem("Share", ToolbarItemOrder.Primary, "ShareCommand"));
            ToolbarItems.Add(CreateToolbarItem("Base Maps", ToolbarItemOrder.Secondary, "ChangeBasemapCommand"));
            ToolbarItems.Add(CreateToolbarItem("Delete Track", ToolbarItemOrder.Secondary, "DeleteTrackCommand"));

            var rootGrid = new Grid();
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6, GridUnitType.Star) });
            rootGrid.Children.Add(map);

            var background = new Image { Source = "list_background.png", Aspect = Aspect.AspectFill };
            Grid.SetRow(background, 1);
            rootGrid.Children.Add(background);

            var shade = new Grid { BackgroundColor = Color.Black, Opacity = 0.5 };
            Grid.SetRow(shade, 1);
            rootGrid.Children.Add(shade);

            var contentGrid = new Grid();
            Grid.SetRow(contentGrid, 1);
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var tabs = new StackLayout { Orientation = StackOrientation.Horizontal };
            tabs.Children.Add(CreateTabButton("Details", "DetailsEnabled"));
            tabs.Children.Add(CreateTabButton("Amenities", "AmenitiesEnabled"));
            tabs.Children.Add(CreateTabButton("Profile", "ProfileEnabled"));
            var tabGrid = new Grid();
            tabGrid.Children.Add(new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = tabs });
            contentGrid.Children.Add(tabGrid);

            var tabContent = new Grid();
            Grid.SetRow(tabContent, 1);
            tabContent.Children.Add(CreateDetailsView());

            amenitiesGrid.SetBinding(IsVisibleProperty, new Binding("AmenitiesEnabled", converter: GetResourceConverter("InverseBoolConverter")));
            var amenitiesStack = new StackLayout { Spacing = 20, Padding = new Thickness(0) };
            amenitiesStack.Children.Add(CreateSectionCarousel(new DataTemplate(new SectionsTemplate { root = this }.LoadDataTemplate)));
            amenitiesGrid.Children.Add(amenitiesStack);
            tabContent.Children.Add(amenitiesGrid);

            tabContent.Children.Add(CreateProfileView(profileChart, profileCanvas));
            contentGrid.Children.Add(tabContent);
            rootGrid.Children.Add(contentGrid);

            Content = rootGrid;
        }

        /// <summary>
        /// The panel is a two-column grid with an auto-width icon column and a star-width text
        /// column. Row 0 holds the activity and name, row 1 the start time, row 2 directions, rows
        /// 3 to 9 the six statistics, and row 10 the notes.
        /// </summary>
        private View CreateDetailsView()
        {
            var scrollView = new ScrollView();
            scrollView.SetBinding(IsVisibleProperty, new Binding("DetailsEnabled", converter: GetResourceConverter("InverseBoolConverter")));
            var stack = new StackLayout { Spacing = 20, Padding = new Thickness(15) };

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // Eleven rows cover indices 0 through 10, the highest row used below. Adding another
            // row means raising this count.
            for (var row = 0; row < 11; row++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            var activityIcon = new Image { HeightRequest = 32 };
            activityIcon.SetBinding(Image.SourceProperty, new Binding("Track.activity", converter: GetResourceConverter("ActivityConverter")));
            grid.Children.Add(CreateIconFrame(activityIcon, 0));

            var nameLabel = new Label
            {
                TextColor = Color.Accent,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            Grid.SetColumn(nameLabel, 1);
            nameLabel.SetBinding(Label.TextProperty, "Track.name");
            grid.Children.Add(nameLabel);

            grid.Children.Add(CreateIconFrame(CreateIcon("calendarAccent.png", 22), 1));
            var startLabel = new Label
            {
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            Grid.SetRow(startLabel, 1);
            Grid.SetColumn(startLabel, 1);
            startLabel.SetBinding(Label.TextProperty, new Binding("Track.starttime", converter: GetResourceConverter("DatetimeConverter")));
            grid.Children.Add(startLabel);

            var directionsFrame = CreateIconFrame(CreateIcon("directions.png", 32), 2);
            // The icon and the caption each get their own recognizer, both bound to the same
            // command, so tapping either one triggers the directions.
            directionsFrame.GestureRecognizers.Add(CreateDirectionsTap());
            grid.Children.Add(directionsFrame);

            var directionsTextFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
                Content = CreateMediumLabel("Driving Directions")
            };
            Grid.SetRow(directionsTextFrame, 2);
            Grid.SetColumn(directionsTextFrame, 1);
            directionsTextFrame.GestureRecognizers.Add(CreateDirectionsTap());
            grid.Children.Add(directionsTextFrame);

            grid.Children.Add(CreateIconFrame(CreateIcon("trailsSelected.png", 32), 3));
            grid.Children.Add(CreateStatRow(3, "Length: ", new Binding("Track.imperialLength", converter: GetResourceConverter("ImperialLengthConverter"))));

            grid.Children.Add(CreateIconFrame(CreateIcon("clockAccent.png", 24), 4));
            grid.Children.Add(CreateStatRow(4, "Time: ", new Binding("Track.Time", converter: GetResourceConverter("TimeSpanConverter"))));

            grid.Children.Add(CreateIconFrame(CreateIcon("speed.png", 24), 5));
            grid.Children.Add(CreateStatRow(5, "Average Speed: ", new Binding("Track.imperialPace")));

            grid.Children.Add(CreateIconFrame(CreateIcon("climb.png", 32), 6));
            grid.Children.Add(CreateStatRow(6, "Total Climb: ", new Binding("Track.imperialClimb")));

            grid.Children.Add(CreateIconFrame(CreateIcon("fall.png", 32), 7));
            grid.Children.Add(CreateStatRow(7, "Total Fall: ", new Binding("Track.imperialFall")));

            grid.Children.Add(CreateIconFrame(CreateIcon("high.png", 32), 8));
            grid.Children.Add(CreateStatRow(8, "Max Elevation: ", new Binding("Track.imperialMaxElevation")));

            grid.Children.Add(CreateIconFrame(CreateIcon("low.png", 32), 9));
            grid.Children.Add(CreateStatRow(9, "Min Elevation: ", new Binding("Track.imperialMinElevation")));

            // Unlike the centred icons above, this one is aligned to the top so it stays level
            // with the first line of notes that may span several lines.
            var notesIcon = new ContentView
            {
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0, 4, 4, 4),
                Content = CreateIcon("notes.png", 26)
            };
            Grid.SetRow(notesIcon, 10);
            grid.Children.Add(notesIcon);

            var notesLabel = new Label
            {
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            notesLabel.SetBinding(Label.TextProperty, "Track.notes");
            Grid.SetRow(notesLabel, 10);
            Grid.SetColumn(notesLabel, 1);
            grid.Children.Add(notesLabel);

            stack.Children.Add(grid);
            scrollView.Content = stack;
            return scrollView;
        }

        /// <summary>
        /// Rows 1 to 3 share the leftover height equally. The carousel in row 0 sizes to its
        /// content, and row 4 is sized by the chart's 100-unit height request.
        /// </summary>
        private View CreateProfileView(ChartView profileChart, SKCanvasView profileCanvas)
        {
            var profileGrid = new Grid();
            profileGrid.SetBinding(IsVisibleProperty, new Binding("ProfileEnabled", converter: GetResourceConverter("InverseBoolConverter")));

            var sectionGrid = new Grid { Padding = new Thickness(15) };
            sectionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            sectionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            sectionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            sectionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            sectionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            sectionGrid.Children.Add(CreateSectionCarousel(new DataTemplate(new ProfileSectionsTemplate { root = this }.LoadDataTemplate)));
            sectionGrid.Children.Add(CreateBoundWhiteLabel("Distance", 1));
            sectionGrid.Children.Add(CreateBoundWhiteLabel("Elevation", 2));
            sectionGrid.Children.Add(CreateBoundWhiteLabel("Slope", 3));

            var chartGrid = new Grid { HeightRequest = 100, BackgroundColor = Color.Accent };
            Grid.SetRow(chartGrid, 4);
            chartGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            Grid.SetRow(profileChart, 0);
            profileChart.SetBinding(ChartView.ChartProperty, "Chart");
            chartGrid.Children.Add(profileChart);

            // The canvas sits in the same cell as the chart and is added after it, so whatever it
            // paints appears over the chart. The touch effect on its parent grid gives the canvas
            // handler the finger positions.
            var touchGrid = new Grid();
            Grid.SetRow(touchGrid, 0);
            // With Capture set, touch events keep arriving at this effect after the finger moves
            // outside the grid.
            var touchEffect = new TouchTracking.Forms.TouchEffect { Capture = true };
            touchEffect.TouchAction += OnTouchEffectAction;
            touchGrid.Effects.Add(touchEffect);
            profileCanvas.PaintSurface += OnCanvasViewPaintSurface;
            touchGrid.Children.Add(profileCanvas);
            chartGrid.Children.Add(touchGrid);

            sectionGrid.Children.Add(chartGrid);
            profileGrid.Children.Add(sectionGrid);
            return profileGrid;
        }

        private static IValueConverter GetResourceConverter(string key)
        {
            // The cast throws if the resource under this key is not an IValueConverter.
            return (IValueConverter)Application.Current.Resources[key];
        }

        private static ToolbarItem CreateToolbarItem(string name, ToolbarItemOrder order, string commandPath)
        {
            // Primary items appear in the toolbar itself, while Secondary items go to the overflow
            // menu. All items share priority 0, so their order follows the order they are added.
            var item = new ToolbarItem { Name = name, Order = order, Priority = 0 };
            item.SetBinding(MenuItem.CommandProperty, commandPath);
            return item;
        }

        private static Button CreateTabButton(string tab, string enabledPath)
        {
            var button = new Button { Text = tab };
            button.SetBinding(Button.TextColorProperty, new Binding(enabledPath, converter: GetResourceConverter("BoolToAccentColorConverter")));
            button.SetBinding(Button.CommandProperty, "ChangeTabCommand");
            // The parameter is the same string as the visible caption, so ChangeTabCommand
            // receives "Details", "Amenities" or "Profile". Renaming a tab's caption therefore
            // changes the value the command receives.
            button.CommandParameter = tab;
            button.BackgroundColor = Color.Transparent;
            return button;
        }

        private static Image CreateIcon(string file, double height)
        {
            return new Image { Source = file, HeightRequest = height };
        }

        /// <summary>
        /// The frame is transparent and unpadded, and it is placed in column 0 because no column is
        /// set. The inner padding leaves no gap on the icon's left edge.
        /// </summary>
        private static Frame CreateIconFrame(Image icon, int row)
        {
            var frame = new Frame
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0)
            };
            Grid.SetRow(frame, row);
            var stack = new StackLayout { Orientation = StackOrientation.Vertical };
            stack.Children.Add(new ContentView { Padding = new Thickness(0, 4, 4, 4), Content = icon });
            frame.Content = stack;
            return frame;
        }

        private static TapGestureRecognizer CreateDirectionsTap()
        {
            // A new recognizer is created on each call, so each view gets its own instance rather
            // than sharing one.
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "TrailDirectionsCommand");
            return tap;
        }

        private static Label CreateMediumLabel(string text)
        {
            return new Label
            {
                Text = text,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
        }

        private static StackLayout CreateStatRow(int row, string caption, BindingBase valueBinding)
        {
            var stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(stack, row);
            Grid.SetColumn(stack, 1);
            stack.Children.Add(CreateMediumLabel(caption));
            // The label starts without text. The binding on the next line supplies the value,
            // while the caption label beside it stays fixed.
            var valueLabel = CreateMediumLabel(null);
            valueLabel.SetBinding(Label.TextProperty, valueBinding);
            stack.Children.Add(valueLabel);
            return stack;
        }

        private static Label CreateBoundWhiteLabel(string path, int row)
        {
            var label = new Label { TextColor = Color.White };
            Grid.SetRow(label, row);
            // The path is bound directly, so the view model property named Distance, Elevation or
            // Slope supplies the text.
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        /// <summary>
        /// The amenities and profile panels both use this method. Both carousels therefore read and
        /// write the same SelectedSection position and call the same SelectedSectionChanged
        /// command.
        /// </summary>
        private static CarouselViewControl CreateSectionCarousel(DataTemplate itemTemplate)
        {
            var carousel = new CarouselViewControl();
            carousel.SetValue(CarouselViewControl.OrientationProperty, CarouselViewOrientation.Horizontal);
            carousel.SetValue(CarouselViewControl.InterPageSpacingProperty, 5);
            carousel.SetBinding(CarouselViewControl.ItemsSourceProperty, "Track.Sections");
            carousel.SetBinding(CarouselViewControl.PositionProperty, "SelectedSection", BindingMode.TwoWay);
            carousel.SetBinding(CarouselViewControl.PositionSelectedCommandProperty, "SelectedSectionChanged");
            carousel.SetValue(CarouselViewControl.IndicatorsShapeProperty, IndicatorsShape.Circle);
            carousel.SetValue(CarouselViewControl.ShowIndicatorsProperty, true);
            carousel.SetValue(CarouselViewControl.CurrentPageIndicatorTintColorProperty, Color.Accent);
            // The 60-unit request is only a starting size, because FillAndExpand lets the carousel
            // grow into any free space.
            carousel.HeightRequest = 60;
            carousel.VerticalOptions = LayoutOptions.FillAndExpand;
            carousel.HorizontalOptions = LayoutOptions.FillAndExpand;
            carousel.SetValue(CarouselViewControl.ItemTemplateProperty, itemTemplate);
            return carousel;
        }
    }
}
