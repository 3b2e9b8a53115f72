/*
 * Builds the template that renders one trail section: a header showing the section name with its
 * length in parentheses, a message whose visibility depends on the amenity count, and a list of
 * amenities whose taps are forwarded to a command. Converters are fetched through
 * GetStaticResource, which checks the page's resources before the application's.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Microcharts;
using SkiaSharp;
using NordaVio.Mobile.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NordaVio.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrailDetailView : ContentPage {

        private DataTemplate CreateAmenitiesSectionTemplate()
        {
            // The factory runs for each item the template renders, so every control built here is
            // new and its bindings resolve against that section item.
            return new DataTemplate(() =>
            {
                var section = new StackLayout();

                var header = new StackLayout { Orientation = StackOrientation.Horizontal };
                // Computed once and shared by all four header labels so they match in size.
                double mediumSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

                var nameLabel = new Label { TextColor = Color.Accent, FontSize = mediumSize };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                header.Children.Add(nameLabel);

                // Name and length are bound to separate labels, so the literal parentheses are
                // separate labels placed between and after them.
                header.Children.Add(new Label { Text = " (", TextColor = Color.Accent, FontSize = mediumSize });

                var lengthLabel = new Label { TextColor = Color.Accent, FontSize = mediumSize };
                lengthLabel.SetBinding(Label.TextProperty, "ImperialLength");
                header.Children.Add(lengthLabel);

                header.Children.Add(new Label { Text = ")", TextColor = Color.Accent, FontSize = mediumSize });

                section.Children.Add(header);

                var noAmenitiesLabel = new Label
                {
                    Text = "Sorry, no amenities for this trail section.",
                    TextColor = Color.White
                };
                // The label is shown or hidden by the Amenities count passed through the converter
                // resource.
                noAmenitiesLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("Amenities.Count", converter: (IValueConverter)GetStaticResource("CountToBoolConverter")));
                section.Children.Add(noAmenitiesLabel);

                var amenitiesList = new ListView(ListViewCachingStrategy.RecycleElement)
                {
                    Margin = new Thickness(0, 0, 0, 24),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HasUnevenRows = true,
                    SelectionMode = ListViewSelectionMode.None
                };
                amenitiesList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Amenities");
                // TwoWay lets the list's refreshing state flow back into IsBusy as well as follow
                // it.
                amenitiesList.SetBinding(ListView.IsRefreshingProperty, new Binding("IsBusy", BindingMode.TwoWay));

                var tapBehavior = new EventToCommandBehavior();
                tapBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
                // The template's own BindingContext is the section item, so the command is read
                // from AmenitiesGrid's binding context instead.
                tapBehavior.SetBinding(EventToCommandBehavior.CommandProperty,
                    new Binding("BindingContext.AmenityTappedCommand", source: AmenitiesGrid));
                tapBehavior.EventArgsConverter = (IValueConverter)GetStaticResource("ItemTappedEventArgsConverter");
                amenitiesList.Behaviors.Add(tapBehavior);

                amenitiesList.ItemTemplate = CreateAmenityItemTemplate();

                section.Children.Add(amenitiesList);
                return section;
            });
        }

        /// <summary>
        /// Page resources win when they hold the key; otherwise the application dictionary is used,
        /// with no further fallback.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
