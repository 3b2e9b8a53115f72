using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace NordaVio.Mobile.Views
{
    [XamlFilePath("Views\\HomeView.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ContentPage
    {
        public HomeView()
        {
            InitializeComponent();
        }

    }
}
