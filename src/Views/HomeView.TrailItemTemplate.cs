/*
 * Builds, in code, the ViewCell shown for each trail in a list. The cell is a one-row grid whose
 * height is bound to the width of the element named ItemsListView. It stacks a background image,
 * an image bound to the item's id, and a bottom band that holds the name, the location and four
 * icon/value pairs. CreateIcon and CreateStatLabel build the cells of the stats row. FindReference
 * and FindConverter resolve named elements and converters by walking parentValues, and
 * FindConverter falls back to application resources.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NordaVio.Mobile.Views
{
    public partial class HomeView : ContentPage
    {
        private sealed partial class TrailItemTemplate
        {
            internal object LoadDataTemplate()
            {
                var viewCell = new ViewCell();
                var nameScope = new NameScope();
                // The scope is attached to the cell before any name is registered, so "ParentGrid"
                // can be found by name lookups that start from this cell.
                NameScope.SetNameScope(viewCell, nameScope);

                var parentGrid = new Grid { Padding = new Thickness(0) };
                ((INameScope)nameScope).RegisterName("ParentGrid", parentGrid);
                // StyleId takes the registered name only when nothing has assigned one yet.
                if (parentGrid.StyleId == null)
                    parentGrid.StyleId = "ParentGrid";

                var imageRow = new RowDefinition();
                // Row height follows the Width of whatever FindReference finds as ItemsListView,
                // passed through ListviewWidthConverter.
                imageRow.SetBinding(RowDefinition.HeightProperty,
                    new Binding("Width", converter: FindConverter("ListviewWidthConverter"), source: FindReference("ItemsListView")));
                parentGrid.RowDefinitions.Add(imageRow);

                var backgroundGrid = new Grid();
                // The background, the trail image and the overlay all go into row 0, so they
                // overlap; each child added later draws above the earlier ones.
                backgroundGrid.Children.Add(new Image { Source = "list_background.png", Aspect = Aspect.AspectFill });
                parentGrid.Children.Add(backgroundGrid);

                var trailImage = new Image();
                trailImage.SetBinding(Image.SourceProperty, new Binding("id", converter: FindConverter("ImageConverter")));
                parentGrid.Children.Add(new ContentView { Content = trailImage });

                var overlayGrid = new Grid();
                // The Star row absorbs the leftover height, which pushes the Auto row, sized to
                // the details, to the bottom edge.
                overlayGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                overlayGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Shade and details are separate siblings in row 1, so the 0.5 opacity darkens
                // only what lies behind the text, not the labels.
                var shadeGrid = new Grid { BackgroundColor = Color.Black, Opacity = 0.5 };
                Grid.SetRow(shadeGrid, 1);
                overlayGrid.Children.Add(shadeGrid);

                var detailsGrid = new Grid();
                Grid.SetRow(detailsGrid, 1);

                var detailsStack = new StackLayout
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    Orientation = StackOrientation.Vertical
                };

                var nameLabel = new Label { TextColor = Color.White };
                nameLabel.SetBinding(Label.TextProperty, new Binding("name"));
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                // Set after the dynamic style, this local FontSize takes precedence over any
                // FontSize the style sets.
                nameLabel.FontSize = 16;
                detailsStack.Children.Add(nameLabel);

                var locationLabel = new Label { TextColor = Color.White };
                locationLabel.SetBinding(Label.TextProperty, new Binding("location"));
                locationLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                locationLabel.FontSize = 13;
                detailsStack.Children.Add(locationLabel);

                var statsGrid = new Grid();
                // Four passes give eight columns alternating Auto and Star: even columns 0, 2, 4
                // and 6 size to the icons, and odd columns 1, 3, 5 and 7 share the remaining width
                // equally for the values.
                for (int column = 0; column < 4; column++)
                {
                    statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                }

                statsGrid.Children.Add(CreateIcon("length.png", 0));
                statsGrid.Children.Add(CreateStatLabel(new Binding("imperialLength"), 1));
                statsGrid.Children.Add(CreateIcon("climb.png", 2));
                statsGrid.Children.Add(CreateStatLabel(new Binding("imperialClimb"), 3));
                statsGrid.Children.Add(CreateIcon("fall.png", 4));
                statsGrid.Children.Add(CreateStatLabel(new Binding("imperialFall"), 5));
                statsGrid.Children.Add(CreateIcon("loop.png", 6));
                // The boolean loop value is shown as text through BoolToYesNoConverter.
                statsGrid.Children.Add(CreateStatLabel(new Binding("loop", converter: FindConverter("BoolToYesNoConverter")), 7));

                detailsStack.Children.Add(statsGrid);
                detailsGrid.Children.Add(detailsStack);
                overlayGrid.Children.Add(detailsGrid);
                parentGrid.Children.Add(overlayGrid);

                viewCell.View = parentGrid;
                return viewCell;
            }

            private static ContentView CreateIcon(string source, int column)
            {
                // A padding of 10 on each side around a 20-wide image makes each icon column 40
                // wide.
                var icon = new ContentView
                {
                    Padding = new Thickness(10, 20, 10, 20),
                    Content = new Image { Source = source, WidthRequest = 20 }
                };
                Grid.SetColumn(icon, column);
                return icon;
            }

            private static Label CreateStatLabel(BindingBase binding, int column)
            {
                var label = new Label
                {
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(label, column);
                label.SetBinding(Label.TextProperty, binding);
                label.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                label.FontSize = 13;
                return label;
            }

            private object FindReference(string name)
            {
                // Returns the first non-null FindByName result across the Elements in
                // parentValues, in order. It returns null when none match.
                foreach (var element in parentValues.OfType<Element>())
                {
                    var found = element.FindByName(name);
                    if (found != null)
                        return found;
                }
                return null;
            }

            private IValueConverter FindConverter(string key)
            {
                foreach (var element in parentValues.OfType<VisualElement>())
                {
                    // Only each VisualElement's own Resources are checked, and the first match
                    // wins. The cast throws if the resource stored under the key is not an
                    // IValueConverter.
                    if (element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return (IValueConverter)value;
                }

                // The null-conditional covers the case where no current Application exists. If the
                // key is found nowhere, the method returns null and the binding gets no converter.
                var application = Application.Current;
                if (application?.Resources != null && application.Resources.TryGetValue(key, out var appValue))
                    return (IValueConverter)appValue;

                return null;
            }
        }
    }
}
