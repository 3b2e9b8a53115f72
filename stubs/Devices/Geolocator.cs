// Stand-in for the Xam.Plugin.Geolocator library (not served here): replays positions from a text file as the phone's GPS.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }

        public double Accuracy { get; set; }

        public double AltitudeAccuracy { get; set; }

        public double Heading { get; set; }

        public double Speed { get; set; }

        public DateTimeOffset Timestamp { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public class ListenerSettings
    {
        public bool AllowBackgroundUpdates { get; set; }
    }

    public interface IGeolocator
    {
        bool IsListening { get; }

        bool IsGeolocationAvailable { get; }

        bool IsGeolocationEnabled { get; }

        double DesiredAccuracy { get; set; }

        event EventHandler<PositionEventArgs> PositionChanged;

        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null);

        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        /// <summary>
        /// The positions the phone walks through: one `timestamp,latitude,longitude,altitude`
        /// line each (ISO-8601 UTC timestamp; blank lines and lines starting with # are skipped).
        /// Null means the phone has no geolocation.
        /// </summary>
        public static string PositionsFile { get; set; }

        /// <summary>
        /// Time between two replayed positions.
        /// </summary>
        public static TimeSpan ReplayInterval { get; set; } = TimeSpan.FromSeconds(1);

        public static IGeolocator Current { get; } = new ReplayGeolocator();
    }

    /// <summary>
    /// Raises one line of PositionsFile every ReplayInterval on the main thread while listening.
    /// Listening again continues after the last position raised; the minimum time and distance
    /// asked for are not applied.
    /// </summary>
    internal class ReplayGeolocator : IGeolocator
    {
        private readonly object sync = new object();
        private CancellationTokenSource listening;
        private string replayedFile;
        private int nextLine;

        public event EventHandler<PositionEventArgs> PositionChanged;

        public bool IsListening
        {
            get { lock (sync) { return listening != null; } }
        }

        public bool IsGeolocationAvailable
        {
            get { return CrossGeolocator.PositionsFile != null && File.Exists(CrossGeolocator.PositionsFile); }
        }

        /// <summary>
        /// In this stub, this is the same as IsGeolocationAvailable. The library instead reports
        /// whether the device's location services are switched on.
        /// </summary>
        public bool IsGeolocationEnabled
        {
            get { return IsGeolocationAvailable; }
        }

        public double DesiredAccuracy { get; set; } = 100;

        /// <summary>
        /// includeHeading and listenerSettings are also ignored in this stub, so Heading stays 0
        /// and AllowBackgroundUpdates has no effect whatever is asked.
        /// </summary>
        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
        {
            var file = CrossGeolocator.PositionsFile;
            if (!IsGeolocationAvailable)
            {
                return Task.FromResult(false);
            }

            var positions = ReadPositions(file);
            CancellationTokenSource session;
            int first;
            lock (sync)
            {
                if (listening != null)
                {
                    return Task.FromResult(true);
                }

                if (replayedFile != file)
                {
                    replayedFile = file;
                    nextLine = 0;
                    // A phone stamps positions with the present: the file's times keep their gaps
                    // but start now.
                    shift = positions.Count > 0 ? DateTimeOffset.UtcNow - positions[0].Timestamp : TimeSpan.Zero;
                }

                session = new CancellationTokenSource();
                listening = session;
                first = nextLine;
            }

            Task.Run(() => Replay(positions, first, session));
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            lock (sync)
            {
                if (listening != null)
                {
                    listening.Cancel();
                    listening = null;
                }
            }

            return Task.FromResult(true);
        }

        private async Task Replay(List<Position> positions, int first, CancellationTokenSource session)
        {
            for (var i = first; i < positions.Count; i++)
            {
                try
                {
                    await Task.Delay(CrossGeolocator.ReplayInterval, session.Token);
                }
                catch (TaskCanceledException)
                {
                    return;
                }

                var index = i;
                Device.BeginInvokeOnMainThread(() =>
                {
                    lock (sync)
                    {
                        // Stopped meanwhile: the position stays for the next listening.
                        if (listening != session)
                        {
                            return;
                        }

                        nextLine = index + 1;
                    }

                    positions[index].Timestamp += shift;
                    PositionChanged?.Invoke(this, new PositionEventArgs(positions[index]));
                });
            }
        }

        private TimeSpan shift;

        private static List<Position> ReadPositions(string file)
        {
            var positions = new List<Position>();
            var lines = File.ReadAllLines(file);
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                var fields = line.Split(',');
                try
                {
                    if (fields.Length != 4)
                    {
                        throw new FormatException("expected timestamp,latitude,longitude,altitude");
                    }

                    // Accuracy, AltitudeAccuracy, Heading and Speed are fixed at 5, 5, 0 and 0 in
                    // this stub, whereas the library reports the values the device measures.
                    positions.Add(new Position
                    {
                        Timestamp = DateTimeOffset.Parse(fields[0].Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal),
                        Latitude = double.Parse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture),
                        Longitude = double.Parse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture),
                        Altitude = double.Parse(fields[3], NumberStyles.Float, CultureInfo.InvariantCulture),
                        Accuracy = 5,
                        AltitudeAccuracy = 5,
                        Heading = 0,
                        Speed = 0
                    });
                }
                catch (FormatException e)
                {
                    throw new FormatException($"{file} line {i + 1}: {e.Message}", e);
                }
            }

            return positions;
        }
    }
}
