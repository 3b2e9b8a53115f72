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
                double fontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

                Label l1 = new Label { TextColor = Color.Accent, FontSize = fontSize };
                l1.SetBinding(Label.TextProperty, new Binding("Name"));

                Label l2 = new Label { Text = " (", TextColor = Color.Accent, FontSize = fontSize };

                Label l3 = new Label { TextColor = Color.Accent, FontSize = fontSize };
                l3.SetBinding(Label.TextProperty, new Binding("ImperialLength"));

                Label l4 = new Label { Text = ")", TextColor = Color.Accent, FontSize = fontSize };

                StackLayout s1 = new StackLayout { Orientation = StackOrientation.Horizontal };
                s1.Children.Add(l1);
                s1.Children.Add(l2);
                s1.Children.Add(l3);
                s1.Children.Add(l4);

                StackLayout s2 = new StackLayout();
                s2.Children.Add(s1);
                return s2;
            }
        }
    }
}
