/*
 * Assigns a list view's item template that builds each trail row in code: a grid whose children
 * all share one cell, drawn as background image, bound trail picture, then a half-transparent
 * details band at the bottom. The DataTemplate factory runs each time the list creates a cell, so
 * every row gets fresh controls and fresh converter lookups. Row height is bound to the list's
 * Width through a converter, so rows resize with the list. Text comes from bindings on the item's
 * name, location, imperialLength, imperialClimb, imperialFall and loop values.
 */
using System;
using NordaVio.Mobile.Services;
using NordaVio.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NordaVio.Mobile.Views
{
    public partial class HomeView : ContentPage
    {
        /// <summary>
        /// The trail row of a list: picture, name, location, length, climb, fall and loop.
        /// </summary>
        void SetTrailRowTemplate(ListView listView)
        {
            // The lambda is the cell factory, so nothing inside it runs until the list asks for a
            // cell, and the converters are looked up at that time.
            listView.ItemTemplate = new DataTemplate(() =>
            {
                var cell = new ViewCell();

                var parentGrid = new Grid();
                parentGrid.StyleId = "ParentGrid";
                var parentRow = new RowDefinition();
                // The binding source is the list view itself rather than the row's item, so the
                // height follows the list's Width, and the converter turns that width into the row
                // height.
                parentRow.SetBinding(RowDefinition.HeightProperty, new Binding("Width", source: listView, converter: FindConverter("ListviewWidthConverter")));
                parentGrid.RowDefinitions.Add(parentRow);
                parentGrid.Padding = new Thickness(0);

                //Background image
                var backgroundImageGrid = new Grid();
                backgroundImageGrid.BackgroundColor = Color.Red;
                var backgroundImage = new Image
                {
                    Source = "list_background.png",
                    Aspect = Aspect.AspectFill
                };
                backgroundImageGrid.Children.Add(backgroundImage);
                // Every child of parentGrid lands in its single row and column, so each later
                // child draws on top of the earlier ones.
                parentGrid.Children.Add(backgroundImageGrid);

                //Trail image
                var trailImage = new Image();
                // The picture is bound to the item's id, and the ImageConverter maps that id to
                // the image source for each trail.
                trailImage.SetBinding(Image.SourceProperty, new Binding("id", converter: FindConverter("ImageConverter")));
                var trailImageView = new ContentView
                {
                    Content = trailImage,
                };

                parentGrid.Children.Add(trailImageView);

                //Trail data grid
                var overlayGrid = new Grid();
                // The first row takes up the spare height, which leaves row 1 sized to its content
                // at the bottom edge.
                overlayGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                overlayGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The shade and the details share row 1. The shade is added first so it sits
                // behind the text, and because the labels are not its children, its opacity does
                // not fade them.
                var shadeGrid = new Grid
                {
                    BackgroundColor = Color.Black,
                    Opacity = 0.5,
                };
                Grid.SetRow(shadeGrid, 1);
                overlayGrid.Children.Add(shadeGrid);

                var detailsGrid = new Grid();
                Grid.SetRow(detailsGrid, 1);

                var statsGrid = new Grid();

                var detailsStack = new StackLayout
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    Orientation = StackOrientation.Vertical
                };

                //Trail name
                var nameLabel = new Label
                {
                    TextColor = Color.White,
                    FontSize = 16,
                };
                // Plain string paths bind against the cell's binding context, which is the row's
                // item.
                nameLabel.SetBinding(Label.TextProperty, "name");
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                detailsStack.Children.Add(nameLabel);

                var locationLabel = new Label
                {
                    TextColor = Color.White,
                    FontSize = 13,
                };
                locationLabel.SetBinding(Label.TextProperty, "location");
                locationLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                detailsStack.Children.Add(locationLabel);

                // Four auto/star pairs: the icons take their natural width in the even columns,
                // and the four value labels split the remaining width equally in the odd columns.
                statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var lengthContainer = new ContentView
                {
                    Padding = new Thickness(10, 20, 10, 20),
                    Content = new Image
                    {
                        Source = "length.png",
                        WidthRequest = 20
                    }
                };
                // No column is set here, so the length icon stays in column 0 by default.
                statsGrid.Children.Add(lengthContainer);

                var lengthText = new Label
                {
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 13
                };
                Grid.SetColumn(lengthText, 1);
                lengthText.SetBinding(Label.TextProperty, "imperialLength");
                lengthText.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                statsGrid.Children.Add(lengthText);

                // Each icon sits in a padded ContentView. The 10 left and 10 right padding plus
                // the 20-wide image make each icon column about 40 wide.
                var climbContainer = new ContentView
                {
                    Padding = new Thickness(10, 20, 10, 20),
                    Content = new Image
                    {
                        Source = "climb.png",
                        WidthRequest = 20
                    }
                };
                Grid.SetColumn(climbContainer, 2);
                statsGrid.Children.Add(climbContainer);

                var climbValue = new Label
                {
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 13
                };
                Grid.SetColumn(climbValue, 3);
                climbValue.SetBinding(Label.TextProperty, "imperialClimb");
                climbValue.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                statsGrid.Children.Add(climbValue);

                var fallContainer = new ContentView
                {
                    Padding = new Thickness(10, 20, 10, 20),
                    Content = new Image
                    {
                        Source = "fall.png",
                        WidthRequest = 20
                    }
                };
                Grid.SetColumn(fallContainer, 4);
                statsGrid.Children.Add(fallContainer);

                var fallValue = new Label
                {
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 13
                };
                Grid.SetColumn(fallValue, 5);
                fallValue.SetBinding(Label.TextProperty, "imperialFall");
                fallValue.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                statsGrid.Children.Add(fallValue);

                var loopContainer = new ContentView
                {
                    Padding = new Thickness(10, 20, 10, 20),
                    Content = new Image
                    {
                        Source = "loop.png",
                        WidthRequest = 20
                    }
                };
                Grid.SetColumn(loopContainer, 6);
                statsGrid.Children.Add(loopContainer);

                var loopValue = new Label
                {
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 13
                };
                Grid.SetColumn(loopValue, 7);
                // Only the loop value goes through a converter, the one found under
                // BoolToYesNoConverter, which turns the item's loop value into its text.
                loopValue.SetBinding(Label.TextProperty, new Binding("loop", converter: FindConverter("BoolToYesNoConverter")));
                loopValue.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                statsGrid.Children.Add(loopValue);

                detailsStack.Children.Add(statsGrid);

                detailsGrid.Children.Add(detailsStack);

                overlayGrid.Children.Add(detailsGrid);

                parentGrid.Children.Add(overlayGrid);

                // The finished grid becomes the cell's only view, and the list displays the cell
                // returned here.
                cell.View = parentGrid;

                return cell;
            });
        }
    }
}
