/*
 * Backs a trail detail screen: it draws the trail on a Mapsui map, splits the trail's elevation
 * data into sections with their own charts, and fetches each section's amenities, placing them
 * along the trail by station and offset. InitializeAsync receives the trail as navigation data and
 * runs the load steps in order: map and sections, then favorite status, then the app review
 * counter. MapControl must already be assigned, because most later steps add, replace or remove
 * named layers on it and move its navigator. The user then drives the screen through commands for
 * tabs, section changes, amenity taps, basemap choice, favorites, sharing, tracking and driving
 * directions, and through touch on the elevation chart, which moves a highlight point and fills
 * the Distance, Elevation and Slope readouts.
 */
using IdentityModel.OidcClient.Results;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Projection;
using Mapsui.Providers;
using Mapsui.Styles;
using Mapsui.Utilities;
using Microcharts;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using NordaVio.Mobile.Views;
using Point = Mapsui.Geometries.Point;
using LineString = Mapsui.Geometries.LineString;
using MultiLineString = Mapsui.Geometries.MultiLineString;
using Polygon = Mapsui.Geometries.Polygon;
using MultiPolygon = Mapsui.Geometries.MultiPolygon;
using GeoPoint = Wkx.Point;
using NordaVio.Mobile.ViewModels.Base;
using NordaVio.Mobile.Services;
using NordaVio.Mobile.Models.Trails;
using NordaVio.Mobile.Map;
using NordaVio.Mobile.Services.Settings;
using NordaVio.Mobile.Helpers;

namespace NordaVio.Mobile.ViewModels
{
    public class TrailDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the unit preference read once in the constructor, plus the stored auth tokens,
        /// basemap choice and review counters that are read and written later on.
        /// </summary>
        private SettingsService _settingsService;
        private string unit;
        /// <summary>
        /// Factor applied to elevations: 1 for metric, or 3.28084 (feet per meter) for imperial.
        /// GetTrailSections compares against that exact constant, so both values must stay in step.
        /// </summary>
        private double unitMulti;
        private TrailDetail trail;
        private Chart chart;
        private string elevation;
        private string slope;
        private string distance;
        private bool isFavorited;
        /// <summary>
        /// Zero-based index into Trail.Sections, whereas Section.Id is one-based.
        /// </summary>
        private int selectedSection;
        /// <summary>
        /// An Enabled flag of false marks the active tab; the other two stay true.
        /// ExecuteChangeTabCommand and LoadMapCommand keep exactly one of them false.
        /// </summary>
        private bool detailsEnabled = true;
        private bool amenitiesEnabled = true;
        private bool profileEnabled = true;

        public TrailDetailViewModel()
        {
            _settingsService = new SettingsService();
            // The unit label is appended to the elevation readout in RefreshElevationPnt.
            unit = _settingsService.UseMetricDistance ? "meters" : "feet";
            unitMulti = _settingsService.UseMetricDistance ? 1 : 3.28084;
           
        }

        /// <summary>
        /// navigationData must be a TrailDetail. A failed cast, or any other exception from these
        /// steps, is caught and shown as a single generic alert. IsBusy is cleared in every case.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            try
            {
                IsBusy = true;
                
                Title = ((TrailDetail)navigationData).name;
                Trail = (TrailDetail)navigationData;

                //Load the Map
                await LoadMapCommand();

                //Load the Favorite Status
                await LoadFavorite();

                // Runs last, so a review prompt only appears after the map and favorite status
                // have loaded.
                await TickAppReviewCounter();
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error loading trail information.", "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

      

        /// <summary>
        /// Counts how many times a detail page has been opened and offers a review on every fifth
        /// visit (5, 10, 15, ...) for as long as ShowAppReview is true. Picking "Maybe Later", or
        /// dismissing the sheet, leaves the flag set, so the prompt comes back at the next multiple
        /// of five. The other three choices clear it for good.
        /// </summary>
        private async Task TickAppReviewCounter() {

            int iDetailPageCount = _settingsService.AppReviewDetailPageCount;
            iDetailPageCount++;
            _settingsService.AppReviewDetailPageCount = iDetailPageCount;
            if (_settingsService.ShowAppReview && (iDetailPageCount % 5) == 0)
            {
                string action = await Application.Current.MainPage.DisplayActionSheet("Hey bud, would you like to review this app?", "Don't bug me anymore.", null, "For Sure Homie!!!", "I already reviewed this app.", "Maybe Later Brah");
                if (action == "For Sure Homie!!!")
                {
                    DependencyService.Get<INativeAppReview>().AppReview(AppInfo.PackageName);
                    _settingsService.ShowAppReview = false;
                }
                else if (action == "Don't bug me anymore." || action == "I already reviewed this app.")
                {
                    _settingsService.ShowAppReview = false;
                }
            }
        }

        #region Commands
        /// <summary>
        /// Each of these getters builds a new Command on every read, so the view gets a fresh
        /// instance each time it binds.
        /// </summary>
        public ICommand SelectedSectionChanged => new Command(async () => await ExecuteSelectedSection());
        public ICommand ChangeTabCommand => new Command( (tab) => ExecuteChangeTabCommand(tab));
        public ICommand ChangeBasemapCommand => new Command(async () => await ExecuteChangeBasemapCommand());
        public ICommand ShareCommand => new Command(async () => await ExecuteShareCommand());
        public ICommand DrivingDirectionCommand => new Command(() => ExecuteDrivingDirectionCommand());
        public ICommand AmenityTappedCommand => new Command<Amenity>( AmenityTapped);
        public ICommand AmenityDirectionsCommand => new Command((arg) => ExecuteAmenityDirectionsCommand(arg));
        public ICommand TrailDirectionsCommand => new Command(() => ExecuteTrailDirectionsCommand());
        public ICommand TrackTrailCommand => new Command(async () => await ExecuteTrackTrailCommand());
        public ICommand FavoriteTrailCommand => new Command(async () => await ExecuteFavoriteTrailCommand());
        #endregion

        #region Favorite Methods
        /// <summary>
        /// Only runs when both an access token and a user id are stored. Any returned favorite
        /// record sets IsFavorited; an empty result leaves it as it was and never sets it to false.
        /// </summary>
        private async Task LoadFavorite() {
            if (!string.IsNullOrEmpty(_settingsService.AuthAccessToken) && !string.IsNullOrEmpty(_settingsService.AuthUserID))
            {
                // The token is refreshed first so the favorites request uses a current access
                // token.
                await RefreshToken();
                var dataStore = new TrailsDataStore();
                var favorites = await dataStore.GetFavoriteAsync(_settingsService.AuthUserID, Trail.id, _settingsService.AuthAccessToken);
                if (favorites.Count() > 0)
                {
                    IsFavorited = true;
                }
            }
        }

        /// <summary>
        /// Toggles the favorite on the server and mirrors the new state in IsFavorited. The IsBusy
        /// guard stops a second tap from starting another request while one is in progress.
        /// </summary>
        private async Task ExecuteFavoriteTrailCommand()
        {
            try
            {

                if (IsBusy)
                    return;

                IsBusy = true;

                var current = Connectivity.NetworkAccess;
                // Login is checked before connectivity: a user who is not logged in is sent to the
                // Profile page on Home, with the back stack cleared, rather than being shown an
                // error.
                if (string.IsNullOrEmpty(_settingsService.AuthAccessToken) || string.IsNullOrEmpty(_settingsService.AuthUserID))
                {
                    await Application.Current.MainPage.DisplayAlert("Sorry", "You mush be logged in to view your favorites.", "OK");
                    await NavigationService.RemoveBackStackAsync();
                    await NavigationService.NavigateToAsync<HomeViewModel>("Profile");
                    return;
                }
                if (current != NetworkAccess.Internet)
                {
                    // This throw lands in the catch below, so the user sees only the generic
                    // favorites error and not this message.
                    throw new Exception("You must have an internet connection to browse trails");
                }
                await RefreshToken();

                var dataStore = new TrailsDataStore();
                if (!IsFavorited)
                {
                    await dataStore.SaveFavoriteAsync(Trail.id, _settingsService.AuthUserID, _settingsService.AuthAccessToken);
                    IsFavorited = true;
                }
                else
                {
                    await dataStore.DeleteFavoriteAsync(Trail.id, _settingsService.AuthUserID, _settingsService.AuthAccessToken);
                    IsFavorited = false;
                }
            }
            catch (Exception) { await Application.Current.MainPage.DisplayAlert("Error", "Error with favorites", "OK"); }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// Refreshes the stored tokens only when the saved expiry has passed and a refresh token
        /// exists. If the refresh fails, it returns quietly and keeps the old tokens. A successful
        /// refresh overwrites the access token, the refresh token and the expiry together.
        /// </summary>
        private async Task RefreshToken()
        {

            //get the access token expiration date from the device.  if it is past that date then attempt to refresh the token.
            var tokenExpirationDateString = _settingsService.AuthRefreshTokenDate;
            if (string.IsNullOrEmpty(tokenExpirationDateString)) { return; } //no refresh token saved simply return.

            var accessTokenExpiration = Convert.ToDateTime(tokenExpirationDateString);
            var currentTime = DateTime.Now;

            // The stored expiry is written as a UTC string, which is why the current time is
            // converted to UTC before the comparison.
            if (accessTokenExpiration <= currentTime.ToUniversalTime() && 
                !string.IsNullOrEmpty(_settingsService.AuthRefreshToken))
            {
                var dataStore = new IdentityDataStore();
                RefreshTokenResult newTokens = await dataStore.RefreshTokenAsync(_settingsService.AuthRefreshToken);
                if (newTokens.IsError) { return; }
                _settingsService.AuthAccessToken = newTokens.AccessToken;
                _settingsService.AuthRefreshToken = newTokens.RefreshToken;
                _settingsService.AuthRefreshTokenDate = newTokens.AccessTokenExpiration.ToUniversalTime().ToString();

            }
        }

        #endregion

        #region Trail Tacking Methods
        /// <summary>
        /// Clears the back stack and opens Home with a plain Trail built by copying fields from the
        /// detail object, so Home gets the trail it should track.
        /// </summary>
        private async Task ExecuteTrackTrailCommand()
        {
            await NavigationService.RemoveBackStackAsync();
            await NavigationService.NavigateToAsync<HomeViewModel>(new Trail { chart = Trail.chart, climb = Trail.climb, fall = Trail.fall, geom_3d = Trail.geom_3d, id = Trail.id, length = Trail.length, 
                location = Trail.location, loop = Trail.loop, maxelevation = Trail.maxelevation, minelevation = Trail.minelevation, name = Trail.name, osm_ids = Trail.osm_ids, tags = Trail.tags});
        }

    

        #endregion

        #region Driving Direction Commands
        /// <summary>
        /// Gives directions to the first amenity described as "parking", searching sections in
        /// order and labelling it with the trail name. If no parking amenity exists, it falls back
        /// to the trail's start point.
        /// </summary>
        private void ExecuteTrailDirectionsCommand()
        {
            foreach (Section section in Trail.Sections)
            {
                if (section.Amenities.Count > 0)
                {
                    Amenity parkingAmen = section.Amenities.FirstOrDefault(x => x.description == "parking");
                    if (parkingAmen != null)
                    {
                        AmenityDirections(parkingAmen, Trail.name);
                        return;
                    }
                }
            }

            Point p = new Point();
            // The trail geometry is taken to be either a LineString or a MultiLineString; for the
            // multi case, the first part's start point is used.
            if (Trail.Feature.Geometry.GetType() == typeof(LineString))
            {
                p = ((LineString)Trail.Feature.Geometry).StartPoint;
            }
            else
            {
                p = ((MultiLineString)Trail.Feature.Geometry).LineStrings[0].StartPoint;
            }
            // ToLonLat returns X as longitude and Y as latitude, and the string is built as
            // "lat,lon", the order both map URL formats below expect.
            Point latlon = SphericalMercator.ToLonLat(p.X, p.Y);
            var latlonpnt = $"{latlon.Y},{latlon.X}";
            GetDrivingDirections(latlonpnt, Trail.name);
        }

        private void ExecuteAmenityDirectionsCommand(object arg)
        {
            AmenityDirections(((Amenity)arg), null);
        }

        /// <summary>
        /// Reduces any amenity geometry to one point: the start of the outer ring for polygons, the
        /// start of the first part for multi geometries, the start of the line, or the point
        /// itself. When no name is given, the amenity's description becomes the map label.
        /// </summary>
        private void AmenityDirections(Amenity Amenity, string locationName = null)
        {
            Point p = new Point();
            if (Amenity.Feature.Geometry.GetType() == typeof(Polygon))
            {
                p = ((LineString)((Polygon)Amenity.Feature.Geometry).ExteriorRing).StartPoint;
            }
            else if(Amenity.Feature.Geometry.GetType() == typeof(MultiPolygon)) {
                p = ((LineString)((MultiPolygon)Amenity.Feature.Geometry).Polygons[0].ExteriorRing).StartPoint;
            }
            else if (Amenity.Feature.Geometry.GetType() == typeof(MultiLineString))
            {
                p = ((MultiLineString)Amenity.Feature.Geometry).LineStrings[0].StartPoint;
            }
            else if (Amenity.Feature.Geometry.GetType() == typeof(LineString))
            {
                p = ((LineString)Amenity.Feature.Geometry).StartPoint;
            }
            else if (Amenity.Feature.Geometry.GetType() == typeof(Point))
            {
                p = ((Point)Amenity.Feature.Geometry);
            }
            Point latlon = SphericalMercator.ToLonLat(p.X, p.Y);
            var latlonpnt = $"{latlon.Y},{latlon.X}";
            if (locationName == null) { locationName = Amenity.description; }
            GetDrivingDirections(latlonpnt, locationName);
        }

        private void ExecuteDrivingDirectionCommand()
        {
            // Uses the first vertex of the first section's feature, which is expected to be a
            // LineString.
            Point p = ((LineString)Trail.Sections[0].Feature.Geometry).Vertices.FirstOrDefault();
            Point latlon = SphericalMercator.ToLonLat(p.X, p.Y);
            var latlonpnt = $"{latlon.Y},{latlon.X}";
            GetDrivingDirections(latlonpnt, Trail.name);
        }

        /// <summary>
        /// Opens the platform map app with a label and coordinates, for example
        /// "geo:0,0?q=45.1,-122.3(Pine%20Loop)" on Android. The label is URI-escaped, and a null
        /// label becomes empty. On any platform other than iOS or Android, the url stays empty.
        /// </summary>
        private void GetDrivingDirections(string latlon, string location)
        {
            location = Uri.EscapeDataString(location ?? string.Empty);
            string url = string.Empty;
            switch (Device.RuntimePlatform)
            {
                case "iOS":
                    url = $"http://maps.apple.com/maps?q={location}&sll={latlon}";
                    break;
                case "Android":
                    url = $"geo:0,0?q={latlon}({location})";
                    break;
            }
            Device.OpenUri(new Uri(url));
        }

        private async Task ExecuteShareCommand()
        {
            if (Trail != null && Trail.name != null)
            {
                // The share path joins id, location and name with underscores and turns their
                // spaces into underscores: id 12, location "Big Bear", name "Pine Loop" gives
                // "12_Big_Bear_Pine_Loop". A null location adds nothing between the two
                // underscores.
                await ShareHelper.ShareUri($"https://www.outdoor.example/Trails/Trail?name={Trail.id}_{Trail.location?.Replace(' ', '_')}_{Trail.name.Replace(' ', '_')}", $"NordaVio trail: {Trail.name}");
            }
        }


        private async Task ExecuteChangeBasemapCommand()
        {
            string action = await Application.Current.MainPage.DisplayActionSheet("Choose Base Map", "Cancel", null, "Open Street Map", "Google Aerial", "USGS Topo");
            if (action == null || action == "Cancel") { return; }
            // Basemap layers are recognised by the "Basemap:" name prefix. The layer is replaced
            // only when a different basemap is picked.
            var layer = MapControl.Map.Layers.FirstOrDefault(l => l.Name.StartsWith("Basemap:"));
            if (layer.Name != "Basemap:" + action)
            {
                MapControl.Map.Layers.Remove(layer);
                var newLayer = BasemapHelper.GetNewBasemapLayer(action);
                // Inserting at index 0 keeps the basemap beneath the trail, section and amenity
                // layers.
                MapControl.Map.Layers.Insert(0, newLayer);
                // The name is saved without its prefix, which is the form LoadMapCommand passes
                // back to GetNewBasemapLayer.
                _settingsService.DefaultBasemapLayer = newLayer.Name.Replace("Basemap:", "");
            }
        }
        #endregion Driving Direction Commands

        #region Property Methods
        /// <summary>
        /// Marks the chosen tab as active by setting its flag to false and the other two to true.
        /// Any unrecognised tab value leaves all three unchanged.
        /// </summary>
        private void ExecuteChangeTabCommand(object tab) {
            switch (tab)
            {
                case "Details":
                    DetailsEnabled = false;
                    AmenitiesEnabled = true;
                    ProfileEnabled = true;
                    break;
                case "Amenities":
                    DetailsEnabled = true;
                    AmenitiesEnabled = false;
                    ProfileEnabled = true;
                    break;
                case "Profile":
                    DetailsEnabled = true;
                    AmenitiesEnabled = true;
                    ProfileEnabled = false;
                    break;
                default:
                    break;
            }
        }
        #endregion Property Methods

        /// <summary>
        /// Set by the view before InitializeAsync runs; the map-loading and layer methods all
        /// dereference it.
        /// </summary>
        public Mapsui.UI.Forms.MapControl MapControl { get; set; }
        public BoundingBox TrailBB { get; set; }
        public TrailDetail Trail
        {
            get => trail;
            set
            {
                trail = value;
                RaisePropertyChanged(() => Trail);
            }
        }
        public Chart Chart
        {
            get => chart;
            set
            {
                chart = value;
                RaisePropertyChanged(() => Chart);
            }
        }
        public string Elevation
        {
            get => elevation;
            set
            {
                elevation = value;
                RaisePropertyChanged(() => Elevation);
            }
        }
        public string Slope
        {
            get => slope;
            set
            {
                slope = value;
                RaisePropertyChanged(() => Slope);
            }
        }
        public string Distance
        {
            get => distance;
            set
            {
                distance = value;
                RaisePropertyChanged(() => Distance);
            }
        }
        public bool IsFavorited
        {
            get => isFavorited;
            set
            {
                isFavorited = value;
                RaisePropertyChanged(() => IsFavorited);
            }
        }

        public bool DetailsEnabled
        {
            get => detailsEnabled;
            set
            {
                detailsEnabled = value;
                RaisePropertyChanged(() => DetailsEnabled);
            }
        }

        public bool AmenitiesEnabled
        {
            get => amenitiesEnabled;
            set
            {
                amenitiesEnabled = value;
                RaisePropertyChanged(() => AmenitiesEnabled);
            }
        }

        public bool ProfileEnabled
        {
            get => profileEnabled;
            set
            {
                profileEnabled = value;
                RaisePropertyChanged(() => ProfileEnabled);
            }
        }

        public int SelectedSection
        {
            get => selectedSection;
            set
            {
                selectedSection = value;
                RaisePropertyChanged(() => SelectedSection);
            }
        }

        public double MapHeight { get; internal set; }
        public double MapWidth { get; internal set; }

        #region Load the Map
        /// <summary>
        /// Sets up the map and loads the data behind it. The basemap goes in first so it is the
        /// bottom layer. The trail is drawn half-transparent on "Selected Trail", and the map's
        /// home view and current view are both set to the buffered trail extent. Sections and then
        /// each section's amenities are fetched in sequence on a background task. Errors are shown
        /// with their message and are not rethrown, so InitializeAsync carries on to the favorite
        /// lookup.
        /// </summary>
        public async Task LoadMapCommand()
        {
            try
            {
                MapControl.Map.RotationLock = true;

                var baseLayer = BasemapHelper.GetNewBasemapLayer(_settingsService.DefaultBasemapLayer);
                MapControl.Map.Layers.Add(baseLayer);

                // This changes the opacity of the trail feature's own first style, so the feature
                // keeps the change wherever else it is drawn.
                var style = Trail.Feature.Styles.FirstOrDefault();
                style.Opacity = 0.5f;
                RefreshLayer(new ObservableCollection<IFeature> { Trail.Feature }, style, "Selected Trail", true);
                MapControl.Map.Home = n => n.NavigateTo(MapHelpers.BufferExtent(Trail.Feature.Geometry.BoundingBox, Trail.Feature.Geometry.BoundingBox));

                var bb = MapHelpers.BufferExtent(Trail.Feature.Geometry.BoundingBox, Trail.Feature.Geometry.BoundingBox);
                MapControl.Navigator.NavigateTo(bb);

                // Details starts as the active tab.
                DetailsEnabled = false;

                await Task.Run(async () =>
                {
                    await GetTrailSections(Trail.id);
                    foreach (Section section in Trail.Sections)
                    {
                        // Amenities are requested one section at a time, using each section's Id
                        // assigned in GetTrailSections.
                        var amenities = await GetAmenities(Trail.id, section);
                        section.Amenities = new List<Amenity>(amenities);
                    }
                });
                

            }
            catch (Exception e) {
                await Application.Current.MainPage.DisplayAlert("Error", $"Error loading data: {e.Message}", "OK");
            }
        }



        #region Get Amenities and Trail Sections
        /// <summary>
        /// Builds one Section per line in the elevation chart geometry. Three lists stay aligned by
        /// index: the chart lines (converted to feet when imperial units are in use), the trail's
        /// 4D lines, and the drawn Mapsui lines. The chart and 4D geometries must have the same
        /// shape (single or multi) and the same number of parts as the trail feature, or the casts
        /// and indexing below fail.
        /// </summary>
        private async Task GetTrailSections(int id)
        {
            var dataStore = new TrailsDataStore();
            var elevation = await dataStore.GetTrailElevationAsync(id);

            Wkx.Geometry geom = MapHelpers.GetWkxGeometry(elevation.chart);
            Wkx.Geometry geom4d = Trail.geom_4d;

            List<Wkx.LineString> geomLines = new List<Wkx.LineString>();
            List<Wkx.LineString> geom4dLines = new List<Wkx.LineString>();
            List<Mapsui.Geometries.LineString> mapsuiLines = new List<Mapsui.Geometries.LineString>();
            if (geom.GetType() == typeof(Wkx.MultiLineString))
            {
                //Imperial
                if (unitMulti == 3.28084)
                { geom = MapHelpers.ConvertChartToImperial((Wkx.MultiLineString)geom, unitMulti); }
                geomLines = ((Wkx.MultiLineString)geom).Geometries;
                geom4dLines = ((Wkx.MultiLineString)geom4d).Geometries;
                mapsuiLines = ((Mapsui.Geometries.MultiLineString)Trail.Feature.Geometry).LineStrings.ToList();
            }
            else
            {
                //Imperial
                if (unitMulti == 3.28084)
                { geom = MapHelpers.ConvertChartLineToImperial((Wkx.LineString)geom, unitMulti); }
                geomLines.Add((Wkx.LineString)geom);
                geom4dLines.Add((Wkx.LineString)geom4d);
                mapsuiLines.Add((Mapsui.Geometries.LineString)Trail.Feature.Geometry);
            }

          

            // Arrow flags tell the view whether a previous or next section exists. The first
            // section has no left arrow and the last has no right arrow. With a single section,
            // only the first branch runs, so it shows a right arrow and no left arrow.
            foreach (Wkx.LineString line in geomLines)
            {
                var currIndex = geomLines.IndexOf(line) + 1;
                var hasLeftArrow = true;
                var hasRightArrow = true;

                if (geomLines.IndexOf(line) == 0)
                {
                    hasLeftArrow = false;
                    hasRightArrow = true;
                }
                else if (geomLines.IndexOf(line) == geomLines.Count - 1)
                {
                    hasLeftArrow = true;
                    hasRightArrow = false;
                }

                // For the second of three lines this yields Id 2, named "Trail Section 2 of 3".
                // Length is the M value of the 4D line's last point, that is, the measure at the
                // end of the section.
                NordaVio.Mobile.Models.Trails.Section s = new NordaVio.Mobile.Models.Trails.Section
                {
                    Id = currIndex,
                    Chart = GetSectionChart(line.Points),
                    Geometry = line,
                    geom_4d = geom4dLines[geomLines.IndexOf(line)],
                    MapsuiGeom = mapsuiLines[geomLines.IndexOf(line)],
                    Name = $"Trail Section {currIndex} of {geomLines.Count}",
                    TotalSections = geomLines.Count,
                    Length = (double)geom4dLines[geomLines.IndexOf(line)].Points[geom4dLines[geomLines.IndexOf(line)].Points.Count - 1].M,
                    LeftArrow = hasLeftArrow,
                    RightArrow = hasRightArrow
                };

                Trail.Sections.Add(s);
            }
        }

        /// <summary>
        /// Fetches the amenities for one section, then positions them against that section's 4D
        /// line, which carries the measures used for station values.
        /// </summary>
        private async Task<List<Amenity>> GetAmenities(int id, Section sec) {
            var dataStore = new AmenitiesDataStore();
            List<Amenity> amenities = new List<Amenity>(await dataStore.GetAmenitiesAsync(id, sec.Id));
            //Get all the amenities and calculate the Station and Offset, then save to list to update UI
            return GetStationOffset(amenities, sec.geom_4d);
        }

        /// <summary>
        /// For each amenity, finds the closest pair between its vertices and the section's points.
        /// It records the station (the formatted M of that section point), the raw M used for
        /// sorting, the formatted offset, and the section point itself. Multi geometries keep the
        /// part whose closest pair has the smallest haversine distance. The list comes back ordered
        /// along the trail by ascending M.
        /// </summary>
        private List<Amenity> GetStationOffset(List<Amenity> amenities, Wkx.LineString section)
        {
            foreach (var amenity in amenities)
            {

                //Get the Nearest Point on the Section Line to the amenity geometry, get the point index on the section linestring.
                if (amenity.Feature.Geometry.GetType() == typeof(Polygon))
                {
                    NearstPntInfo newInfo = GetStationOffsetDistances((((LineString)((Polygon)amenity.Feature.Geometry).ExteriorRing).Vertices), section.Points);
                    amenity.station = newInfo.Station;
                    amenity.stationDistance = (double)newInfo.MinSectionPnt.M;
                    amenity.offset = newInfo.Offset;
                    amenity.NearestPnt = new Point { X = (double)newInfo.MinSectionPnt.X, Y = (double)newInfo.MinSectionPnt.Y };
                }
                else if (amenity.Feature.Geometry.GetType() == typeof(MultiPolygon))
                {
                    // Large starting value, so the first part always sets the fields and later
                    // parts replace them only when strictly closer.
                    double minDist = 9999999999.99;
                
                    foreach (Polygon poly in ((MultiPolygon)amenity.Feature.Geometry).Polygons)
                    {
                        NearstPntInfo newInfo = GetStationOffsetDistances(((LineString)(poly.ExteriorRing)).Vertices, section.Points);
                        if (minDist > newInfo.NewDistance)
                        {
                            amenity.station = newInfo.Station;
                            amenity.stationDistance = (double)newInfo.MinSectionPnt.M;
                            amenity.offset = newInfo.Offset;
                            minDist = newInfo.NewDistance;
                            amenity.NearestPnt = new Point { X = (double)newInfo.MinSectionPnt.X, Y = (double)newInfo.MinSectionPnt.Y };
                        }
                    }
             
               }
                else if (amenity.Feature.Geometry.GetType() == typeof(MultiLineString))
                {
                    double minDist = 9999999999.99;
                
                    foreach(LineString l in ((MultiLineString)amenity.Feature.Geometry).LineStrings) {
                        NearstPntInfo newInfo = GetStationOffsetDistances(l.Vertices, section.Points);
                        if (minDist > newInfo.NewDistance)
                        {
                            amenity.station = newInfo.Station;
                            amenity.stationDistance = (double)newInfo.MinSectionPnt.M;
                            amenity.offset = newInfo.Offset;
                            amenity.NearestPnt = new Point { X = (double)newInfo.MinSectionPnt.X, Y = (double)newInfo.MinSectionPnt.Y };
                            minDist = newInfo.NewDistance;
                        }
                    }
                        
                 
                }
                else if (amenity.Feature.Geometry.GetType() == typeof(LineString))
                {
                    NearstPntInfo newInfo = GetStationOffsetDistances(((LineString)(amenity.Feature.Geometry)).Vertices, section.Points);
                    amenity.station = newInfo.Station;
                    amenity.stationDistance = (double)newInfo.MinSectionPnt.M;
                    amenity.offset = newInfo.Offset;
                    amenity.NearestPnt = new Point { X = (double)newInfo.MinSectionPnt.X, Y = (double)newInfo.MinSectionPnt.Y };
                }
                else
                {
                    // Every geometry type not handled above is cast to Point here.
                    NearstPntInfo newInfo = GetStationOffsetDistances(new List<Point> { (Point)amenity.Feature.Geometry }, section.Points);
                    amenity.station = newInfo.Station;
                    amenity.stationDistance = (double)newInfo.MinSectionPnt.M;
                    amenity.offset = newInfo.Offset;
                    amenity.NearestPnt = new Point { X = (double)newInfo.MinSectionPnt.X, Y = (double)newInfo.MinSectionPnt.Y };
                }
            }

            return amenities.OrderBy(x => x.stationDistance).ToList();
        }

        /// <summary>
        /// Result of one nearest-point search. Station and Offset are display strings, NewDistance
        /// is the raw haversine distance used to compare parts, and MinSectionPnt keeps the section
        /// point along with its M.
        /// </summary>
        public class NearstPntInfo { 
        
            public string Station { get; set; }
            public string Offset { get; set; }
            public double NewDistance { get; set; }
            public GeoPoint MinSectionPnt { get; set; }

        }

        /// <summary>
        /// Brute-force search over every vertex and section point pair, O(vertices × points), using
        /// planar distance in projected map coordinates. Only the winning pair is then converted to
        /// longitude and latitude for a haversine distance. Because the comparison is strict, ties
        /// keep the first pair found.
        /// </summary>
        private NearstPntInfo GetStationOffsetDistances(IList<Point> vertices, List<GeoPoint> points)
        {
            Point minVertPnt = new Point();
            GeoPoint minSectionPnt = new GeoPoint();
            double dist = 99999999999999.98;
            double newDist;
            foreach (var vert in vertices)
            {
                foreach (var pnt in points)
                {
                    newDist = Math.Sqrt(Math.Pow((double)pnt.X - vert.X, 2) + Math.Pow((double)pnt.Y - vert.Y, 2));
                    if (newDist < dist)
                    {
                        dist = newDist;
                        minVertPnt = vert;
                        minSectionPnt = pnt;
                    }
                }
            }

            var miniLatLon = SphericalMercator.ToLonLat(minVertPnt.X, minVertPnt.Y);
            var secLatLon = SphericalMercator.ToLonLat((double)minSectionPnt.X, (double)minSectionPnt.Y);
            double dist1 = DistanceUtils.HaversineDistance(miniLatLon.Y, miniLatLon.X, secLatLon.Y, secLatLon.X);
            // The offset is the true ground distance from the amenity to the trail, formatted in
            // the user's units; the station is the section point's measure, formatted the same
            // way.
            string offset = DistanceFormat.FormatDistance(dist1, _settingsService.UseMetricDistance);
            string station = DistanceFormat.FormatDistance((double)minSectionPnt.M, _settingsService.UseMetricDistance);
            return new NearstPntInfo { Station = station, Offset = offset, NewDistance = dist1, MinSectionPnt = minSectionPnt };
        }
        #endregion Get Amenities and Trail Sections
        #endregion Load the Map

        #region Amenity Tapped and Section Changed
        //Amenity Treatments
        private void AmenityTapped(Amenity Amenity)
        {
            // Like LoadMapCommand, this changes the opacity on the amenity feature's own first
            // style. The "Amenity" layer is cleared first, so only the tapped amenity stays
            // highlighted.
            var style = Amenity.Feature.Styles.FirstOrDefault();
            style.Opacity = 0.5f;
            RefreshLayer(new ObservableCollection<IFeature> { Amenity.Feature }, style, "Amenity", true);
            // Zooms using both the amenity's extent and the extent of its nearest trail point, so
            // the view relates the amenity to the trail.
            MapControl.Navigator.NavigateTo(MapHelpers.BufferExtent(Amenity.Feature.Geometry.BoundingBox, Amenity.NearestPnt.BoundingBox));
            
        }

        /// <summary>
        /// Called when the selected section changes. It swaps in that section's chart, sizes the
        /// labels through the native font service, draws the section in cyan on its own layer,
        /// clears any amenity highlight and zooms to the section. An index outside Trail.Sections
        /// is caught and shown as an error.
        /// </summary>
        private async Task ExecuteSelectedSection()
        {
            try
            {
                Chart = Trail.Sections[SelectedSection].Chart;

                var nativeFont = DependencyService.Get<INativeFont>();
                Chart.LabelTextSize = nativeFont.GetNativeSize(12);
                TrailBB = Trail.Sections[SelectedSection].Feature.Geometry.BoundingBox;

                ObservableCollection<IFeature> features = new ObservableCollection<IFeature>();
                features.Add(Trail.Sections[SelectedSection].Feature);
                var style = new VectorStyle
                {
                    Fill = null,
                    Outline = null,
                    Line = { Color = Mapsui.Styles.Color.Cyan, Width = 3 }
                };
                style.Opacity = 0.5f;


                RefreshLayer(features, style, "Selected Section", true);
                RemoveLayer("Amenity");

                MapControl.Navigator.NavigateTo(MapHelpers.BufferExtent(TrailBB, TrailBB));
            }
            catch (Exception e) {

                await Application.Current.MainPage.DisplayAlert("Error", $"Error loading trail section data: {e.Message}", "OK");
            }
        }
        #endregion Amenity Tapped and Section Changed

        #region Update Map Methods

        /// <summary>
        /// Does nothing when no layer has the given name.
        /// </summary>
        private void RemoveLayer(string layerName) {
            var layer = this.MapControl.Map.Layers.FirstOrDefault(l => l.Name == layerName);
            if (layer != null)
            {
                this.MapControl.Map.Layers.Remove(layer);
            }
        }

        /// <summary>
        /// Reuses a layer found by name, which is treated as a WritableLayer, or adds a new one on
        /// top when none exists. With ClearCache set, the old features are removed so the layer
        /// shows only the ones passed in. SignalDataChanged is called only on the reuse path, to
        /// redraw a layer that is already shown.
        /// </summary>
        private void RefreshLayer(ObservableCollection<IFeature> features, IStyle style, string layerName, bool ClearCache)
        {
            var layer = this.MapControl.Map.Layers.FirstOrDefault(l => l.Name == layerName);
            if (layer != null)
            {
                if (ClearCache) { ((WritableLayer)layer).Clear(); }

                ((WritableLayer)layer).Style = style;
                foreach (IFeature feature in features)
                {

                    ((WritableLayer)layer).Add(feature);
                }
                ((WritableLayer)layer).SignalDataChanged();
            }
            else
            {
                var newLayer = new WritableLayer();
                newLayer.Style = style;
                newLayer.Name = layerName;

                foreach (IFeature feature in features)
                {
                    newLayer.Add(feature);
                }
                this.MapControl.Map.Layers.Add(newLayer);
            }
        }

        #endregion Update Map

        #region Elevation Point Methods
        /// <summary>
        /// Maps a touch at x across a chart of the given width to a point index in the selected
        /// section's chart line. It marks that point on the map and fills the three readouts. The
        /// section's Geometry X and Y are passed to FromLonLat, so they are read as longitude and
        /// latitude.
        /// </summary>
        public void RefreshElevationPnt(float x, double width)
        {
            int elevPntIndex = GetElevPntIndex(x, width);

            //get trail section coordinate.
            Feature elevPnt = CreateElevPntFeature((double)Trail.Sections[SelectedSection].Geometry.Points[elevPntIndex].X, (double)Trail.Sections[SelectedSection].Geometry.Points[elevPntIndex].Y);
            ObservableCollection<IFeature> features = new ObservableCollection<IFeature>();
            features.Add(elevPnt);
            var style = new SymbolStyle
            { 
                SymbolScale = 0.2
            };
            style.Opacity = 0.5f;
            style.Fill = new Mapsui.Styles.Brush(Mapsui.Styles.Color.Yellow);
            RefreshLayer(features, style, "Elevation Point", true);

            // Distance scales the section length by index/101. For example, index 50 on a 2000 m
            // section gives 2000 × 50 / 101 ≈ 990 m.
            Distance = "Distance: " + DistanceFormat.FormatDistance(Trail.Sections[SelectedSection].Length * (elevPntIndex / 101.0),  _settingsService.UseMetricDistance);
            Elevation = "Elevation: " + string.Format($"{Math.Round((double)Trail.Sections[SelectedSection].Geometry.Points[elevPntIndex].Z)} " + unit, 0);
            // At index 0 there is no previous point to measure a rise and run from, so Slope keeps
            // its last value.
            if (elevPntIndex != 0)
            {
                //get elevation change                    Rise                                         Run   
                double elev = ((double)Trail.Sections[SelectedSection].Geometry.Points[elevPntIndex].Z - (double)Trail.Sections[SelectedSection].Geometry.Points[elevPntIndex - 1].Z);
                double dist = ((double)Trail.Sections[SelectedSection].Geometry.Points[elevPntIndex].M - (double)Trail.Sections[SelectedSection].Geometry.Points[elevPntIndex - 1].M);
                // Slope is rise over run in percent: a 3-unit rise over 60 units of measure gives
                // 5%.
                Slope = string.Format($"Slope: {Math.Round((elev / dist) * 100, 2)}%");
            }

        }

        /// <summary>
        /// Removes the elevation marker layer and blanks the readouts, for when the user stops
        /// touching the chart.
        /// </summary>
        internal void StopPoint()
        {
            var layer = this.MapControl.Map.Layers.FirstOrDefault(l => l.Name == "Elevation Point");
            this.MapControl.Map.Layers.Remove(layer);
            Distance = string.Empty;
            Slope = string.Empty;
            Elevation = string.Empty;
        }

        /// <summary>
        /// Scales the touch fraction to 102 steps, subtracts one and clamps the result to 0–101.
        /// For example, x 50 on width 100 gives 0.5 × 102 = 51, so index 50. Convert.ToInt16 rounds
        /// rather than truncates.
        /// </summary>
        internal int GetElevPntIndex(float x, double width) {
            var position = x / width;
            int i = Convert.ToInt16(102 * position) - 1;
            if (i < 0)
            { i = 0; }
            else if (i >= 101)
            { i = 101; }

            return i;
        }

        private static Feature CreateElevPntFeature(double x, double y)
        {
            // The point is given its own dark grey style at scale 0.5; RefreshElevationPnt then
            // sets a yellow, smaller layer style as well.
            var pnt = SphericalMercator.FromLonLat(x, y);
            Feature feat = new Feature
            {
                Geometry = new Point(pnt.X, pnt.Y),
                Styles = new List<IStyle>
                {
                    new SymbolStyle
                    {
                        SymbolScale = 0.5,
                        Fill = new Mapsui.Styles.Brush(new Mapsui.Styles.Color(40, 40, 40))
                    }
                }
            };
            return feat;
        }

        #endregion Update Point
        #region Chart Methods
        /// <summary>
        /// Makes one chart entry per point. Each value is Z multiplied by unitMulti and by 10, and
        /// the shown label is the whole-number Z on the first point and every tenth point after it
        /// (0, 10, 20, ...). All other labels are left empty so the axis stays readable.
        /// </summary>
        private Microcharts.Chart GetSectionChart(List<GeoPoint> points)
        {
            var entries = new List<Microcharts.Entry>();

            int counter = 0;
            foreach (GeoPoint pnt in points)
            {
                string displayVal = string.Empty;
   

                if (counter == 0 || counter % 10 == 0)
                {
                    displayVal = Math.Round(Convert.ToDecimal(pnt.Z), 0).ToString();
                }

                entries.Add(new Microcharts.Entry((float)(pnt.Z * unitMulti * 10))
                {
                    Color = SKColor.Parse("#00ffa5"),
                    ValueLabel = displayVal
                }) ;
                counter++;
            }

            var chart = new LineChart();
            chart.Entries = entries;
            return chart;
        }
        #endregion
    }
}
