/*
 * Builds the trail detail page in code: a map above a lower area where tab buttons send
 * ChangeTabCommand, and three stacked panels (details, amenities carousel, elevation profile) show
 * or hide through visibility bindings.
 */
using System;
using Xamarin.Forms;
using CarouselViewControl = CarouselView.FormsPlugin.Abstractions.CarouselViewControl;
using CarouselViewOrientation = CarouselView.FormsPlugin.Abstractions.CarouselViewOrientation;
using IndicatorsShape = CarouselView.FormsPlugin.Abstractions.IndicatorsShape;

namespace NordaVio.Mobile.Views
{
    public partial class TrailDetailView : ContentPage
    {
        TrailDetailView TrailDetailPage;
        Mapsui.UI.Forms.MapControl myMap;
        Grid AmenitiesGrid;
        Microcharts.Forms.ChartView chartView;
        /// <summary>
        /// Sits over chartView in the same cell, is painted by OnCanvasViewPaintSurface, and has a
        /// capturing touch effect whose events go to OnTouchEffectAction.
        /// </summary>
        SkiaSharp.Views.Forms.SKCanvasView canvasView;

        void InitializeComponent()
        {
            IValueConverter Resource(string key) => (IValueConverter)Application.Current.Resources[key];

            double mediumFont = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

            View IconView(string source) => new ContentView
            {
                Padding = new Thickness(0, 4, 4, 4),
                Content = new Image { Source = source, HeightRequest = 32 }
            };

            Label TextLabel(string text) => new Label
            {
                Text = text,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = mediumFont
            };

            Label BoundLabel(string path, IValueConverter converter = null)
            {
                var label = TextLabel(null);
                label.SetBinding(Label.TextProperty, new Binding(path, converter: converter));
                return label;
            }

            Frame DetailFrame(View content, string command = null)
            {
                var frame = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0),
                    Content = content
                };
                if (command != null)
                {
                    var tap = new TapGestureRecognizer();
                    tap.SetBinding(TapGestureRecognizer.CommandProperty, command);
                    frame.GestureRecognizers.Add(tap);
                }
                return frame;
            }

            Button TabButton(string tab, string enabledPath)
            {
                var button = new Button { Text = tab, CommandParameter = tab, BackgroundColor = Color.Transparent };
                button.SetBinding(Button.TextColorProperty, new Binding(enabledPath, converter: Resource("BoolToAccentColorConverter")));
                button.SetBinding(Button.CommandProperty, "ChangeTabCommand");
                return button;
            }

            CarouselViewControl SectionCarousel(Func<object> loadTemplate)
            {
                var carousel = new CarouselViewControl
                {
                    HeightRequest = 60,
                    Orientation = CarouselViewOrientation.Horizontal,
                    InterPageSpacing = 5,
                    IndicatorsShape = IndicatorsShape.Circle,
                    ShowIndicators = true,
                    CurrentPageIndicatorTintColor = Color.Accent,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ItemTemplate = new DataTemplate(loadTemplate)
                };
                carousel.SetBinding(CarouselViewControl.ItemsSourceProperty, "Trail.Sections");
                carousel.SetBinding(CarouselViewControl.PositionProperty, new Binding("SelectedSection", BindingMode.TwoWay));
                carousel.SetBinding(CarouselViewControl.PositionSelectedCommandProperty, "SelectedSectionChanged");
                return carousel;
            }

            TrailDetailPage = this;
            if (StyleId == null)
                StyleId = "TrailDetailPage";

            BackgroundColor = Color.Black;
            this.SetBinding(TitleProperty, "Title");

            var shareItem = new ToolbarItem { Text = "Share", Order = ToolbarItemOrder.Primary, Priority = 0 };
            shareItem.SetBinding(MenuItem.CommandProperty, "ShareCommand");
            ToolbarItems.Add(shareItem);

            var baseMapsItem = new ToolbarItem { Text = "Base Maps", Order = ToolbarItemOrder.Secondary, Priority = 0 };
            baseMapsItem.SetBinding(MenuItem.CommandProperty, "ChangeBasemapCommand");
            ToolbarItems.Add(baseMapsItem);

            var mainGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(4, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(6, GridUnitType.Star) }
                }
            };

            myMap = new Mapsui.UI.Forms.MapControl { StyleId = "myMap" };
            mainGrid.Children.Add(myMap);
            mainGrid.Children.Add(new Image { Source = "list_background.png", Aspect = Aspect.AspectFill }, 0, 1);
            mainGrid.Children.Add(new Grid { BackgroundColor = Color.Black, Opacity = 0.5 }, 0, 1);

            var lowerGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            // Tab bar
            var tabs = new StackLayout { Orientation = StackOrientation.Horizontal };
            tabs.Children.Add(TabButton("Details", "DetailsEnabled"));
            tabs.Children.Add(TabButton("Amenities", "AmenitiesEnabled"));
            tabs.Children.Add(TabButton("Profile", "ProfileEnabled"));

            var tabGrid = new Grid();
            tabGrid.Children.Add(new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = tabs });
            lowerGrid.Children.Add(tabGrid);

            var contentGrid = new Grid();

            // Details tab
            var detailsScroll = new ScrollView();
            detailsScroll.SetBinding(IsVisibleProperty, new Binding("DetailsEnabled", converter: Resource("InverseBoolConverter")));

            var detailsStack = new StackLayout { Spacing = 20, Padding = new Thickness(15) };

            var nameLabel = new Label { TextColor = Color.Accent, FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) };
            nameLabel.SetBinding(Label.TextProperty, "Trail.name");
            detailsStack.Children.Add(nameLabel);

            var locationLabel = new Label { TextColor = Color.White, FontSize = mediumFont };
            locationLabel.SetBinding(Label.TextProperty, "Trail.location");
            detailsStack.Children.Add(locationLabel);

            var detailsGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            for (int i = 0; i < 10; i++)
                detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            void AddStat(int row, string image, string caption, string path, IValueConverter converter = null)
            {
                detailsGrid.Children.Add(DetailFrame(new StackLayout { Orientation = StackOrientation.Vertical, Children = { IconView(image) } }), 0, row);
                detailsGrid.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Children = { TextLabel(caption), BoundLabel(path, converter) }
                }, 1, row);
            }

            detailsGrid.Children.Add(DetailFrame(new StackLayout { Orientation = StackOrientation.Vertical, Children = { IconView("directions.png") } }, "TrailDirectionsCommand"), 0, 0);
            detailsGrid.Children.Add(DetailFrame(TextLabel("Driving Directions"), "TrailDirectionsCommand"), 1, 0);

            detailsGrid.Children.Add(DetailFrame(IconView("trackSelected.png"), "TrackTrailCommand"), 0, 1);
            detailsGrid.Children.Add(DetailFrame(TextLabel("Track Trail"), "TrackTrailCommand"), 1, 1);

            var addFavoriteIcon = DetailFrame(IconView("favoriteSelected.png"), "FavoriteTrailCommand");
            addFavoriteIcon.SetBinding(IsVisibleProperty, new Binding("IsFavorited", converter: Resource("InverseBoolConverter")));
            detailsGrid.Children.Add(addFavoriteIcon, 0, 2);

            var removeFavoriteIcon = DetailFrame(IconView("favoritedSelected.png"), "FavoriteTrailCommand");
            removeFavoriteIcon.SetBinding(IsVisibleProperty, "IsFavorited");
            detailsGrid.Children.Add(removeFavoriteIcon, 0, 2);

            var addFavoriteText = DetailFrame(TextLabel("Add to Favorites"), "FavoriteTrailCommand");
            addFavoriteText.SetBinding(IsVisibleProperty, new Binding("IsFavorited", converter: Resource("InverseBoolConverter")));
            detailsGrid.Children.Add(addFavoriteText, 1, 2);

            var removeFavoriteText = DetailFrame(TextLabel("Remove from Favorites"), "FavoriteTrailCommand");
            removeFavoriteText.SetBinding(IsVisibleProperty, "IsFavorited");
            detailsGrid.Children.Add(removeFavoriteText, 1, 2);

            var busyIndicator = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            detailsGrid.Children.Add(busyIndicator, 0, 2, 2, 3);

            AddStat(3, "trailsSelected.png", "Length: ", "Trail.imperialLength");
            AddStat(4, "climb.png", "Total Climb: ", "Trail.imperialClimb");
            AddStat(5, "fall.png", "Total Fall: ", "Trail.imperialFall");
            AddStat(6, "high.png", "Max Elevation: ", "Trail.imperialMaxElevation");
            AddStat(7, "low.png", "Min Elevation: ", "Trail.imperialMinElevation");
            AddStat(8, "loop.png", "Loop: ", "Trail.loop", Resource("BoolToYesNoConverter"));

            var tagsStack = new StackLayout { Children = { BoundLabel("Trail.tags", Resource("TagsConverter")) } };
            detailsGrid.Children.Add(tagsStack, 0, 2, 9, 10);

            detailsStack.Children.Add(detailsGrid);
            detailsScroll.Content = detailsStack;
            contentGrid.Children.Add(detailsScroll);

            // Amenities tab
            AmenitiesGrid = new Grid { StyleId = "AmenitiesGrid", Padding = new Thickness(15) };
            AmenitiesGrid.SetBinding(IsVisibleProperty, new Binding("AmenitiesEnabled", converter: Resource("InverseBoolConverter")));
            var amenitiesCarousel = SectionCarousel(new AmenitySectionTemplate { root = this }.LoadDataTemplate);
            AmenitiesGrid.Children.Add(new StackLayout { Spacing = 20, Padding = new Thickness(0), Children = { amenitiesCarousel } });
            contentGrid.Children.Add(AmenitiesGrid);

            // Profile tab
            var profileGrid = new Grid();
            profileGrid.SetBinding(IsVisibleProperty, new Binding("ProfileEnabled", converter: Resource("InverseBoolConverter")));

            var profileLayout = new Grid
            {
                Padding = new Thickness(15),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            profileLayout.Children.Add(SectionCarousel(new ProfileSectionTemplate { root = this }.LoadDataTemplate));

            var distanceLabel = new Label { TextColor = Color.White };
            distanceLabel.SetBinding(Label.TextProperty, "Distance");
            profileLayout.Children.Add(distanceLabel, 0, 1);

            var elevationLabel = new Label { TextColor = Color.White };
            elevationLabel.SetBinding(Label.TextProperty, "Elevation");
            profileLayout.Children.Add(elevationLabel, 0, 2);

            var slopeLabel = new Label { TextColor = Color.White };
            slopeLabel.SetBinding(Label.TextProperty, "Slope");
            profileLayout.Children.Add(slopeLabel, 0, 3);

            var chartGrid = new Grid
            {
                HeightRequest = 100,
                BackgroundColor = Color.Accent,
                RowDefinitions = { new RowDefinition { Height = GridLength.Star } }
            };

            chartView = new Microcharts.Forms.ChartView { StyleId = "chartView", HorizontalOptions = LayoutOptions.FillAndExpand };
            chartView.SetBinding(Microcharts.Forms.ChartView.ChartProperty, "Chart");
            chartGrid.Children.Add(chartView, 0, 0);

            var touchGrid = new Grid();
            var touchEffect = new TouchTracking.Forms.TouchEffect { Capture = true };
            touchEffect.TouchAction += OnTouchEffectAction;
            touchGrid.Effects.Add(touchEffect);

            canvasView = new SkiaSharp.Views.Forms.SKCanvasView { StyleId = "canvasView" };
            canvasView.PaintSurface += OnCanvasViewPaintSurface;
            touchGrid.Children.Add(canvasView);
            chartGrid.Children.Add(touchGrid, 0, 0);

            profileLayout.Children.Add(chartGrid, 0, 4);
            profileGrid.Children.Add(profileLayout);
            contentGrid.Children.Add(profileGrid);

            lowerGrid.Children.Add(contentGrid, 0, 1);
            mainGrid.Children.Add(lowerGrid, 0, 1);

            Content = mainGrid;
        }
    }
}
