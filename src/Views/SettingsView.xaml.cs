/*
 * Settings page loaded from XAML. Its offline trails handler pushes a new download page onto the
 * navigation stack.
 */
using System;
using Xamarin.Forms;

namespace NordaVio.Mobile.Views
{
    public partial class SettingsView : ContentPage
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        async void OfflineTrails_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new OfflineDownloadView());
        }
    }
}
