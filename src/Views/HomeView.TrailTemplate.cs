/*
 * Builds one trail tile as a bare grid rather than a cell. It draws a background image, then a
 * half-transparent black shade, then the name, location and four stats stacked on top. Tapping the
 * tile runs the TrailTappedCommand from BrowseTrailsView's binding context, with the tapped item
 * as the parameter. The two static helpers create the icon and stat-label pairs that fill the
 * eight-column stats grid.
 */
using Xamarin.Forms;

using NordaVio.Mobile.ViewModels;
using NordaVio.Mobile.Models;
using Mapsui.Projection;
using Mapsui.Geometries;
using NordaVio.Mobile.Services;
using MB = NordaVio.Mobile.Behaviors;
using NordaVio.Mobile.Views;

namespace NordaVio.Mobile.Views
{
    public partial class HomeView : ContentPage
    {
        private object LoadTrailTemplate()
        {
            var trailGrid = new Grid();

            var tapGesture = new TapGestureRecognizer();
            // The command is read from BrowseTrailsView's BindingContext rather than from the
            // item, so one command serves every tile.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.TrailTappedCommand", source: BrowseTrailsView));
            // The path "." passes the tile's own binding context, the trail item, as the command
            // parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            trailGrid.GestureRecognizers.Add(tapGesture);

            trailGrid.Children.Add(new Grid
            {
                Children =
                {
                    new Image { Source = "list_background.png", Aspect = Aspect.AspectFill }
                }
            });

            // With no rows defined, the shade covers the whole tile rather than a bottom band.
            // Because it is added before the stack, it draws beneath the text.
            trailGrid.Children.Add(new Grid { BackgroundColor = Color.Black, Opacity = 0.5 });

            var nameLabel = new Label { TextColor = Color.White, FontSize = 16 };
            nameLabel.SetBinding(Label.TextProperty, "name");
            nameLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");

            var locationLabel = new Label { TextColor = Color.White, FontSize = 13 };
            locationLabel.SetBinding(Label.TextProperty, "location");
            locationLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");

            var statsGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            statsGrid.Children.Add(CreateTrailIcon("length.png", 0));
            statsGrid.Children.Add(CreateTrailStatLabel("imperialLength", 1, null));
            statsGrid.Children.Add(CreateTrailIcon("climb.png", 2));
            statsGrid.Children.Add(CreateTrailStatLabel("imperialClimb", 3, null));
            statsGrid.Children.Add(CreateTrailIcon("fall.png", 4));
            statsGrid.Children.Add(CreateTrailStatLabel("imperialFall", 5, null));
            statsGrid.Children.Add(CreateTrailIcon("loop.png", 6));
            // Only the loop label gets a converter. The others pass null and bind the raw value.
            statsGrid.Children.Add(CreateTrailStatLabel("loop", 7, FindConverter("BoolToYesNoConverter")));

            trailGrid.Children.Add(new StackLayout
            {
                Margin = new Thickness(5, 0, 0, 0),
                Orientation = StackOrientation.Vertical,
                Children = { nameLabel, locationLabel, statsGrid }
            });

            return trailGrid;
        }

        /// <summary>
        /// Wraps a 20-wide image in 10 padding on the left and right, so each auto icon column
        /// comes to about 40 wide, and places it in the given column.
        /// </summary>
        private static View CreateTrailIcon(string source, int column)
        {
            var iconView = new ContentView
            {
                Padding = new Thickness(10, 20, 10, 20),
                Content = new Image { Source = source, WidthRequest = 20 }
            };
            Grid.SetColumn(iconView, column);
            return iconView;
        }

        private static Label CreateTrailStatLabel(string path, int column, IValueConverter converter)
        {
            var statLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 13
            };
            Grid.SetColumn(statLabel, column);
            // The path binds against the tile's item, and a null converter leaves the value
            // unconverted.
            statLabel.SetBinding(Label.TextProperty, path, converter: converter);
            statLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
            return statLabel;
        }
    }
}
