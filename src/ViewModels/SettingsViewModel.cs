/*
 * Shows and stores the default basemap choice and reports whether stored credentials look like a
 * logged-in user. It also offers commands to open links, request an app review through a platform
 * service, and log out. The basemap and login state are read from SettingsService once, in the
 * constructor.
 */
using System;
using System.Threading.Tasks;
using NordaVio.Mobile.ViewModels.Base;
using Xamarin.Forms;
using System.Windows.Input;
using SQLite;
using NordaVio.Mobile.Models;
using NordaVio.Mobile.Services.Settings;
using Xamarin.Essentials;

namespace NordaVio.Mobile.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        private SettingsService _settingsService;
        public SettingsViewModel()
        {
            Title = "Settings";
            _settingsService = new SettingsService();
            DefaultBasemap = _settingsService.DefaultBasemapLayer;


            // Counts as logged in only when both the access token and the user id are non-empty.
            if (string.IsNullOrEmpty(_settingsService.AuthAccessToken) || string.IsNullOrEmpty(_settingsService.AuthUserID))
            {
                this.IsLoggedIn = false;
            }
            else
            {
                this.IsLoggedIn = true;
            }

        }

        #region Properties
        public System.Windows.Input.ICommand ClickCommand
        {
            get
            {
                // The command parameter is the link text; new Uri throws for null or malformed
                // text.
                return new Command<string>((url) =>
                {
                    Device.OpenUri(new Uri(url));
                });
            }
        }

        private string defaultBasemap;
        public string DefaultBasemap
        {
            get { return defaultBasemap; }
            set
            {
                defaultBasemap = value;

                // A null or empty value is kept for display but not written to settings, so the
                // stored basemap keeps its last non-empty value. The constructor's assignment
                // writes the loaded value back unchanged.
                if (!String.IsNullOrEmpty(value))
                {
                    _settingsService.DefaultBasemapLayer = value;
                }

                RaisePropertyChanged(() => DefaultBasemap);

            }
        }

        private bool isLoggedIn;
        public bool IsLoggedIn
        {
            get { return isLoggedIn; }
            set
            {
                isLoggedIn = value;
                RaisePropertyChanged(() => IsLoggedIn);
            }
        }

        #endregion

        #region Commands
        public System.Windows.Input.ICommand LogoutCommand
        {
            get
            {
                return new Command(async () => await ExecuteLogout());
            }
        }

        public System.Windows.Input.ICommand ReviewCommand
        {
            get
            {
                return new Command(() => ExecuteReviewCommand());
            }
        }

        void ExecuteReviewCommand()
        {
            // Resolves the platform implementation of INativeAppReview and passes it the app's
            // package name.
            DependencyService.Get<INativeAppReview>().AppReview(AppInfo.PackageName);

        }

        async Task ExecuteLogout()
        {
            _settingsService.AuthIdentityToken = string.Empty;
            _settingsService.AuthAccessToken = string.Empty;
            _settingsService.AuthRefreshToken = string.Empty;
            _settingsService.AuthUserName = string.Empty;
            // Set before navigating so any view bound to this model shows the logged-out state
            // right away.
            this.IsLoggedIn = false;
           await NavigationService.RemoveBackStackAsync();
            await NavigationService.NavigateToAsync<HomeViewModel>();
        }

        #endregion
    }
}
