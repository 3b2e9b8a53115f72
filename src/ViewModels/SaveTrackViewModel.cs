/*
 * Takes a recorded track passed in by navigation, lets the user pick an activity type, then
 * uploads the track and returns to the home page. InitializeAsync stores the track.
 * ExecuteSaveCommand fills in the track's name and activity, refreshes the access token if its
 * stored expiry has passed, sends the track with that token, and records its id as the last saved
 * track. Failures at either step are shown in an alert and leave the user on this page.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using NordaVio.Mobile.ViewModels.Base;
using Xamarin.Forms;
using System.Windows.Input;
using SQLite;
using NordaVio.Mobile.Models;
using NordaVio.Mobile.Services.Settings;
using NordaVio.Mobile.Services;

namespace NordaVio.Mobile.ViewModels
{
    public class SaveTrackViewModel : ViewModelBase
    {
        SettingsService _settingsService;

        public SaveTrackViewModel()
        {
            // Five fixed choices. The first, Hike, is preselected so SelectedActivity is not null
            // when saving.
            Activities = new List<TrackActivity>();
            Activities.Add(new TrackActivity() { Name = "Hike" });
            Activities.Add(new TrackActivity() { Name = "Walk" });
            Activities.Add(new TrackActivity() { Name = "Run" });
            Activities.Add(new TrackActivity() { Name = "Bike" });
            Activities.Add(new TrackActivity() { Name = "Mountain Bike" });
            SelectedActivity = Activities.FirstOrDefault();
            _settingsService = new SettingsService();
            Title = "Save Track";
        }

        public override async Task InitializeAsync(object navigationData)
        {
            try
            {
                IsBusy = true;

                // This is an exact type match, so a subclass of track is rejected. A null
                // navigationData throws on GetType, which, like a wrong type, ends in the alert
                // and leaves Track unset.
                if (navigationData.GetType() == typeof(Models.track))
                {
                    this.Track = (Models.track)navigationData;

                }
                else
                {
                    throw new Exception("Corrupted Track");
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert", "Error: " + ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        #region Properties

        private Models.track track;

        public Models.track Track
        {
            get { return track; }
            set
            {
                track = value;
                RaisePropertyChanged(() => Track);
            }
        }

        private IList<TrackActivity> activities;
        public IList<TrackActivity> Activities
        {
            get { return activities; }
            set
            {
                activities = value;
                RaisePropertyChanged(() => Activities);
            }
        }

        private TrackActivity selectedActivity;

        public TrackActivity SelectedActivity
        {
            get { return selectedActivity; }
            set
            {
                selectedActivity = value;
                RaisePropertyChanged(() => SelectedActivity);

            }
        }

        private string selectedActivityString;
        public string SelectedActivityString
        {
            get { return selectedActivityString; }
            set
            {
                selectedActivityString = value;
                RaisePropertyChanged(() => SelectedActivityString);
            }
        }

        #endregion

        #region Commands
        public ICommand SaveCommand
        {
            get
            {
                return new Command(async () => await ExecuteSaveCommand());
            }
        }

        async Task ExecuteSaveCommand()
        {

            try
            {
                IsBusy = true;

                // Only a null name is replaced; an empty name is kept. A null Track, for example
                // after a failed InitializeAsync, throws here and is reported by the catch below.
                if(track.name == null)
                {
                    track.name = "Unnamed";
                }
                track.activity = SelectedActivity.Name;
                // Runs before the save so that AuthAccessToken, read on the next call, holds the
                // refreshed token when the stored expiry has passed.
                await RefreshToken();

                //Save Track
                var _tracksDataStore = new TracksDataStore();
                await _tracksDataStore.SaveTrackAsync(track, _settingsService.AuthAccessToken);
                await Application.Current.MainPage.DisplayAlert("Save Complete", "Your track has been saved", "OK");

                // Read after SaveTrackAsync returns, so the id stored is the track's id as it
                // stands after the save.
                _settingsService.LastSavedTrackID = track.id.ToString();

                await NavigationService.RemoveBackStackAsync();
                await NavigationService.NavigateToAsync<HomeViewModel>();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert", "Error: " + ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }

        }

        /// <summary>
        /// The stored date is the access token expiry, written in universal time at the end of this
        /// method, so it is compared with the current universal time. For example, a stored 10:00
        /// and a current 10:05 trigger a refresh. A missing date, a missing refresh token or an
        /// error result returns without change, and the old access token is used. An unparsable
        /// date makes Convert.ToDateTime throw, which the save command's catch reports.
        /// </summary>
        async Task RefreshToken()
        {
            var refreshDate = _settingsService.AuthRefreshTokenDate;
            if (string.IsNullOrEmpty(refreshDate))
                return;
            var expireDate = Convert.ToDateTime(refreshDate);
            var currentDate = DateTime.Now;
            if (expireDate <= currentDate.ToUniversalTime())
            {
                if (!string.IsNullOrEmpty(_settingsService.AuthRefreshToken))
                {
                    var idService = new IdentityDataStore();
                    var result = await idService.RefreshTokenAsync(_settingsService.AuthRefreshToken);
                    if (result.IsError)
                        return;
                    _settingsService.AuthAccessToken = result.AccessToken;
                    _settingsService.AuthRefreshToken = result.RefreshToken;
                    _settingsService.AuthRefreshTokenDate = result.AccessTokenExpiration.ToUniversalTime().ToString();
                }
            }
        }
        #endregion

    }
}
