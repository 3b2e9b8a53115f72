/*
 * Records a hike from geolocator position updates and draws it on a Mapsui map. Starting
 * subscribes Geolocator_PositionChanged and begins listening. Each accepted fix adds to Distance,
 * refreshes the distance and elapsed-time labels, appends a GPS point to CurrentHike, and redraws
 * the "GPS Point" and "GPS Line" layers on MapControl. Stopping unsubscribes, ends the foreground
 * notification and marks the last point. Clearing replaces the hike and removes both layers.
 * CurrentHike, Distance, PrevTimeStamp and those two layer names are the state shared across these
 * paths.
 */
using Acr.UserDialogs;
using BruTile;
using Mapsui;
using System;
using NordaVio.Mobile.Models;
using System.Windows.Input;
using NordaVio.Mobile.Helpers;
using Xamarin.Forms;
using Mapsui.UI.Forms;
using Xamarin.Forms.Xaml;
using NordaVio.Mobile.ViewModels.Base;
using NordaVio.Mobile.Map;
using System.Linq;
using Plugin.Geolocator.Abstractions;
using Plugin.Geolocator;
using System.Threading.Tasks;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;
using NordaVio.Mobile.Models.Trails;
using Mapsui.Projection;
using Mapsui.Providers;
using Mapsui.Layers;
using Mapsui.Styles;
using Mapsui.Utilities;

namespace NordaVio.Mobile.ViewModels
{
    public class TrackingViewModel : ViewModelBase
    {
        /// <summary>
        /// A hike exists from construction, so the position handler can append points without a
        /// null check. Its timestamp is set again at the first start if no points were recorded
        /// yet.
        /// </summary>
        public TrackingViewModel()
        {
            // Start a new hike
            CurrentHike = new Hike
            {
                Points = new System.Collections.ObjectModel.ObservableCollection<GPS>(),
                RecordedTimeStamp = DateTime.UtcNow
            };

            ElapsedTime = "0s";
            Distance = 0.00;
        }

        /// <summary>
        /// Each read builds a new Command. The toggle picks start or stop from IsTracking at the
        /// moment it runs.
        /// </summary>
        public ICommand StartStopTracking
        {
            get
            {
                return new Command(async () => await ExecuteStartStopTrackingCommandAsync());
            }
        }

        public ICommand StartTracking
        {
            get
            {
                return new Command(async () => await ExecuteStartTrackingCommandAsync());
            }
        }

        public ICommand StopTracking
        {
            get
            {
                return new Command(async () => await ExecuteStopTrackingCommandAsync());
            }
        }

        public ICommand ClearTrackPoints
        {
            get
            {
                return new Command(() => ExecuteClearTrackPointsAsync());
            }
        }

        /// <summary>
        /// CurrentHike is given a new Hike instead of emptying Points, so code still holding the
        /// old Points collection keeps the old fixes. Listening is not stopped here: if tracking is
        /// on, the next fix starts the new hike from Distance 0 and recreates both layers.
        /// </summary>
        public void ExecuteClearTrackPointsAsync()
        {
            CurrentHike = new Hike
            {
                Points = new System.Collections.ObjectModel.ObservableCollection<GPS>(),
                RecordedTimeStamp = DateTime.UtcNow
            };

            RemoveLayer("GPS Point");
            RemoveLayer("GPS Line");

            ElapsedTime = "0s";
            Distance = 0.00;
            DistanceLabelImperial = string.Empty;
        }

        public Hike CurrentHike { get; private set; }

        public Trail Trail { get; set; }

        public MapControl MapControl { get; set; }

        public double MapHeight { get; set; }
        public double MapWidth { get; set; }

        private bool isTracking;

        public bool IsTracking
        {
            get { return isTracking; }
            set
            {
                isTracking = value;
                RaisePropertyChanged(() => IsTracking);
            }
        }

        private track trackToSave;

        public track TrackToSave
        {
            get { return trackToSave; }
            set
            {
                trackToSave = value;
                RaisePropertyChanged(() => TrackToSave);
            }
        }

        private string elapsedTime;
        public string ElapsedTime
        {
            get { return elapsedTime; }
            set
            {
                elapsedTime = value;
                RaisePropertyChanged(() => ElapsedTime);
            }
        }

        private double distance;
        public double Distance
        {
            get { return distance; }
            set
            {
                distance = value;
                RaisePropertyChanged(() => Distance);
            }
        }

        private string distanceLabelMetric;
        /// <summary>
        /// Holds the UTC timestamp of the last accepted fix, so a repeated report of the same fix
        /// is ignored by the handler.
        /// </summary>
        public DateTime PrevTimeStamp;

        public string DistanceLabelMetric
        {
            get { return distanceLabelMetric; }
            set
            {
                distanceLabelMetric = value;
                RaisePropertyChanged(() => DistanceLabelMetric);
            }
        }

        private string distanceLabelImperial;
        public string DistanceLabelImperial
        {
            get { return distanceLabelImperial; }
            set
            {
                distanceLabelImperial = value;
                RaisePropertyChanged(() => DistanceLabelImperial);
            }
        }

        private string distanceUnits;
        public string DistanceUnits
        {
            get { return distanceUnits; }
            set
            {
                distanceUnits = value;
                RaisePropertyChanged(() => DistanceUnits);
            }
        }

        private ICommand startTrackingTripCommand;
        /// <summary>
        /// Unlike the Command properties above, this is created once and cached in its field.
        /// </summary>
        public ICommand StartTrackingCommand
        {
            get
            {
                return startTrackingTripCommand ?? (startTrackingTripCommand = new RelayCommand(async () => await ExecuteStartTrackingCommandAsync(), null));
            }
        }

        private ICommand stopTrackingTripCommand;
        public ICommand StopTrackingCommand
        {
            get
            {
                return stopTrackingTripCommand ?? (stopTrackingTripCommand = new RelayCommand(async () => await ExecuteStopTrackingCommandAsync(), null));
            }
        }

        public async Task ExecuteStartStopTrackingCommandAsync()
        {
            if (IsTracking)
            {
                await ExecuteStopTrackingCommandAsync();
            }
            else
            {
                await ExecuteStartTrackingCommandAsync();
            }
        }

        /// <summary>
        /// Any running listener is stopped first, so listening restarts with the settings below.
        /// </summary>
        async Task ExecuteStartTrackingCommandAsync()
        {
            try
            {
                // Stop listening if already listening
                if (Geolocator.IsListening)
                {
                    await Geolocator.StopListeningAsync();
                }

                if (Geolocator.IsGeolocationAvailable)
                {
                    // On Android the enabled check is skipped and only availability is required.
                    if ((CrossDeviceInfo.Current.Platform == Platform.Android) || Geolocator.IsGeolocationEnabled)  // Only need to do this check on iOS
                    {
                        // The clock runs from the first start of the recording.
                        if (CurrentHike.Points.Count == 0)
                        {
                            // Only an empty hike resets the clock. Resuming after a stop keeps the
                            // first start time, so elapsed time includes the paused span.
                            CurrentHike.RecordedTimeStamp = DateTime.UtcNow;
                        }
                        // High accuracy
                        Geolocator.DesiredAccuracy = 10; // Meters
                        Geolocator.PositionChanged += Geolocator_PositionChanged;
                        // Start listening for changes
                        // note that "useBackground" is true, which will allow background updates to still 
                        // happen even when the app goes into the background
                        await Geolocator.StartListeningAsync(new TimeSpan(
                                    0,
                                    0,
                                    0,
                                    3),
                                5,
                                true, new ListenerSettings
                                {
                                    AllowBackgroundUpdates = true
                                });


                        IsTracking = true;

                        // Returning here skips the alert below, which is reached only when
                        // geolocation is unavailable or not enabled.
                        return;
                    }
                }

                UserDialogs.Instance.Alert("Please ensure that geolocation is enabled and permissions are allowed for NordaVio to start a recording.", "Geolocation Disabled", "OK");
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert("Error: " + ex.Message, "Alert", "OK");
            }
        }

        /// <summary>
        /// The handler is removed after listening stops, so no further fixes are appended.
        /// </summary>
        public async Task ExecuteStopTrackingCommandAsync()
        {
            await Geolocator.StopListeningAsync();
            Geolocator.PositionChanged -= Geolocator_PositionChanged;

            DependencyService.Get<INativeNotificationService>().StopForegroundNotificationService();

            IsTracking = false;

            // The final point is flagged as a stop only when the hike has at least two points; a
            // single point stays unflagged.
            if (CurrentHike.Points.Count > 1)
            {
                CurrentHike.Points.LastOrDefault().StopPoint = true;
            }
        }

        public IGeolocator Geolocator => CrossGeolocator.Current;

        void Geolocator_PositionChanged(object sender, PositionEventArgs e)
        {
            try
            {
                // Fixes with accuracy worse than 15 are dropped, although 10 is the requested
                // accuracy.
                if (e.Position.Accuracy <= 15)
                {
                    if (PrevTimeStamp == e.Position.Timestamp.UtcDateTime)
                        return;

                    PrevTimeStamp = e.Position.Timestamp.UtcDateTime;
                    double dist = 0;
                    GPS lastPnt = null;

                    if (CurrentHike.Points.Count > 0)
                    {
                        lastPnt = CurrentHike.Points[CurrentHike.Points.Count - 1];
                        // Each segment is measured from the previous stored point and added to the
                        // running Distance. The notification is updated only from the second
                        // accepted fix onward.
                        dist = DistanceUtils.HaversineDistance(e.Position.Latitude, e.Position.Longitude, lastPnt.Latitude, lastPnt.Longitude);
                        Distance += dist;

                        DependencyService.Get<INativeNotificationService>().UpdatedNotification(DistanceFormat.FormatFeetDistance(Distance));
                    }

                    // Both labels are rebuilt from the running total on every accepted fix,
                    // including the first, where Distance is still 0.
                    DistanceLabelMetric = DistanceFormat.FormatLengthDistance(Distance, true);
                    DistanceLabelImperial = DistanceFormat.FormatFeetDistance(Distance);

                    // ID is the count before the add, which gives 0, 1, 2 and so on in arrival
                    // order.
                    GPS pnt = new GPS
                    {
                        ID = CurrentHike.Points.Count(),
                        Accuracy = e.Position.Accuracy,
                        Altitude = e.Position.Altitude,
                        AltitudeAccuracy = e.Position.AltitudeAccuracy,
                        Heading = e.Position.Heading,
                        Latitude = e.Position.Latitude,
                        Longitude = e.Position.Longitude,
                        Speed = e.Position.Speed,
                        Timestamp = e.Position.Timestamp.UtcDateTime,
                        StopPoint = false
                    };

                    CurrentHike.Points.Add(pnt);

                    // Measured against the hike start. For example, 45 s gives "45s", 125 s gives
                    // "2m 5s", and 3725 s gives "1h 2m"; the seconds are dropped past one hour.
                    var elapsedTime = pnt.Timestamp - CurrentHike.RecordedTimeStamp;

                    if (elapsedTime.TotalMinutes < 1)
                    {
                        ElapsedTime = string.Format("{0}s", elapsedTime.Seconds);
                    }
                    else if (elapsedTime.TotalHours < 1)
                    {
                        ElapsedTime = string.Format("{0}m {1}s", elapsedTime.Minutes, elapsedTime.Seconds);
                    }
                    else
                    {
                        ElapsedTime = string.Format("{0}h {1}m", (int)elapsedTime.TotalHours, elapsedTime.Minutes);
                    }

                    if (MapControl.Map != null)
                    {
                        var extent = MapControl.Viewport.Extent;
                        var maxLonLat = SphericalMercator.ToLonLat(extent.MaxX, extent.MaxY);
                        var minLonLat = SphericalMercator.ToLonLat(extent.MinX, extent.MinY);
                        // Check scale
                        var zoomLevel = Convert.ToInt32((float)Math.Log(78271.51696401954 / MapControl.Viewport.Resolution, 2));

                        // Load GPS Point in a layer
                        var feature = gpsHelper.LoadGpsPointGeometry(e.Position, pnt.ID);
                        // ClearCache is false, so each fix adds one more point feature to the
                        // point layer.
                        RefreshLayer(feature, feature.Styles.FirstOrDefault(), "GPS Point", false);

                        // The line is rebuilt from all point features every fix rather than
                        // extended by one segment.
                        AppendGPSLineLayer("GPS Point", "GPS Line");

                        // The map pans to the new point when it falls outside the visible extent
                        // or the zoom is below 16. This only happens while IsTracking is true.
                        if (e.Position.Latitude > maxLonLat.Y && IsTracking
                            || e.Position.Latitude < minLonLat.Y && IsTracking
                            || e.Position.Longitude > maxLonLat.X && IsTracking
                            || e.Position.Longitude < minLonLat.X && IsTracking
                            || zoomLevel < 16 && IsTracking)
                        {
                            // Pan to location
                            MapControl.Navigator.NavigateTo(MapHelpers.BufferExtent(feature.Geometry.BoundingBox, feature.Geometry.BoundingBox), ScaleMethod.Fit);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the handler, including a MapControl that is not yet assigned, is
                // only written to the console. That fix may then be partly applied, for example
                // counted in Distance but not drawn.
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Only the first layer with the name is removed.
        /// </summary>
        public void RemoveLayer(string layerName)
        {
            var layer = MapControl.Map.Layers.FirstOrDefault(l => l.Name == layerName);

            if (layer != null)
            {
                MapControl.Map.Layers.Remove(layer);
            }
        }

        /// <summary>
        /// An existing layer of that name is assumed to be a WritableLayer. Its style is replaced
        /// by the incoming feature's style before the feature is added, and SignalDataChanged
        /// prompts a redraw.
        /// </summary>
        private void RefreshLayer(IFeature feature, IStyle style, string layerName, bool ClearCache)
        {
            var layer = MapControl.Map.Layers.FirstOrDefault(l => l.Name == layerName);

            if (layer != null) //Do not add the layer if there already is one with this name
            {
                if (ClearCache == true)
                {
                    ((WritableLayer)layer).Clear();
                }

                ((WritableLayer)layer).Style = style; //Update Style if necessary
                ((WritableLayer)layer).Add(feature); //Add new geometry
                ((WritableLayer)layer).SignalDataChanged();
            }
            else
            {
                // A new layer gets the feature before being added to the map, so it appears with
                // its first feature already present.
                var newLayer = new WritableLayer
                {
                    Style = style,
                    Name = layerName
                };

                newLayer.Add(feature);
                MapControl.Map.Layers.Add(newLayer);
            }
        }

        /// <summary>
        /// A line needs at least two point features. Passing true clears the line layer first, so
        /// it always holds only the latest line.
        /// </summary>
        private void AppendGPSLineLayer(string PntLayerName, string LineLayerName)
        {
            var layer = MapControl.Map.Layers.FirstOrDefault(l => l.Name == PntLayerName);

            if (layer != null)
            {
                var gpsPntFeatures = ((WritableLayer)layer).GetFeatures();

                if (gpsPntFeatures.Count() > 1)
                {
                    var gpsLineFeature = gpsHelper.GetLineFromPnts(gpsPntFeatures);
                    RefreshLayer(gpsLineFeature, gpsLineFeature.Styles.FirstOrDefault(), LineLayerName, true);
                }
            }
        }
    }
}
