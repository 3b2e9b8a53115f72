/*
 * Builds in code the list cell for activity items on the home page. CreateActivityItemTemplate
 * wraps CreateActivityCell in a DataTemplate, and each cell stacks a title row, a start-date row
 * and a grid of four icon and value pairs. Every value binds by path to the row's item, with
 * converters looked up by key through FindConverter.
 */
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
using NordaVio.Mobile.ViewModels;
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

        #region Activity list item template

        DataTemplate CreateActivityItemTemplate()
        {
            // Passing the factory rather than a built cell makes the list call CreateActivityCell
            // for each cell it creates, so no views are shared between rows.
            return new DataTemplate(CreateActivityCell);
        }

        /// <summary>
        /// The bound item is expected to expose activity, name, starttime, imperialLength,
        /// imperialClimb, imperialFall and Time.
        /// </summary>
        ViewCell CreateActivityCell()
        {
            // activity type and name
            var activityImage = new Image { HeightRequest = 32 };
            // If no ActivityConverter resource is found, FindConverter returns null and this
            // binding runs without a converter.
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
            // Builds eight columns in four Auto and Star pairs. Icons go in the auto-sized columns
            // 0, 2, 4 and 6, and each value fills the star column after its icon, so the four
            // values split the leftover width equally.
            for (int column = 0; column < 4; column++)
            {
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            // Children.Add takes the column, then the row, and all eight views share row 0.
            detailGrid.Children.Add(CreateDetailIcon("length.png"), 0, 0);
            detailGrid.Children.Add(CreateDetailLabel("imperialLength", FindConverter("ImperialLengthConverter")), 1, 0);
            detailGrid.Children.Add(CreateDetailIcon("climb.png"), 2, 0);
            // Climb and fall bind without a converter, so each shows its value's plain string
            // form.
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
            // The style is applied as a dynamic resource, so it follows resource changes. FontSize
            // 13 is set directly, and a local value wins over the style's setter.
            label.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
            label.FontSize = 13;

            return label;
        }

        /// <summary>
        /// Page resources are checked before application resources, so a page entry shadows an
        /// application entry with the same key. A missing key, or a value that the as cast cannot
        /// turn into an IValueConverter, gives null.
        /// </summary>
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
    }
}
