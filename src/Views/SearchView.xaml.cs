/*
 * Search page whose content all comes from its XAML markup.
 */
using Xamarin.Forms;

namespace NordaVio.Mobile.Views
{
    public partial class SearchView : ContentPage
    {
        public SearchView()
        {
            InitializeComponent();
        }
    }
}
