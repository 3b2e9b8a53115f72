/*
 * Builds the header for one profile section from four accent-colored labels in a horizontal stack,
 * reading as Name (ImperialLength). The header is wrapped in a vertical stack, which is returned
 * as the template's content.
 */
using Xamarin.Forms;

namespace NordaVio.Mobile.Views
{
    public partial class TrackDetailView : ContentPage
    {
        private sealed class ProfileSectionsTemplate
        {
            internal TrackDetailView root;

            internal object LoadDataTemplate()
            {
                // The Medium size is computed once per template load and shared by all four
                // labels, so the pieces read as one line of text.
                double fontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

                Label nameLabel = new Label { TextColor = Color.Accent, FontSize = fontSize };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

                Label openLabel = new Label { Text = " (", TextColor = Color.Accent, FontSize = fontSize };

                Label lengthLabel = new Label { TextColor = Color.Accent, FontSize = fontSize };
                lengthLabel.SetBinding(Label.TextProperty, new Binding("ImperialLength"));

                Label closeLabel = new Label { Text = ")", TextColor = Color.Accent, FontSize = fontSize };

                StackLayout headerLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                headerLayout.Children.Add(nameLabel);
                headerLayout.Children.Add(openLabel);
                headerLayout.Children.Add(lengthLabel);
                headerLayout.Children.Add(closeLabel);

                StackLayout sectionLayout = new StackLayout();
                sectionLayout.Children.Add(headerLayout);
                return sectionLayout;
            }
        }
    }
}
