/*
 * Shows one saved track: it copies the navigation data into a TrackDetail, draws the track on a
 * Mapsui map, splits it into sections with elevation charts, and looks up amenities for each
 * section. InitializeAsync calls LoadMapCommand, which adds the basemap and track layers, then
 * builds the sections and their amenities off the UI thread. Later commands and the chart touch
 * handlers (RefreshElevationPnt, StopPoint) read those sections by the SelectedSection index. Map
 * layers are found by name, so the names "Selected Track", "Selected Section", "Amenity",
 * "Elevation Point" and the "Basemap:" prefix must stay consistent across methods.
 */
using Microcharts;
using Mapsui;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Projection;
using Mapsui.Providers;
using Mapsui.Styles;
using Mapsui.UI.Forms;
using Mapsui.Utilities;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NordaVio.Mobile.Helpers;
using NordaVio.Mobile.Map;
using NordaVio.Mobile.Models;
using NordaVio.Mobile.Models.Trails;
using NordaVio.Mobile.Services;
using NordaVio.Mobile.Services.Settings;
using NordaVio.Mobile.ViewModels.Base;
using Xamarin.Forms;
using Point = Mapsui.Geometries.Point;
using Entry = Microcharts.Entry;

namespace NordaVio.Mobile.ViewModels
{
    public class TrackDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Created in the constructor and read throughout for unit choice, basemap choice and auth
        /// tokens.
        /// </summary>
        private SettingsService _settingsService;

        /// <summary>
        /// Unit label and multiplier are fixed once in the constructor, so a later change to the
        /// metric setting only applies to a new instance.
        /// </summary>
        private string unit;
        /// <summary>
        /// 1.0 for metric, 3.28084 (feet per meter) for imperial; GetTrackSections tests for this
        /// exact value to decide whether to convert chart geometry.
        /// </summary>
        private double unitMulti;

        private TrackDetail track;
        private Chart chart;
        private string elevation;
        private string slope;
        private string distance;
        private bool isFavorited;
        /// <summary>
        /// Zero-based index into Track.Sections, while each Section.Id is one-based.
        /// </summary>
        private int selectedSection;
        /// <summary>
        /// The three tab flags are true for every tab except the one being shown, which
        /// ExecuteChangeTabCommand sets to false.
        /// </summary>
        private bool detailsEnabled = true;
        private bool amenitiesEnabled = true;
        private bool profileEnabled = true;

        public TrackDetailViewModel()
        {
            _settingsService = new SettingsService();
            unit = this._settingsService.UseMetricDistance ? "meters" : "feet";
            unitMulti = this._settingsService.UseMetricDistance ? 1.0 : 3.28084;
        }

        /// <summary>
        /// navigationData must be a SavedTracks; a failed cast or any load error is caught and
        /// shown as an alert. MapControl must already be assigned, because LoadMapCommand uses it
        /// directly.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            try
            {
                IsBusy = true;
                var savedTrack = (SavedTracks)navigationData;
                Title = savedTrack.name;
                // Derived values (elevation range, pace, the Web Mercator 4D geometry and the
                // Mapsui feature) are all computed here from the saved geometry; Sections starts
                // empty and is filled later by GetTrackSections.
                this.Track = new TrackDetail()
                {
                    activity = savedTrack.activity,
                    endtime = savedTrack.endtime,
                    geom = savedTrack.geom,
                    id = savedTrack.id,
                    name = savedTrack.name,
                    notes = savedTrack.notes,
                    shared = savedTrack.shared,
                    starttime = savedTrack.starttime,
                    trailid = savedTrack.trailid,
                    TrailName = savedTrack.TrailName,
                    userid = savedTrack.userid,
                    geomWKX = savedTrack.geomWKX,
                    imperialLength = savedTrack.imperialLength,
                    Time = savedTrack.Time,
                    imperialClimb = savedTrack.imperialClimb,
                    imperialFall = savedTrack.imperialFall,
                    imperialMaxElevation = TrailHelper.GetImperialMaxElevation(
                        savedTrack.geomWKX),
                    imperialMinElevation = TrailHelper.GetImperialMinElevation(
                        savedTrack.geomWKX),
                    imperialPace = TrailHelper.GetImperialPace(savedTrack.imperialLength,
                        savedTrack.Time),
                    geom_4d = TrailHelper.GetWkxGeomWebMercator(
                        savedTrack.geom, true),
                    Feature = TrailHelper.LoadTrail(savedTrack.geom),
                    Sections = new List<Section>()
                };

                await LoadMapCommand();
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error loading track information.", "OK");
            }
            finally
            {
                // Reset in finally so the busy indicator clears on both success and failure.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Each of these command properties builds a new Command every time it is read.
        /// </summary>
        public ICommand SelectedSectionChanged => new Command(async () => { await ExecuteSelectedSection(); });

        public ICommand ChangeTabCommand => new Command((tab) => ExecuteChangeTabCommand(tab));

        public ICommand ChangeBasemapCommand => new Command(async () => { await ExecuteChangeBasemapCommand(); });

        public ICommand ShareCommand => new Command(async () => { await ExecuteShareCommand(); });

        public ICommand DrivingDirectionCommand => new Command(() => { ExecuteDrivingDirectionCommand(); });

        public ICommand AmenityTappedCommand => new Command<Amenity>((amenity) => AmenityTapped(amenity));

        public ICommand AmenityDirectionsCommand => new Command((arg) => { ExecuteAmenityDirectionsCommand(arg); });

        public ICommand TrailDirectionsCommand => new Command(() => { ExecuteTrailDirectionsCommand(); });

        public ICommand DeleteTrackCommand => new Command(async () => { await ExecuteDeleteTrackCommand(); });

        /// <summary>
        /// Refreshes the token first so the delete call sends a current access token, then clears
        /// the back stack before navigating home. On failure the user sees the exception message
        /// and stays on this page.
        /// </summary>
        private async Task ExecuteDeleteTrackCommand()
        {
            try
            {
                IsBusy = true;
                await RefreshToken();
                var tracksDataStore = new TracksDataStore();
                await tracksDataStore.DeleteTrackAsync(_settingsService.AuthUserID, Track.id,
                    _settingsService.AuthAccessToken);
                await NavigationService.RemoveBackStackAsync();
                await NavigationService.NavigateToAsync<HomeViewModel>();
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error deleting track: " + e.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }
        
        /// <summary>
        /// Refreshes the stored tokens only when a saved expiry exists, that expiry is not later
        /// than the current UTC time, and a refresh token is present. An error response leaves the
        /// old tokens unchanged.
        /// </summary>
        private async Task RefreshToken()
        {
            var tokenDate = _settingsService.AuthRefreshTokenDate;
            if (String.IsNullOrEmpty(tokenDate))
            {
                return;
            }
            // The stored date is a string, parsed with the current culture.
            var convertedDate = Convert.ToDateTime(tokenDate);
            var updateTime = DateTime.Now;
            if (convertedDate <= updateTime.ToUniversalTime() &&
                !String.IsNullOrEmpty(_settingsService.AuthRefreshToken))
            {
                var identityDataStore = new IdentityDataStore();
                var newTokens = await identityDataStore.RefreshTokenAsync(_settingsService.AuthRefreshToken);
                if (newTokens.IsError)
                {
                    return;
                }
                _settingsService.AuthAccessToken = newTokens.AccessToken;
                _settingsService.AuthRefreshToken = newTokens.RefreshToken;
                // The new expiry is saved as a UTC string so the next call can parse and compare
                // it the same way.
                _settingsService.AuthRefreshTokenDate = newTokens.AccessTokenExpiration.ToUniversalTime().ToString();
            }
        }

        /// <summary>
        /// Prefers the first "parking" amenity found, checking sections in order; only if none
        /// exists does it fall back to the track's first vertex.
        /// </summary>
        private void ExecuteTrailDirectionsCommand()
        {
            foreach (var section in Track.Sections)
            {
                if (section.Amenities.Count > 0)
                {
                    Amenity amenity = section.Amenities.FirstOrDefault(x => x.description == "parking");
                    if (amenity != null)
                    {
                        this.AmenityDirections(amenity, Track.name);
                        return;
                    }
                }
            }

            Point findPoint = new Point();
            // Exact type checks: a LineString uses its start point, and anything else is treated
            // as a MultiLineString and uses the start of its first line.
            if (Track.Feature.Geometry.GetType() == typeof(LineString))
            {
                findPoint = ((LineString)Track.Feature.Geometry).StartPoint;
            }
            else
            {
                findPoint = ((MultiLineString)Track.Feature.Geometry).LineStrings[0].StartPoint;
            }

            // Track geometry is in Web Mercator, so it is converted back to longitude/latitude
            // before building the "lat,lon" string.
            var point = SphericalMercator.ToLonLat(findPoint.X, findPoint.Y);
            var latLong = $"{point.Y},{point.X}"; //apple maps expected format
            GetDrivingDirections(latLong, Track.name);
        }

        public MapControl MapControl { get; set; }

        /// <summary>
        /// Bounding box of the selected section, set by ExecuteSelectedSection and used to frame
        /// the map.
        /// </summary>
        public BoundingBox TrailBB { get; set; }

        public TrackDetail Track
        {
            get => track;
            set
            {
                track = value;
                RaisePropertyChanged(() => Track);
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
            get { return selectedSection; }
            set
            {
                selectedSection = value;
                RaisePropertyChanged(() => SelectedSection);
            }
        }

        /// <summary>
        /// Setters are internal, so only code in this assembly sets the map size.
        /// </summary>
        public double MapHeight { get; internal set; }
        public double MapWidth { get; internal set; }

        #region "Map"

        /// <summary>
        /// The basemap is added first so it sits under the track layer. The map's Home action and
        /// the first navigation both frame the same buffered track extent. Section and amenity
        /// loading runs in Task.Run and is awaited, so its exceptions still reach the catch below.
        /// </summary>
        public async Task LoadMapCommand()
        {
            try
            {
                MapControl.Map.RotationLock = true;
                //Add Base Map to the Map
                var baseMapStyle = BasemapHelper.GetNewBasemapLayer(_settingsService.DefaultBasemapLayer);
                MapControl.Map.Layers.Add(baseMapStyle);

                //Add Trail to Map
                var style = Track.Feature.Styles.FirstOrDefault();
                // This changes the opacity of the feature's own first style object, which is then
                // also used as the layer style.
                style.Opacity = 0.5f;

                RefreshLayer(new ObservableCollection<IFeature>() { Track.Feature }, style, "Selected Track", true);
                MapControl.Map.Home = n =>
                    n.NavigateTo(MapHelpers.BufferExtent(Track.Feature.Geometry.BoundingBox,
                        Track.Feature.Geometry.BoundingBox),
                        ScaleMethod.Fit);
                var myBB = MapHelpers.BufferExtent(Track.Feature.Geometry.BoundingBox,
                    Track.Feature.Geometry.BoundingBox);
                MapControl.Navigator.NavigateTo(myBB, ScaleMethod.Fit);

                // Marks the Details tab as the active tab once the map is ready.
                this.DetailsEnabled = false;

                await Task.Run(async () =>
                {
                    //Load Trail Elements (Section/Amenities) and Image
                    this.GetTrackSections();
                    foreach (var section in Track.Sections)
                    {
                        var Amenities = await this.GetAmenities(Track.id, section);
                        section.Amenities = new List<Amenity>(Amenities);
                    }
                });

            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error loading data: " + e.Message, "OK");
            }
        }

        /// <summary>
        /// Builds one Section per line of the track and keeps three parallel lists aligned by
        /// index: chart geometry (possibly converted to imperial), the 4D Web Mercator geometry and
        /// the Mapsui line. For example, a MultiLineString with 3 parts gives sections named "Track
        /// Section 1 of 3" to "Track Section 3 of 3".
        /// </summary>
        private void GetTrackSections()
        {
            // The part count passed to GetWkxChartGeometry is 1 for a single line, or the number
            // of parts of a MultiLineString.
            var count = 1;
                if (Track.Feature.Geometry.GetType() == typeof(MultiLineString))
                {
                    count = ((MultiLineString)Track.Feature.Geometry).NumGeometries;
                }

            var geometry = MapHelpers.GetWkxChartGeometry(Track.geom, count);
            var geometry4d = Track.geom_4d;
            var lineListWorkingChart = new List<Wkx.LineString>();
            var lineList4d = new List<Wkx.LineString>();
            var lineListMapsui = new List<LineString>();
            if (geometry.GetType() == typeof(Wkx.MultiLineString))
            {
                // Only the chart geometry is converted to imperial; the 4D and Mapsui geometries
                // keep their original units.
                if (unitMulti == 3.28084) //Imperial
                {
                    geometry = MapHelpers.ConvertChartToImperial((Wkx.MultiLineString)geometry, unitMulti);
                }

                lineListWorkingChart = ((Wkx.MultiLineString)geometry).Geometries;
                lineList4d = ((Wkx.MultiLineString)geometry4d).Geometries;
                // Assumes the Mapsui feature is also a MultiLineString here, so that index i
                // refers to the same part in all three lists.
                lineListMapsui = ((MultiLineString)Track.Feature.Geometry).LineStrings.ToList();
            }
            else
            {
                if (unitMulti == 3.28084) //Imperial
                {
                    geometry = MapHelpers.ConvertChartLineToImperial((Wkx.LineString)geometry, unitMulti);
                }

                lineListWorkingChart.Add((Wkx.LineString)geometry);
                lineList4d.Add((Wkx.LineString)geometry4d);
                lineListMapsui.Add((LineString)Track.Feature.Geometry);
            }

            foreach (var section in lineListWorkingChart)
            {
                // Ids are one-based, so the first line becomes section 1.
                var idx = lineListWorkingChart.IndexOf(section) + 1;
                var left = true;
                var right = true;
                // The first section has no left arrow and the last has no right arrow; middle
                // sections keep both.
                if (lineListWorkingChart.IndexOf(section) == 0)
                {
                    left = false;
                    right = true;
                }
                else if (lineListWorkingChart.IndexOf(section) == lineListWorkingChart.Count - 1)
                {
                    left = true;
                    right = false;
                }

                // Length is the M value of the last point in the 4D line, i.e. the measure at the
                // end of that section.
                var workingSec = new Section
                {
                    Id = idx,
                    Chart = this.GetSectionChart(section.Points),
                    Geometry = section,
                    geom_4d = lineList4d[lineListWorkingChart.IndexOf(section)],
                    MapsuiGeom = lineListMapsui[lineListWorkingChart.IndexOf(section)],
                    Name = $"Track Section {idx} of {lineListWorkingChart.Count}",
                    TotalSections = lineListWorkingChart.Count,
                    Length = lineList4d[lineListWorkingChart.IndexOf(section)].Points[lineList4d[lineListWorkingChart.IndexOf(section)].Points.Count - 1].M.Value,
                    LeftArrow = left,
                    RightArrow = right
                };
                Track.Sections.Add(workingSec);
            }
        }

        /// <summary>
        /// Fetches the amenities for one section by track id and section Id, then sets their
        /// station and offset against that section's 4D line.
        /// </summary>
        private async Task<List<Amenity>> GetAmenities(Guid id, Section sec)
        {
            var amenityDataStore = new AmenitiesDataStore();
            var amenities = new List<Amenity>(
                await amenityDataStore.GetTrackAmenitiesAsync(id, sec.Id));
            return GetStationOffset(amenities, sec.geom_4d);
        }

        /// <summary>
        /// Gives each amenity the station (M of the nearest section point), the offset to the track
        /// and the nearest track point. For polygons the exterior ring vertices are compared; for
        /// multi-geometries the part with the smallest offset wins. Any other geometry type is cast
        /// to a Point.
        /// </summary>
        private List<Amenity> GetStationOffset(List<Amenity> amenities, Wkx.LineString section)
        {
            foreach (var amenity in amenities)
            {
                if (amenity.Feature.Geometry.GetType() == typeof(Polygon))
                {
                    var info = this.GetStationOffsetDistances(
                        ((LineString)((Polygon)amenity.Feature.Geometry).ExteriorRing).Vertices, section.Points);
                    amenity.station = info.Station;
                    amenity.stationDistance = info.MinSectionPnt.M.Value;
                    amenity.offset = info.Offset;
                    amenity.NearestPnt =
                        new Point { X = info.MinSectionPnt.X.Value, Y = info.MinSectionPnt.Y.Value };
                }
                else if (amenity.Feature.Geometry.GetType() == typeof(MultiPolygon))
                {
                    // Large starting value so the first part's distance always replaces it.
                    var minDistance = 9999999999.99;
                    foreach (var polygon in ((MultiPolygon)amenity.Feature.Geometry).Polygons)
                    {
                        var info = this.GetStationOffsetDistances(
                            ((LineString)polygon.ExteriorRing).Vertices, section.Points);
                        if (minDistance > info.NewDistance)
                        {
                            amenity.station = info.Station;
                            amenity.stationDistance = info.MinSectionPnt.M.Value;
                            amenity.offset = info.Offset;
                            minDistance = info.NewDistance;
                            amenity.NearestPnt =
                                new Point { X = info.MinSectionPnt.X.Value, Y = info.MinSectionPnt.Y.Value };
                        }
                    }
                }
                else if (amenity.Feature.Geometry.GetType() == typeof(MultiLineString))
                {
                    var minDistance = 9999999999.99;
                    foreach (var line in ((MultiLineString)amenity.Feature.Geometry).LineStrings)
                    {
                        var info = this.GetStationOffsetDistances(
                            line.Vertices, section.Points);
                        if (minDistance > info.NewDistance)
                        {
                            amenity.station = info.Station;
                            amenity.stationDistance = info.MinSectionPnt.M.Value;
                            amenity.offset = info.Offset;
                            amenity.NearestPnt =
                                new Point { X = info.MinSectionPnt.X.Value, Y = info.MinSectionPnt.Y.Value };
                            minDistance = info.NewDistance;
                        }
                    }
                }
                else if (amenity.Feature.Geometry.GetType() == typeof(LineString))
                {
                    var info = this.GetStationOffsetDistances(
                        ((LineString)amenity.Feature.Geometry).Vertices, section.Points);
                    amenity.station = info.Station;
                    amenity.stationDistance = info.MinSectionPnt.M.Value;
                    amenity.offset = info.Offset;
                    amenity.NearestPnt =
                        new Point { X = info.MinSectionPnt.X.Value, Y = info.MinSectionPnt.Y.Value };
                }
                else
                {
                    var info = this.GetStationOffsetDistances(new List<Point> { (Point)amenity.Feature.Geometry }, section.Points);
                    amenity.station = info.Station;
                    amenity.stationDistance = info.MinSectionPnt.M.Value;
                    amenity.offset = info.Offset;
                    amenity.NearestPnt =
                        new Point { X = info.MinSectionPnt.X.Value, Y = info.MinSectionPnt.Y.Value };
                }
            }

            // Sorting by station puts amenities in order along the section.
            return amenities.OrderBy(x => x.stationDistance).ToList();
        }

        /// <summary>
        /// Result of a nearest-point search: formatted station and offset text, the raw offset as a
        /// number for comparing parts, and the matched section point.
        /// </summary>
        public class NearstPntInfo
        {
            public string Station { get; set; }
            public string Offset { get; set; }
            public double NewDistance { get; set; }
            public Wkx.Point MinSectionPnt { get; set; }
        }

        /// <summary>
        /// Brute-force search over every amenity vertex and every section point using straight-line
        /// distance in projected coordinates. For example, amenity vertex (0,0) against section
        /// points (3,4) and (1,1) gives distances 5 and about 1.41, so (1,1) is picked. Only the
        /// winning pair is then converted to lon/lat for a haversine offset.
        /// </summary>
        private NearstPntInfo GetStationOffsetDistances(IList<Point> vertices, List<Wkx.Point> points)
        {
            Point minTrackPnt = new Point();
            Wkx.Point minSectionPnt = new Wkx.Point();
            var distance = 99999999999999.0;

            foreach (var trackPnt in vertices)
            {
                foreach (var sectionPnt in points)
                {
                    var newDistance = Math.Sqrt(Math.Pow(sectionPnt.X.Value - trackPnt.X, 2) + Math.Pow(sectionPnt.Y.Value - trackPnt.Y, 2));
                    // Strict less-than keeps the first pair found when two distances are equal.
                    if (newDistance < distance)
                    {
                        distance = newDistance;
                        minTrackPnt = trackPnt;
                        minSectionPnt = sectionPnt;
                    }
                }
            }

            var offset = SphericalMercator.ToLonLat(minTrackPnt.X, minTrackPnt.Y);
            var stationPnt = SphericalMercator.ToLonLat(minSectionPnt.X.Value, minSectionPnt.Y.Value);
            // Haversine takes latitude first, so the Y values go before the X values.
            var newOffsetDistance = DistanceUtils.HaversineDistance(offset.Y, offset.X, stationPnt.Y, stationPnt.X);
            var newOffset = DistanceFormat.FormatDistance(newOffsetDistance, this._settingsService.UseMetricDistance);

            // Station is the section point's M value, i.e. the measure along the track up to that
            // point.
            var newStationDistance = DistanceFormat.FormatDistance(minSectionPnt.M.Value, this._settingsService.UseMetricDistance);


            return new NearstPntInfo { Station = newStationDistance, Offset = newOffset, NewDistance = newOffsetDistance, MinSectionPnt = minSectionPnt };
        }

        private void ExecuteAmenityDirectionsCommand(object arg)
        {
            this.AmenityDirections((Amenity)arg);
        }

        /// <summary>
        /// Uses the start of the geometry (first polygon, ring or line) as the destination. Any
        /// geometry type not listed keeps the default point. The amenity description is the label
        /// unless a name is passed in.
        /// </summary>
        private void AmenityDirections(Amenity Amenity, string locationName = null)
        {
            Point findPoint = new Point();
            if (Amenity.Feature.Geometry.GetType() == typeof(Polygon))
            {
                findPoint = ((LineString)((Polygon)Amenity.Feature.Geometry).ExteriorRing).StartPoint;
            }
            else if (Amenity.Feature.Geometry.GetType() == typeof(MultiPolygon))
            {
                findPoint = ((LineString)((MultiPolygon)Amenity.Feature.Geometry).Polygons[0].ExteriorRing).StartPoint;
            }
            else if (Amenity.Feature.Geometry.GetType() == typeof(MultiLineString))
            {
                findPoint = ((MultiLineString)Amenity.Feature.Geometry).LineStrings[0].StartPoint;
            }
            else if (Amenity.Feature.Geometry.GetType() == typeof(LineString))
            {
                findPoint = ((LineString)Amenity.Feature.Geometry).StartPoint;
            }
            else if (Amenity.Feature.Geometry.GetType() == typeof(Point))
            {
                findPoint = (Point)Amenity.Feature.Geometry;
            }

            var point = SphericalMercator.ToLonLat(findPoint.X, findPoint.Y);
            var latLong = $"{point.Y},{point.X}"; //apple maps expected format
            if (locationName == null)
            {
                locationName = Amenity.description;
            }

            GetDrivingDirections(latLong, locationName);
        }

        /// <summary>
        /// Uses the first vertex of the first section's feature, which is expected to be a
        /// LineString.
        /// </summary>
        private void ExecuteDrivingDirectionCommand()
        {
            var trackPoint =
                ((LineString)Track.Sections[0].Feature.Geometry).Vertices
                .FirstOrDefault();
            var point = SphericalMercator.ToLonLat(trackPoint.X, trackPoint.Y);
            var latLong = $"{point.Y},{point.X}"; //apple maps expected format
            GetDrivingDirections(latLong, Track.name);
        }

        /// <summary>
        /// The label is URI-escaped before being put into the query. iOS gets an Apple Maps URL
        /// with the name as query and the coordinates as search location; Android gets a geo: URI
        /// with the coordinates and the label in parentheses. Other platforms keep an empty string.
        /// </summary>
        private void GetDrivingDirections(string latlon, string location)
        {
            location = Uri.EscapeDataString(location ?? string.Empty);
            string navigationUri = string.Empty;
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    navigationUri = string.Format("http://maps.apple.com/maps?q={0}&sll={1}", location, latlon);
                    break;
                case Device.Android:
                    navigationUri = string.Format("geo:0,0?q={0}({1})", latlon, location);
                    break;
            }

            Device.OpenUri(new Uri(navigationUri));
        }

        private async Task ExecuteShareCommand()
        {
            // Sharing happens only when the track and both its id and name are present.
            if (Track != null && Track.id != null && Track.name != null)
            {
                await ShareHelper.ShareUri($"https://tracks-app.example/tracks/details/{Track.id}",
                    $"My NordaVio Track: {Track.name}");
            }
        }

        /// <summary>
        /// Basemap layers are recognised by the "Basemap:" name prefix. The layer is replaced only
        /// when a different map is chosen. It is inserted at index 0 so it stays under the track
        /// and highlight layers.
        /// </summary>
        private async Task ExecuteChangeBasemapCommand()
        {
            var result =
                await Application.Current.MainPage.DisplayActionSheet("Choose Base Map", "Cancel", null,
                    new string[] { "Open Street Map", "Google Aerial", "USGS Topo" });
            if (result == null || result == "Cancel")
            {
                return;
            }

            var existingBasemap = MapControl.Map.Layers.FirstOrDefault(l => l.Name.StartsWith("Basemap:"));
            if (existingBasemap.Name != "Basemap:" + result)
            {
                MapControl.Map.Layers.Remove(existingBasemap);
                var layer = BasemapHelper.GetNewBasemapLayer(result);
                MapControl.Map.Layers.Insert(0, layer);

                // Saved without the prefix so LoadMapCommand can rebuild the same basemap on the
                // next visit.
                _settingsService.DefaultBasemapLayer = layer.Name.Replace("Basemap:", "");
            }
        }

        /// <summary>
        /// Unknown tab names leave all three flags unchanged.
        /// </summary>
        private void ExecuteChangeTabCommand(object tab)
        {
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
            }
        }

        /// <summary>
        /// Shows the tapped amenity in the shared "Amenity" layer, replacing any earlier one. The
        /// map then fits an extent buffered from the amenity's bounding box and its nearest track
        /// point, so both are visible.
        /// </summary>
        private void AmenityTapped(Amenity Amenity)
        {
            var style = Amenity.Feature.Styles.FirstOrDefault();
            style.Opacity = 0.5f;
            RefreshLayer(new ObservableCollection<IFeature>() { Amenity.Feature }, style, "Amenity", true);
            MapControl.Navigator.NavigateTo(
                MapHelpers.BufferExtent(Amenity.Feature.Geometry.BoundingBox, Amenity.NearestPnt.BoundingBox),
                ScaleMethod.Fit);
        }

        /// <summary>
        /// Shows the chart and a cyan highlight for the section at SelectedSection. Any amenity
        /// highlight is removed, and the map zooms to that section. An index outside Sections
        /// throws and is reported in the alert.
        /// </summary>
        private async Task ExecuteSelectedSection()
        {
            try
            {
                Chart = Track.Sections[SelectedSection].Chart;
                var fontService = DependencyService.Get<INativeFont>();
                // Label size comes from the platform font service so chart text matches native
                // size 12.
                Chart.LabelTextSize = fontService.GetNativeSize(12);
                TrailBB = Track.Sections[SelectedSection].Feature.Geometry.BoundingBox;
                var features = new ObservableCollection<IFeature>();
                features.Add(Track.Sections[SelectedSection].Feature);
                //Selection style
                var sectionStyle = new VectorStyle
                {
                    Fill = null,
                    Outline = null,
                    Line = { Color = Mapsui.Styles.Color.Cyan, Width = 3 },
                    Opacity = 0.5f
                };
                this.RefreshLayer(features, sectionStyle, "Selected Section", true);
                this.RemoveLayer("Amenity");
                MapControl.Navigator.NavigateTo(MapHelpers.BufferExtent(TrailBB, TrailBB),
                    ScaleMethod.Fit);
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error loading trail section data: " + e.Message,
                    "OK");
            }
        }

        /// <summary>
        /// Does nothing when no layer has that name.
        /// </summary>
        private void RemoveLayer(string layerName)
        {
            var layer = MapControl.Map.Layers.FirstOrDefault(l => l.Name == layerName);
            if (layer != null)
            {
                MapControl.Map.Layers.Remove(layer);
            }
        }

        /// <summary>
        /// Layers are reused by name. An existing layer must be a WritableLayer. With ClearCache
        /// its features are replaced, otherwise the new ones are appended. SignalDataChanged makes
        /// it redraw. A missing layer is created and added on top of the others.
        /// </summary>
        private void RefreshLayer(ObservableCollection<IFeature> features, IStyle style, string layerName,
            bool ClearCache)
        {
            var layer = MapControl.Map.Layers.FirstOrDefault(l => l.Name == layerName);
            if (layer != null)
            {
                if (ClearCache)
                {
                    ((WritableLayer)layer).Clear();
                }

                layer.Style = style;
                foreach (var f in features)
                {
                    ((WritableLayer)layer).Add(f);
                }

                ((WritableLayer)layer).SignalDataChanged();
            }
            else
            {
                var newlayer = new WritableLayer();
                newlayer.Style = style;
                newlayer.Name = layerName;
                foreach (var f in features)
                {
                    newlayer.Add(f);
                }

                MapControl.Map.Layers.Add(newlayer);
            }
        }

        /// <summary>
        /// Moves the elevation marker to the point under the touch and updates the text. For
        /// example, Length 2000 with 50 points and index 24 gives a distance of 2000 × 25 / 50 =
        /// 1000. Slope compares this point with the one before it: a rise of 5 over 100 along M
        /// gives 5%. At index 0 Slope is left as it was.
        /// </summary>
        public void RefreshElevationPnt(float x, double width)
        {
            var pntIndex = this.GetElevPntIndex(x, width);
            // GetElevPntIndex can return up to 101, so the index is capped at the last point of a
            // shorter section.
            if (pntIndex > Track.Sections[SelectedSection].Geometry.Points.Count - 1)
            {
                pntIndex = Track.Sections[SelectedSection].Geometry.Points.Count - 1;
            }

            var point = CreateElevPntFeature(
                Track.Sections[SelectedSection].Geometry.Points[pntIndex].X.Value,
                Track.Sections[SelectedSection].Geometry.Points[pntIndex].Y.Value);
            var elevlayer = new ObservableCollection<IFeature>();
            elevlayer.Add(point);
            var elevstyle = new SymbolStyle
            {
                SymbolScale = 0.2,
                Opacity = 0.5f,
                Fill = new Mapsui.Styles.Brush(Mapsui.Styles.Color.Yellow)
            };
            this.RefreshLayer(elevlayer, elevstyle, "Elevation Point", true);
            Distance =
                "Distance: " + DistanceFormat.FormatDistance(
                    Track.Sections[SelectedSection].Length * ((pntIndex + 1d) / Track.Sections[SelectedSection].Geometry.Points.Count), _settingsService.UseMetricDistance);
            Elevation = "Elevation: " + string.Format("{0} " + unit,
                            Math.Round(Track.Sections[SelectedSection].Geometry.Points[pntIndex].Z.Value), 0);
            if (pntIndex != 0)
            {
                var distanceDiffv = Track.Sections[SelectedSection].Geometry.Points[pntIndex].Z.Value -
                                    Track.Sections[SelectedSection].Geometry.Points[pntIndex - 1].Z.Value;
                var distanceDiffh = Track.Sections[SelectedSection].Geometry.Points[pntIndex].M.Value -
                                    Track.Sections[SelectedSection].Geometry.Points[pntIndex - 1].M.Value;
                var currentSlope = distanceDiffv / distanceDiffh * 100;
                Slope = string.Format("Slope: {0}%", Math.Round(currentSlope, 2));
            }
        }

        /// <summary>
        /// Removes the marker layer and clears the three text values when the touch ends.
        /// </summary>
        internal void StopPoint()
        {
            var elevLayer = MapControl.Map.Layers.FirstOrDefault(l => l.Name == "Elevation Point");
            MapControl.Map.Layers.Remove(elevLayer);

            this.Distance = string.Empty;
            this.Slope = string.Empty;
            this.Elevation = string.Empty;
        }

        /// <summary>
        /// Turns a touch x position into a point index, kept between 0 and 101. For example, x 150
        /// on width 300 gives 0.5, then 102 × 0.5 = 51, then minus one, so 50.
        /// </summary>
        internal int GetElevPntIndex(float x, double width)
        {
            var percDist = x / width;
            // Convert.ToInt16 rounds the double to the nearest whole number, with halves going to
            // the even number.
            var indexPnt = Convert.ToInt16(102 * percDist) - 1;
            if (indexPnt < 0)
            {
                return 0;
            }

            if (indexPnt > 101)
            {
                return 101;
            }

            return indexPnt;
        }

        /// <summary>
        /// x and y are taken as longitude/latitude and projected to Web Mercator to match the map.
        /// </summary>
        private static Feature CreateElevPntFeature(double x, double y)
        {
            var geom = SphericalMercator.FromLonLat(x, y);
            return new Feature
            {
                Geometry = new Point(geom.X, geom.Y),
                Styles = new List<IStyle>
                {
                    new SymbolStyle
                    {
                        SymbolScale = 0.5,
                        Fill = new Mapsui.Styles.Brush(new Mapsui.Styles.Color(40, 40, 40, 255))
                    }
                }
            };
        }
         
        #endregion

        /// <summary>
        /// Makes one chart entry per point. The entry value is Z × unitMulti × 10, so Z 123.4 in
        /// metric gives 1234. Value labels are set only on every tenth point (index 0, 10, 20 and
        /// so on) to keep the axis readable.
        /// </summary>
        private Chart GetSectionChart(List<Wkx.Point> points)
        {
            var entries = new List<Entry>();

            var idx = 0;
            foreach (var pnt in points)
            {
                var label = string.Empty;
                var hlabel = string.Empty;
                if (idx == 0 || idx % 10 == 0)
                {
                    label = Math.Round(Convert.ToDecimal(pnt.Z), 0).ToString();
                    hlabel = Math.Round(Convert.ToDecimal(pnt.M * this.unitMulti), 0).ToString();
                }

                entries.Add(new Entry((float)(pnt.Z * this.unitMulti * 10))
                {
                    Color = SKColor.Parse("#00ffa5"),
                    ValueLabel = label,
                });

                idx = idx + 1;
            }

            var chart = new LineChart { Entries = entries };

            return chart;
        }
    }
}
