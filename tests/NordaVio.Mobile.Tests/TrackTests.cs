/*
 * Drives tracking through the home view model, with positions replayed from a file or added in
 * memory: recording a walk in two runs, a start that fails on an unreadable file, saving and
 * listing a track, refusing to save one position, and opening and deleting a saved track. Every
 * test goes through AppFixture in the App collection, so the tests share the app and the static
 * CrossGeolocator settings and never run in parallel.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using HeadlessForms;
using NordaVio.Mobile.Helpers;
using NordaVio.Mobile.Map;
using NordaVio.Mobile.Models;
using NordaVio.Mobile.Services;
using NordaVio.Mobile.Services.Settings;
using NordaVio.Mobile.ViewModels;
using Plugin.Geolocator;
using Xunit;

namespace NordaVio.Mobile.Tests
{
    [Collection("App")]
    public class TrackTests
    {
        private readonly AppFixture app;

        public TrackTests(AppFixture app)
        {
            this.app = app;
        }

        // Feet walked between two of the walk's positions, heading north 0.001 degrees each.
        static double Feet(int from, int to) => DistanceUtils.HaversineDistance(41.644 + from * 0.001, -81.409, 41.644 + to * 0.001, -81.409);

        // Four positions ten seconds apart, walking north, with a pause of a minute after the second.
        static ObservableCollection<GPS> WalkWithAPause()
        {
            // Timestamps are 0, 10, 80 and 90 seconds after start, so the extra 60 seconds from
            // the third position on is the pause, and StopPoint marks the second and fourth
            // positions as the ends of the two stretches.
            var start = DateTime.UtcNow;
            return new ObservableCollection<GPS>(Enumerable.Range(0, 4).Select(i => new GPS
            {
                Latitude = 41.644 + i * 0.001,
                Longitude = -81.409,
                Altitude = 210 + i,
                Timestamp = start.AddSeconds(i * 10 + (i < 2 ? 0 : 60)),
                StopPoint = i == 1 || i == 3
            }));
        }

        [Fact]
        public void AWalkWithAPauseIsRecordedAsTwoLines()
        {
            var file = Path.GetTempFileName();
            // Each line holds a UTC time ten seconds after the last, a latitude 0.001 further
            // north, the fixed longitude and an altitude, giving four positions to replay.
            File.WriteAllLines(file, Enumerable.Range(0, 4).Select(i => $"2026-06-01T10:00:{i * 10:00}Z,{41.644 + i * 0.001},-81.409,{210 + i}"));
            CrossGeolocator.PositionsFile = file;
            // Slower than the 100 ms in which the app counts as settled, so a step can wait for a position.
            CrossGeolocator.ReplayInterval = TimeSpan.FromMilliseconds(300);
            var home = AppFixture.Home();
            AppFixture.Run(() => home.TabCommand.Execute("Track"));

            // Start, wait for two positions, stop; then start again, wait for all four and stop,
            // so the walk is recorded in two runs.
            AppFixture.Run(() => home.trackingViewModel.StartStopTracking.Execute(null));
            // Pump runs the headless loop until the condition holds or ten seconds pass, letting
            // the replay deliver positions every 300 ms.
            HeadlessPlatform.Loop.Pump(() => home.trackingViewModel.CurrentHike.Points.Count == 2, TimeSpan.FromSeconds(10));
            AppFixture.Run(() => home.trackingViewModel.StartStopTracking.Execute(null));
            AppFixture.Run(() => home.trackingViewModel.StartStopTracking.Execute(null));
            HeadlessPlatform.Loop.Pump(() => home.trackingViewModel.CurrentHike.Points.Count == 4, TimeSpan.FromSeconds(10));
            AppFixture.Run(() => home.trackingViewModel.StartStopTracking.Execute(null));

            // All positions lie on one meridian, so Feet(0, 3) equals the sum of the three steps,
            // including the one between the two runs.
            Assert.Equal(DistanceFormat.FormatFeetDistance(Feet(0, 3)), home.trackingViewModel.DistanceLabelImperial);
            // One GPS layer is expected for each run, so two runs give two.
            Assert.Equal(2, home.MapControl.Map.Layers.Count(l => l.Name.StartsWith("GPS")));
            // The last position of each run is expected to be marked as a stop.
            Assert.Equal(new[] { false, true, false, true }, home.trackingViewModel.CurrentHike.Points.Select(p => p.StopPoint));
        }

        [Fact]
        public void AFailedStartIsShownAndDoesNotTrack()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "not a position");
            CrossGeolocator.PositionsFile = file;
            var home = AppFixture.Home();

            // The file holds no readable position, so starting fails; "OK" is passed to Run along
            // with the command, and tracking must stay off.
            AppFixture.Run(() => home.trackingViewModel.StartStopTracking.Execute(null), "OK");

            Assert.False(home.trackingViewModel.IsTracking);
            // PositionsFile is static, so clearing it keeps this file away from later tests that
            // share the class.
            CrossGeolocator.PositionsFile = null;
        }

        [Fact]
        public void ASavedTrackIsListedWithoutItsPause()
        {
            AppFixture.SignIn();
            var home = AppFixture.Home();
            // The positions go straight into the current hike, with no geolocator involved.
            foreach (var point in WalkWithAPause())
            {
                home.trackingViewModel.CurrentHike.Points.Add(point);
            }

            AppFixture.Run(() => home.SaveTrack.Execute(null));
            // The track name is set on the save page's view model and is later used to find the
            // track on the Profile tab.
            var save = Assert.IsType<SaveTrackViewModel>(AppFixture.TopPage.BindingContext);
            save.Track.name = "Ridge walk";
            AppFixture.Run(() => save.SaveCommand.Execute(null), "OK");

            // After saving, the home view model is on top again.
            home = Assert.IsType<HomeViewModel>(AppFixture.TopPage.BindingContext);
            AppFixture.Run(() => home.TabCommand.Execute("Profile"));
            var saved = home.SavedTracks.Single(t => t.name == "Ridge walk");
            // Time is 20 seconds, 0 to 10 plus 80 to 90, leaving out the 70 seconds between the
            // second and third positions; the length below likewise leaves out the step from
            // position 1 to 2.
            Assert.Equal(10 + 10, saved.Time);
            Assert.Equal(Feet(0, 1) + Feet(2, 3), saved.imperialLength, 3);
            Assert.Equal("Hike", saved.activity);
            // The saved id must also be stored in settings as the last saved track id.
            Assert.Equal(saved.id.ToString(), new SettingsService().LastSavedTrackID);
        }

        [Fact]
        public void OnePositionIsTooFewToSave()
        {
            var home = AppFixture.Home();
            home.trackingViewModel.CurrentHike.Points.Add(new GPS { Latitude = 41.64, Longitude = -81.41, Timestamp = DateTime.UtcNow });

            // A single position is too few to save; "OK" is passed to Run with the command.
            AppFixture.Run(() => home.SaveTrack.Execute(null), "OK");

            // The home view model is still on top, so no save page was opened.
            Assert.Same(home, AppFixture.TopPage.BindingContext);
        }

        [Fact]
        public void ASavedTrackOpensWithItsSectionsAndIsDeleted()
        {
            AppFixture.SignIn();
            var settings = new SettingsService();
            // The track is stored directly through TracksDataStore with the signed-in user's id
            // and token, then looked up on the Profile tab by id.
            var track = new track { id = Guid.NewGuid(), userid = settings.AuthUserID, name = "Pond loop", activity = "Run", geom = gpsHelper.GetLineGeomFromTrackingPoints(WalkWithAPause()) };
            HeadlessPlatform.Invoke(() => new TracksDataStore().SaveTrackAsync(track, settings.AuthAccessToken));
            var home = AppFixture.Home();
            AppFixture.Run(() => home.TabCommand.Execute("Profile"));

            // On a phone set to German, as the database writes the profile's coordinates.
            AppFixture.Run(() =>
            {
                // The culture is changed only around the tap and restored inside the same Run;
                // de-DE uses a comma as decimal separator, which the coordinate checks below
                // depend on.
                var culture = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                home.TrackTappedCommand.Execute(home.SavedTracks.Single(t => t.id == track.id));
                CultureInfo.CurrentCulture = culture;
            });
            var detail = Assert.IsType<TrackDetailViewModel>(AppFixture.TopPage.BindingContext);
            Assert.Equal(new[] { "Track Section 1 of 2", "Track Section 2 of 2" }, detail.Track.Sections.Select(s => s.Name));
            // The first point's X of -81.409 to six places shows the coordinates were read
            // correctly under de-DE.
            Assert.Equal(100, detail.Track.Sections[0].Geometry.Points.Count);
            Assert.Equal(-81.409, detail.Track.Sections[0].Geometry.Points[0].X.Value, 6);
            Assert.NotEmpty(detail.Track.Sections[0].Amenities);
            Assert.Equal("Run", detail.Track.activity);
            var basemap = detail.MapControl.Map.Layers.First();
            // Cancelling the basemap choice must leave the same basemap layer first.
            AppFixture.Run(() => detail.ChangeBasemapCommand.Execute(null), "Cancel");
            Assert.Same(basemap, detail.MapControl.Map.Layers.First());

            // Deleting returns to the home view model, and the Profile tab reloaded there must no
            // longer list the track.
            AppFixture.Run(() => detail.DeleteTrackCommand.Execute(null));
            home = Assert.IsType<HomeViewModel>(AppFixture.TopPage.BindingContext);
            AppFixture.Run(() => home.TabCommand.Execute("Profile"));
            Assert.DoesNotContain(home.SavedTracks, t => t.id == track.id);
        }
    }
}
