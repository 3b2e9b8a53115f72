/*
 * Builds the list cell for one amenity: three stacked text rows on the left for the description,
 * the distance along the track and the offset, with a directions button on the right spanning all
 * three. The cell has its own name scope, which holds its grid as Item. Tapping the button runs
 * AmenityDirectionsCommand from the binding context of the element named TrackDetailPage, which
 * FindReference locates among the parent values, and passes the amenity as the parameter.
 * CreateDetailLabel gives the caption and value labels their shared look.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NordaVio.Mobile.Views
{
    public partial class TrackDetailView : ContentPage
    {
        private sealed partial class AmenityListTemplate
        {
            internal sealed partial class AmenityCellTemplate
            {
                internal object LoadDataTemplate()
                {
                    Grid item = new Grid();
                    ViewCell cell = new ViewCell();
                    NameScope nameScope = new NameScope();
                    NameScope.SetNameScope(cell, nameScope);
                    ((INameScope)nameScope).RegisterName("Item", item);
                    if (item.StyleId == null)
                    {
                        item.StyleId = "Item";
                    }
                    // The three auto rows size to their text. The star column takes whatever width
                    // is left after the auto column holds the directions icon.
                    item.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    item.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    item.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    item.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    item.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                    Label descriptionLabel = new Label();
                    Grid.SetRow(descriptionLabel, 0);
                    descriptionLabel.SetBinding(Label.TextProperty, "description");
                    descriptionLabel.LineBreakMode = LineBreakMode.WordWrap;
                    descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                    descriptionLabel.TextColor = Color.Accent;
                    // The description is sized from the platform's Medium named size, while the
                    // detail labels use a fixed 16.
                    descriptionLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, descriptionLabel);
                    item.Children.Add(descriptionLabel);

                    StackLayout stationLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                    Grid.SetRow(stationLayout, 1);
                    Label stationCaption = CreateDetailLabel();
                    // The caption and its bound value share a horizontal stack, so the value
                    // follows directly after the caption text.
                    stationCaption.Text = "At distance: ";
                    stationLayout.Children.Add(stationCaption);
                    Label stationLabel = CreateDetailLabel();
                    stationLabel.SetBinding(Label.TextProperty, "station");
                    stationLayout.Children.Add(stationLabel);
                    item.Children.Add(stationLayout);

                    StackLayout offsetLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                    Grid.SetRow(offsetLayout, 2);
                    Label offsetCaption = CreateDetailLabel();
                    offsetCaption.Text = "Offset Distance: ";
                    offsetLayout.Children.Add(offsetCaption);
                    Label offsetLabel = CreateDetailLabel();
                    offsetLabel.SetBinding(Label.TextProperty, "offset");
                    offsetLayout.Children.Add(offsetLabel);
                    item.Children.Add(offsetLayout);

                    Frame directionsFrame = new Frame
                    {
                        BackgroundColor = Color.Transparent,
                        VerticalOptions = LayoutOptions.Center,
                        Padding = new Thickness(0.0, 0.0, 4.0, 0.0)
                    };
                    Grid.SetColumn(directionsFrame, 1);
                    // Because the button spans all three rows and is centered vertically, it stays
                    // at the middle of the amenity's height.
                    Grid.SetRowSpan(directionsFrame, 3);

                    TapGestureRecognizer directionsTap = new TapGestureRecognizer();
                    // This path resolves against the recognizer's BindingContext, which the next
                    // line binds to the page's context. As a result, the command comes from the
                    // page rather than from the amenity.
                    directionsTap.SetBinding(TapGestureRecognizer.CommandProperty, "AmenityDirectionsCommand");
                    // FindReference yields null when no parent name scope knows TrackDetailPage.
                    directionsTap.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: FindReference("TrackDetailPage")));
                    // The item grid's BindingContext is the amenity shown in this row, and it is
                    // passed as the command parameter.
                    directionsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("BindingContext", source: item));
                    directionsFrame.GestureRecognizers.Add(directionsTap);

                    StackLayout iconLayout = new StackLayout { Orientation = StackOrientation.Vertical };
                    ContentView iconContainer = new ContentView { Padding = new Thickness(0.0, 4.0, 4.0, 4.0) };
                    Image directionsImage = new Image
                    {
                        Source = "directions.png",
                        HeightRequest = 32.0
                    };
                    iconContainer.Content = directionsImage;
                    iconLayout.Children.Add(iconContainer);
                    directionsFrame.Content = iconLayout;
                    item.Children.Add(directionsFrame);

                    cell.View = item;
                    return cell;
                }

                /// <summary>
                /// Every caption and value label uses this word-wrapping white text at size 16 with
                /// the ListItemTextStyle resource.
                /// </summary>
                private static Label CreateDetailLabel()
                {
                    Label label = new Label
                    {
                        LineBreakMode = LineBreakMode.WordWrap,
                        TextColor = Color.White
                    };
                    label.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                    label.FontSize = 16.0;
                    return label;
                }

                /// <summary>
                /// Walks parentValues in order and returns the first element registered under the
                /// name in any parent's name scope. Parents that are not bindable or have no scope
                /// are skipped, and a null parentValues gives null.
                /// </summary>
                private object FindReference(string name)
                {
                    if (parentValues == null)
                    {
                        return null;
                    }
                    foreach (object parent in parentValues)
                    {
                        if (parent is BindableObject bindable)
                        {
                            object value = NameScope.GetNameScope(bindable)?.FindByName(name);
                            if (value != null)
                            {
                                return value;
                            }
                        }
                    }
                    return null;
                }
            }
        }
    }
}
