/*
 * Xamarin.Forms page compiled from XAML at build time, binding its controls to a fresh
 * SaveTrackViewModel.
 */
using NordaVio.Mobile.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NordaVio.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaveTrackView : ContentPage
    {
        public SaveTrackView()
        {
            InitializeComponent();
            // Each construction of this page creates its own view model instance.
            BindingContext = new SaveTrackViewModel();
        }
    }
}
