/*
 * Drives the home screen. It switches among the map, trails list, tracking, favorites and profile
 * tabs by toggling visibility flags, and keeps a "Trails" map layer in step with the visible area.
 * Viewport changes are debounced into a reload, which fetches trails for the visible extent only
 * at zoom 10 or closer; taps on the map or the list open trail details. Sign-in stores tokens in
 * SettingsService, and the favorites and saved-track loads renew an expired token before using it.
 * MapControl must be assigned before InitializeAsync or any reload, because both read its viewport
 * and layers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Mapsui.Layers;
using Mapsui.Projection;
using Mapsui.UI.Forms;
using Mapsui.Utilities;
using NordaVio.Mobile.Map;
using NordaVio.Mobile.Models;
using NordaVio.Mobile.Models.Trails;
using NordaVio.Mobile.Services;
using NordaVio.Mobile.Services.Settings;
using NordaVio.Mobile.ViewModels.Base;
using Xamarin.Forms;

namespace NordaVio.Mobile.ViewModels
{
    public class HomeViewModel : ViewModelBase
    {
        // Below this zoom level the visible area holds too many trails to load.
        private const int MinimumTrailsZoom = 10;

        private SettingsService _settingsService;
        private MapControl mapControl;
        /// <summary>
        /// Set while a 300 ms reload timer is pending, so viewport changes during that window start
        /// no further timers.
        /// </summary>
        private bool reloadScheduled;
        private ObservableCollection<Trail> trails = new ObservableCollection<Trail>();
        private ObservableCollection<Trail> favoriteTrails = new ObservableCollection<Trail>();
        private ObservableCollection<SavedTracks> savedTracks = new ObservableCollection<SavedTracks>();
        private int selectedTrail;
        private bool isZoomedOutToFar;
        private bool isLoggedIn;
        private string profileOutputText;
        private bool isTrailsListVisible;
        private bool isMapVisible;
        private bool isMapListVisible;
        private bool isTrackingVisible;
        private bool isFavoritesVisible;
        private bool isProfileVisible;
        private bool isSearchVisible;

        public HomeViewModel()
        {
            _settingsService = new SettingsService();
            Title = "Map";
            // Logged in needs both a stored access token and a user ID.
            IsLoggedIn = !string.IsNullOrEmpty(_settingsService.AuthAccessToken) && !string.IsNullOrEmpty(_settingsService.AuthUserID);
            // Not awaited; for "Map" none of the awaited branches run, so the task finishes before
            // the constructor returns.
            ExecuteTabCommand("Map");
        }

        public TrackingViewModel trackingViewModel { get; } = new TrackingViewModel();

        public MapControl MapControl
        {
            get => mapControl;
            set
            {
                // The tracking view model gets the same control, so both work on one map. Taps go
                // to MapTapped, and viewport changes go to the debounced reload.
                mapControl = value;
                trackingViewModel.MapControl = value;
                mapControl.Info += (sender, args) => MapTapped(args.MapInfo.WorldPosition);
                mapControl.Viewport.ViewportChanged += (sender, args) => ScheduleTrailsReload();
            }
        }

        #region Properties
        public ObservableCollection<Trail> Trails
        {
            get => trails;
            set
            {
                trails = value;
                RaisePropertyChanged(() => Trails);
            }
        }
        public ObservableCollection<Trail> FavoriteTrails
        {
            get => favoriteTrails;
            set
            {
                favoriteTrails = value;
                RaisePropertyChanged(() => FavoriteTrails);
            }
        }
        public ObservableCollection<SavedTracks> SavedTracks
        {
            get => savedTracks;
            set
            {
                savedTracks = value;
                RaisePropertyChanged(() => SavedTracks);
            }
        }
        public int SelectedTrail
        {
            get => selectedTrail;
            set
            {
                selectedTrail = value;
                RaisePropertyChanged(() => SelectedTrail);
            }
        }
        public bool IsZoomedOutToFar
        {
            get => isZoomedOutToFar;
            set
            {
                isZoomedOutToFar = value;
                RaisePropertyChanged(() => IsZoomedOutToFar);
            }
        }
        public bool IsLoggedIn
        {
            get => isLoggedIn;
            set
            {
                isLoggedIn = value;
                RaisePropertyChanged(() => IsLoggedIn);
            }
        }
        public string ProfileOutputText
        {
            get => profileOutputText;
            set
            {
                profileOutputText = value;
                RaisePropertyChanged(() => ProfileOutputText);
            }
        }
        public bool IsTrailsListVisible
        {
            get => isTrailsListVisible;
            set
            {
                isTrailsListVisible = value;
                RaisePropertyChanged(() => IsTrailsListVisible);
            }
        }
        public bool IsMapVisible
        {
            get => isMapVisible;
            set
            {
                isMapVisible = value;
                RaisePropertyChanged(() => IsMapVisible);
            }
        }
        public bool IsMapListVisible
        {
            get => isMapListVisible;
            set
            {
                isMapListVisible = value;
                RaisePropertyChanged(() => IsMapListVisible);
            }
        }
        public bool IsTrackingVisible
        {
            get => isTrackingVisible;
            set
            {
                isTrackingVisible = value;
                RaisePropertyChanged(() => IsTrackingVisible);
            }
        }
        public bool IsFavoritesVisible
        {
            get => isFavoritesVisible;
            set
            {
                isFavoritesVisible = value;
                RaisePropertyChanged(() => IsFavoritesVisible);
            }
        }
        public bool IsProfileVisible
        {
            get => isProfileVisible;
            set
            {
                isProfileVisible = value;
                RaisePropertyChanged(() => IsProfileVisible);
            }
        }
        public bool IsSearchVisible
        {
            get => isSearchVisible;
            set
            {
                isSearchVisible = value;
                RaisePropertyChanged(() => IsSearchVisible);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each command property builds a new Command on every read. Every one wraps a private
        /// Execute method or a navigation call.
        /// </summary>
        public ICommand TabCommand => new Command<string>(async (tab) => await ExecuteTabCommand(tab));
        public ICommand LoadItemsCommand => new Command(async () => await ExecuteLoadItemsCommand());
        public ICommand TrailTappedCommand => new Command<Trail>(async (trail) => await ExecuteTrailTappedCommand(trail));
        public ICommand SearchClickedCommand => new Command(async () => await NavigationService.NavigateToAsync<SearchViewModel>());
        public ICommand SettingsCommand => new Command(async () => await NavigationService.NavigateToAsync<SettingsViewModel>());
        public ICommand SaveTrack => new Command(async () => await ExecuteSaveTrackCommand());
        public ICommand LoginCommand => new Command(async () => await ExecuteLoginCommand());
        public ICommand LoadFavoritesCommand => new Command(async () => await ExecuteLoadFavoritesCommand());
        public ICommand RefreshTrackSummaryCommand => new Command(async () => await ExecuteRefreshTrackSummaryCommand());
        public ICommand TrackTappedCommand => new Command<SavedTracks>(async (track) => await NavigationService.NavigateToAsync<TrackDetailViewModel>(track));
        #endregion

        /// <summary>
        /// First resets the map to its home view, then acts on the type of navigation data. A
        /// search Suggestion is geocoded and the map centered on it, a string switches tabs, and a
        /// Trail opens the Track tab with that trail drawn and framed. Trails are then reloaded for
        /// the resulting view, and any failure ends in an alert.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            try
            {
                MapControl.Map.Home(MapControl.Navigator);
                if (navigationData is Suggestion suggestion)
                {
                    var lonLat = await new TrailsDataStore().GetLatLon(suggestion.text, suggestion.magicKey);
                    // X and Y are passed as longitude and latitude and projected to spherical
                    // mercator, the same projection the reload converts back from.
                    MapControl.Navigator.CenterOn(SphericalMercator.FromLonLat(lonLat.X, lonLat.Y));
                }
                else if (navigationData is string tab)
                {
                    await ExecuteTabCommand(tab);
                }
                else if (navigationData is Trail trail)
                {
                    await ExecuteTabCommand("Track");
                    trackingViewModel.Trail = trail;
                    var feature = TrailHelper.LoadTrail(trail.geom_3d);
                    // The trail gets its own "Tracking Trail" layer, separate from the "Trails"
                    // layer that reloads replace, so reloads leave it in place.
                    var layer = new WritableLayer { Name = "Tracking Trail", Style = feature.Styles.FirstOrDefault() };
                    layer.Add(feature);
                    MapControl.Map.Layers.Add(layer);
                    MapControl.Navigator.NavigateTo(MapHelpers.BufferExtent(feature.Geometry.BoundingBox, feature.Geometry.BoundingBox), ScaleMethod.Fit);
                }
                // Runs after every branch, and when no branch matches, so the trail layer reflects
                // the final viewport.
                await ExecuteLoadItemsCommand();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert", "Error: " + ex.Message, "OK");
            }
        }

        /// <summary>
        /// Shows only the panels of the chosen tab. For example, "Track" sets IsMapVisible and
        /// IsTrackingVisible and clears the others, while "Map" shows the map, its list and search.
        /// Only "Favorites" and "Profile" fetch data; an unknown name hides every panel but still
        /// becomes the title.
        /// </summary>
        private async Task ExecuteTabCommand(string tab)
        {
            IsTrailsListVisible = tab == "Trails";
            IsMapVisible = tab == "Map" || tab == "Track";
            IsMapListVisible = tab == "Map";
            IsTrackingVisible = tab == "Track";
            IsFavoritesVisible = tab == "Favorites";
            IsProfileVisible = tab == "Profile";
            IsSearchVisible = tab == "Trails" || tab == "Map";
            Title = tab;

            if (tab == "Favorites")
            {
                await ExecuteLoadFavoritesCommand();
            }
            else if (tab == "Profile")
            {
                await ExecuteRefreshTrackSummaryCommand();
            }
        }

        #region Trails
        /// <summary>
        /// The first viewport change starts a one-shot 300 ms timer, which stops because the
        /// callback returns false. Later changes before it fires are dropped. The reload reads the
        /// viewport as it is when the timer fires, so a pan of many events makes one request.
        /// </summary>
        private void ScheduleTrailsReload()
        {
            if (reloadScheduled)
                return;
            reloadScheduled = true;
            Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
            {
                reloadScheduled = false;
                LoadItemsCommand.Execute(null);
                return false;
            });
        }

        /// <summary>
        /// Takes log2 of the constant divided by the current resolution, and Convert.ToInt32 rounds
        /// to the nearest integer, with midpoints going to even. Each halving of the resolution
        /// adds one level: a ratio of 1024 gives 10, and a ratio of 1536 gives about 10.58, so 11.
        /// </summary>
        private int ZoomLevel => Convert.ToInt32(Math.Log(78271.51696401954 / MapControl.Viewport.Resolution, 2));

        private async Task ExecuteLoadItemsCommand()
        {
            try
            {
                IsBusy = true;
                // Below MinimumTrailsZoom nothing is requested and loaded stays empty, so Trails
                // is emptied and the layer is redrawn with no trails.
                IsZoomedOutToFar = ZoomLevel < MinimumTrailsZoom;
                var loaded = new List<Trail>();
                if (!IsZoomedOutToFar)
                {
                    var extent = MapControl.Viewport.Extent;
                    // The extent's corners become longitude (X) and latitude (Y). The store
                    // receives the south, east, north and west bounds in that order, then the zoom
                    // level.
                    var northEast = SphericalMercator.ToLonLat(extent.MaxX, extent.MaxY);
                    var southWest = SphericalMercator.ToLonLat(extent.MinX, extent.MinY);
                    loaded.AddRange(await new TrailsDataStore().GetItemsAsync(southWest.Y, northEast.X, northEast.Y, southWest.X, ZoomLevel));
                }

                // Trails is replaced rather than edited, so the list and MapTapped always work on
                // the latest result.
                Trails = new ObservableCollection<Trail>(loaded);
                // Keeps a single "Trails" layer by removing the previous one before the newly
                // built layer is added.
                var oldLayer = MapControl.Map.Layers.FirstOrDefault(l => l.Name == "Trails");
                if (oldLayer != null)
                {
                    MapControl.Map.Layers.Remove(oldLayer);
                }
                MapControl.Map.Layers.Add(MapHelpers.LoadTrails(Trails, "Trails", Mapsui.Styles.Color.Red, 3));
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert", "Error loading trails: " + ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// async void because it runs as the map's Info handler and nothing awaits it, so errors
        /// are caught here. The first trail in the current list that
        /// MapHelpers.DoesGeometryIntersect reports as hit at this zoom is opened. A tap that hits
        /// no trail does nothing.
        /// </summary>
        private async void MapTapped(Mapsui.Geometries.Point worldPosition)
        {
            try
            {
                var lonLat = SphericalMercator.ToLonLat(worldPosition.X, worldPosition.Y);
                var trail = Trails.FirstOrDefault(t => MapHelpers.DoesGeometryIntersect(t.geom_3d, lonLat, ZoomLevel));
                if (trail != null)
                {
                    await ExecuteTrailTappedCommand(trail);
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert", "Error: " + ex.Message, "OK");
            }
        }

        /// <summary>
        /// Copies the trail into a TrailDetail and adds values derived from geom_3d: a map feature,
        /// a web mercator geometry built with the flag set, and imperial max and min elevation. The
        /// elevations are read from the geometry parsed once at the top of the method. Exceptions
        /// go to the caller.
        /// </summary>
        private async Task ExecuteTrailTappedCommand(Trail trail)
        {
            var geometry = TrailHelper.GetWkxGeomWebMercator(trail.geom_3d);
            var detail = new TrailDetail
            {
                id = trail.id,
                name = trail.name,
                location = trail.location,
                length = trail.length,
                climb = trail.climb,
                fall = trail.fall,
                maxelevation = trail.maxelevation,
                minelevation = trail.minelevation,
                loop = trail.loop,
                tags = trail.tags,
                osm_ids = trail.osm_ids,
                geom_3d = trail.geom_3d,
                chart = trail.chart,
                Feature = TrailHelper.LoadTrail(trail.geom_3d),
                geom_4d = TrailHelper.GetWkxGeomWebMercator(trail.geom_3d, true),
                imperialLength = trail.imperialLength,
                imperialClimb = trail.imperialClimb,
                imperialFall = trail.imperialFall,
                imperialMaxElevation = TrailHelper.GetImperialMaxElevation(geometry),
                imperialMinElevation = TrailHelper.GetImperialMinElevation(geometry)
            };
            await NavigationService.NavigateToAsync<TrailDetailViewModel>(detail);
        }
        #endregion

        #region Tracking
        /// <summary>
        /// Stops any running recording first, so the point list is final. It then builds an unsaved
        /// track with a new ID, the stored user ID, shared set, the followed trail's id or null,
        /// and start and end times from the first and last points. An empty point list makes First
        /// throw and ends in the alert. The track is only handed to SaveTrackViewModel; no request
        /// is sent here.
        /// </summary>
        private async Task ExecuteSaveTrackCommand()
        {
            try
            {
                if (trackingViewModel.IsTracking)
                {
                    await trackingViewModel.ExecuteStopTrackingCommandAsync();
                }

                var points = trackingViewModel.CurrentHike.Points;
                var track = new track
                {
                    id = Guid.NewGuid(),
                    userid = _settingsService.AuthUserID,
                    shared = true,
                    trailid = trackingViewModel.Trail?.id,
                    geom = gpsHelper.GetLineGeomFromTrackingPoints(points),
                    starttime = points.First().Timestamp,
                    endtime = points.Last().Timestamp
                };
                await NavigationService.NavigateToAsync<SaveTrackViewModel>(track);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert", "Error: " + ex.Message, "OK");
            }
        }
        #endregion

        #region Sign in, favorites and saved tracks
        /// <summary>
        /// Signs in through IdentityDataStore. A failed result or an exception sets
        /// ProfileOutputText and returns, and finally still clears IsBusy. Only on success are the
        /// tokens stored and the user marked logged in, and the saved-track summary is loaded after
        /// IsBusy is cleared.
        /// </summary>
        private async Task ExecuteLoginCommand()
        {
            try
            {
                IsBusy = true;
                var result = await new IdentityDataStore().LoginAsync();
                if (result.IsError)
                {
                    ProfileOutputText = "Sign in failed: " + result.Error;
                    return;
                }

                _settingsService.AuthAccessToken = result.AccessToken;
                _settingsService.AuthIdentityToken = result.IdentityToken;
                _settingsService.AuthRefreshToken = result.RefreshToken;
                // The access token's expiry, converted to UTC and formatted in the current
                // culture. RefreshToken later parses it with Convert.ToDateTime to decide when to
                // renew.
                _settingsService.AuthRefreshTokenDate = result.AccessTokenExpiration.ToUniversalTime().ToString();
                // A missing claim stores null, which reads back as empty, so later checks treat
                // the user as logged out.
                _settingsService.AuthUserID = result.User.FindFirst("sub")?.Value;
                _settingsService.AuthUserName = result.User.FindFirst("name")?.Value;
                IsLoggedIn = true;
            }
            catch (Exception ex)
            {
                ProfileOutputText = "Sign in failed: " + ex.Message;
                return;
            }
            finally
            {
                IsBusy = false;
            }
            await ExecuteRefreshTrackSummaryCommand();
        }

        /// <summary>
        /// Recomputes IsLoggedIn from stored settings on every call. When logged out, it clears
        /// SavedTracks and shows a prompt. When logged in, it shows the user name, renews an
        /// expired token and fetches the user's tracks.
        /// </summary>
        private async Task ExecuteRefreshTrackSummaryCommand()
        {
            IsLoggedIn = !string.IsNullOrEmpty(_settingsService.AuthAccessToken) && !string.IsNullOrEmpty(_settingsService.AuthUserID);
            if (!IsLoggedIn)
            {
                ProfileOutputText = "Log in to keep your tracks and favorites.";
                SavedTracks = new ObservableCollection<SavedTracks>();
                return;
            }

            ProfileOutputText = _settingsService.AuthUserName;
            try
            {
                IsBusy = true;
                await RefreshToken();
                // The arguments are read after RefreshToken completes, so a renewed access token
                // is the one sent.
                SavedTracks = new ObservableCollection<SavedTracks>(await new TracksDataStore().GetTracksAsync(_settingsService.AuthUserID, _settingsService.AuthAccessToken));
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert", "Error loading tracks: " + ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ExecuteLoadFavoritesCommand()
        {
            // Same gate as the profile refresh but leaves IsLoggedIn alone: with no stored token
            // or user ID, the list is emptied and no request is made.
            if (string.IsNullOrEmpty(_settingsService.AuthAccessToken) || string.IsNullOrEmpty(_settingsService.AuthUserID))
            {
                FavoriteTrails = new ObservableCollection<Trail>();
                return;
            }

            try
            {
                IsBusy = true;
                await RefreshToken();
                FavoriteTrails = new ObservableCollection<Trail>(await new TrailsDataStore().GetFavoritesAsync(_settingsService.AuthUserID, _settingsService.AuthAccessToken));
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert", "Error loading favorites: " + ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Renews only when a stored expiry and a refresh token both exist. For example, an expiry
        /// of 10:00 UTC triggers renewal when checked at 10:05 UTC but not at 09:55. An error
        /// result returns quietly, so the caller goes on with the stored tokens.
        /// </summary>
        private async Task RefreshToken()
        {
            var tokenDate = _settingsService.AuthRefreshTokenDate;
            if (string.IsNullOrEmpty(tokenDate) || string.IsNullOrEmpty(_settingsService.AuthRefreshToken))
                return;
            // The parsed string carries no time zone, so it is compared as a UTC clock time
            // against the current time converted to UTC.
            if (Convert.ToDateTime(tokenDate) <= DateTime.Now.ToUniversalTime())
            {
                var newTokens = await new IdentityDataStore().RefreshTokenAsync(_settingsService.AuthRefreshToken);
                if (newTokens.IsError)
                    return;
                _settingsService.AuthAccessToken = newTokens.AccessToken;
                _settingsService.AuthRefreshToken = newTokens.RefreshToken;
                _settingsService.AuthRefreshTokenDate = newTokens.AccessTokenExpiration.ToUniversalTime().ToString();
            }
        }
        #endregion
    }
}
