/*
 * Builds the list cell for one amenity on the trail detail page: the description, the distance
 * along the trail and the offset in three rows on the left, with a directions button on the right
 * spanning them. All text is kept to one line, and each label is set up inline. A search of the
 * parent values for an element named TrailDetailPage supplies the binding context for the button's
 * AmenityDirectionsCommand, while the row's own amenity becomes the command parameter.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NordaVio.Mobile.Views
{
    public partial class TrailDetailView : ContentPage
    {
        private sealed partial class AmenityListTemplate
        {
            internal sealed partial class AmenityCellTemplate
            {
                internal object LoadDataTemplate()
                {
                    var cell = new ViewCell();
                    var nameScope = new NameScope();
                    // A fresh name scope per cell lets each row register its own Item grid, which
                    // the directions parameter binding reads later.
                    NameScope.SetNameScope(cell, nameScope);

                    var item = new Grid();
                    ((INameScope)nameScope).RegisterName("Item", item);
                    if (item.StyleId == null)
                    {
                        item.StyleId = "Item";
                    }

                    // The three auto rows size to their labels. In the columns, the star column
                    // gives the text whatever width the auto directions column leaves.
                    item.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto
                    });
                    item.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto
                    });
                    item.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto
                    });
                    item.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = GridLength.Star
                    });
                    item.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = GridLength.Auto
                    });

                    var descriptionLabel = new Label();
                    Grid.SetRow(descriptionLabel, 0);
                    descriptionLabel.SetBinding(Label.TextProperty, "description");
                    // NoWrap keeps a long description on a single line instead of letting the row
                    // grow taller.
                    descriptionLabel.LineBreakMode = LineBreakMode.NoWrap;
                    descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                    descriptionLabel.TextColor = Color.Accent;
                    // Medium is looked up for Label in general, so the description's size differs
                    // from the fixed 16 of the other labels.
                    descriptionLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                    item.Children.Add(descriptionLabel);

                    var stationRow = new StackLayout { Orientation = StackOrientation.Horizontal };
                    Grid.SetRow(stationRow, 1);

                    // The caption and its value share a horizontal stack, so the bound station
                    // text follows directly after the caption.
                    var stationCaption = new Label
                    {
                        Text = "At distance: ",
                        LineBreakMode = LineBreakMode.NoWrap,
                        TextColor = Color.White
                    };
                    stationCaption.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                    stationCaption.FontSize = 16.0;
                    stationRow.Children.Add(stationCaption);

                    var stationLabel = new Label();
                    stationLabel.SetBinding(Label.TextProperty, "station");
                    stationLabel.LineBreakMode = LineBreakMode.NoWrap;
                    stationLabel.TextColor = Color.White;
                    stationLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                    stationLabel.FontSize = 16.0;
                    stationRow.Children.Add(stationLabel);
                    item.Children.Add(stationRow);

                    var offsetRow = new StackLayout { Orientation = StackOrientation.Horizontal };
                    Grid.SetRow(offsetRow, 2);

                    var offsetCaption = new Label
                    {
                        Text = "Offset Distance: ",
                        LineBreakMode = LineBreakMode.NoWrap,
                        TextColor = Color.White
                    };
                    offsetCaption.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                    offsetCaption.FontSize = 16.0;
                    offsetRow.Children.Add(offsetCaption);

                    var offsetLabel = new Label();
                    offsetLabel.SetBinding(Label.TextProperty, "offset");
                    offsetLabel.LineBreakMode = LineBreakMode.NoWrap;
                    offsetLabel.TextColor = Color.White;
                    offsetLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                    offsetLabel.FontSize = 16.0;
                    offsetRow.Children.Add(offsetLabel);
                    item.Children.Add(offsetRow);

                    var directionsFrame = new Frame
                    {
                        BackgroundColor = Color.Transparent,
                        VerticalOptions = LayoutOptions.Center,
                        Padding = new Thickness(0.0, 0.0, 4.0, 0.0)
                    };
                    Grid.SetColumn(directionsFrame, 1);
                    // Because the button spans the three rows and is centered vertically, it stays
                    // beside the middle of the text block.
                    Grid.SetRowSpan(directionsFrame, 3);

                    // Walks the parent values in order and stops at the first name scope that
                    // knows TrailDetailPage. The page variable stays null when none does.
                    object page = null;
                    foreach (var parent in parentValues)
                    {
                        if (parent is BindableObject bindable && NameScope.GetNameScope(bindable) is INameScope scope)
                        {
                            page = scope.FindByName("TrailDetailPage");
                            if (page != null)
                            {
                                break;
                            }
                        }
                    }

                    var directionsTap = new TapGestureRecognizer();
                    // The command path resolves against the recognizer's own BindingContext, which
                    // the next line binds to the page's context. The command therefore comes from
                    // the page, not from the amenity.
                    directionsTap.SetBinding(TapGestureRecognizer.CommandProperty, "AmenityDirectionsCommand");
                    directionsTap.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: page));
                    // The item grid's BindingContext is the row's amenity, which is passed as the
                    // command parameter.
                    directionsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("BindingContext", source: item));
                    directionsFrame.GestureRecognizers.Add(directionsTap);

                    var directionsStack = new StackLayout { Orientation = StackOrientation.Vertical };
                    var iconHolder = new ContentView { Padding = new Thickness(0.0, 4.0, 4.0, 4.0) };
                    // The icon is 32 high, and its holder adds 4 of padding above and below, so
                    // the button needs about 40 of height.
                    var directionsIcon = new Image
                    {
                        Source = "directions.png",
                        HeightRequest = 32.0
                    };
                    iconHolder.Content = directionsIcon;
                    directionsStack.Children.Add(iconHolder);
                    directionsFrame.Content = directionsStack;
                    item.Children.Add(directionsFrame);

                    // The grid becomes the cell's view, and the cell returned here is the one the
                    // list displays.
                    cell.View = item;
                    return cell;
                }
            }
        }
    }
}
