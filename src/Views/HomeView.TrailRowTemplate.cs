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
            listView.ItemTemplate = new DataTemplate(() =>
            {
                var cell = new ViewCell();

                var parentGrid = new Grid();
                parentGrid.StyleId = "ParentGrid";
                var parentRow = new RowDefinition();
                parentRow.SetBinding(RowDefinition.HeightProperty, new Binding("Width", source: listView, converter: FindConverter("ListviewWidthConverter")));
                parentGrid.RowDefinitions.Add(parentRow);
                parentGrid.Padding = new Thickness(0);

                //Background image
                var backgroundImageGrid = new Grid();
                backgroundImageGrid.BackgroundColor = Color.Red;
                var backgroundImage = new Image
                {
                    Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("list_background.png"),
                    Aspect = Aspect.AspectFill
                };
                backgroundImageGrid.Children.Add(backgroundImage);
                parentGrid.Children.Add(backgroundImageGrid);

                //App image grid
                var mainAppImage = new Image();
                mainAppImage.SetBinding(Image.SourceProperty, new Binding("id", converter: FindConverter("ImageConverter")));
                var activityImageGrid = new ContentView
                {
                    Content = mainAppImage,
                };

                parentGrid.Children.Add(activityImageGrid);

                //app data grid
                var appDataGrid = new Grid();
                appDataGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                appDataGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto") });
                var overlayGrid = new Grid
                {
                    BackgroundColor = Color.Black,
                    Opacity = 0.5,
                };
                Grid.SetRow(overlayGrid, 1);
                appDataGrid.Children.Add(overlayGrid);

                var dataRowGrid = new Grid();
                Grid.SetRow(dataRowGrid, 1);

                var appDataGrid2 = new Grid();

                var mainDataStack = new StackLayout
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    Orientation = StackOrientation.Vertical
                };

                //Activity name
                var appUsername = new Label
                {
                    TextColor = Color.White,
                    FontSize = 16,
                };
                appUsername.SetBinding(Label.TextProperty, "name");
                appUsername.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                mainDataStack.Children.Add(appUsername);

                var appDate = new Label
                {
                    TextColor = Color.White,
                    FontSize = 13,
                };
                appDate.SetBinding(Label.TextProperty, "location");
                appDate.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                mainDataStack.Children.Add(appDate);

                appDataGrid2.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                appDataGrid2.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                appDataGrid2.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                appDataGrid2.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                appDataGrid2.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                appDataGrid2.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                appDataGrid2.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                appDataGrid2.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });

                var lengthContainer = new ContentView
                {
                    Padding = new Thickness(10, 20, 10, 20),
                    Content = new Image
                    {
                        Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("length.png"),
                        WidthRequest = 20
                    }
                };
                appDataGrid2.Children.Add(lengthContainer);

                var lengthText = new Label
                {
                    TextColor = Color.White,
                    VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center"),
                    FontSize = 13
                };
                Grid.SetColumn(lengthText, 1);
                lengthText.SetBinding(Label.TextProperty, "imperialLength");
                lengthText.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                appDataGrid2.Children.Add(lengthText);

                var climbContainer = new ContentView
                {
                    Padding = new Thickness(10, 20, 10, 20),
                    Content = new Image
                    {
                        Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("climb.png"),
                        WidthRequest = 20
                    }
                };
                Grid.SetColumn(climbContainer, 2);
                appDataGrid2.Children.Add(climbContainer);

                var climbValue = new Label
                {
                    TextColor = Color.White,
                    VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center"),
                    FontSize = 13
                };
                Grid.SetColumn(climbValue, 3);
                climbValue.SetBinding(Label.TextProperty, "imperialClimb");
                climbValue.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                appDataGrid2.Children.Add(climbValue);

                var fallContainer = new ContentView
                {
                    Padding = new Thickness(10, 20, 10, 20),
                    Content = new Image
                    {
                        Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("fall.png"),
                        WidthRequest = 20
                    }
                };
                Grid.SetColumn(fallContainer, 4);
                appDataGrid2.Children.Add(fallContainer);

                var fallValue = new Label
                {
                    TextColor = Color.White,
                    VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center"),
                    FontSize = 13
                };
                Grid.SetColumn(fallValue, 5);
                fallValue.SetBinding(Label.TextProperty, "imperialFall");
                fallValue.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                appDataGrid2.Children.Add(fallValue);

                var loopContainer = new ContentView
                {
                    Padding = new Thickness(10, 20, 10, 20),
                    Content = new Image
                    {
                        Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("loop.png"),
                        WidthRequest = 20
                    }
                };
                Grid.SetColumn(loopContainer, 6);
                appDataGrid2.Children.Add(loopContainer);

                var loopValue = new Label
                {
                    TextColor = Color.White,
                    VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center"),
                    FontSize = 13
                };
                Grid.SetColumn(loopValue, 7);
                loopValue.SetBinding(Label.TextProperty, new Binding("loop", converter: FindConverter("BoolToYesNoConverter")));
                loopValue.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                appDataGrid2.Children.Add(loopValue);

                mainDataStack.Children.Add(appDataGrid2);

                dataRowGrid.Children.Add(mainDataStack);

                appDataGrid.Children.Add(dataRowGrid);

                parentGrid.Children.Add(appDataGrid);

                cell.View = parentGrid;

                return cell;
            });
        }
    }
}
