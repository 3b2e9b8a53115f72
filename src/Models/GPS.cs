/*
 * One position fix as a recorded track keeps it: latitude, longitude and altitude with their
 * accuracies, heading, speed and time.
 */
using System;

namespace NordaVio.Mobile.Models
{
    public class GPS
    {
        public int ID { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public double AltitudeAccuracy { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; }
        public DateTime Timestamp { get; set; }
        // The last point before tracking was stopped.
        public bool StopPoint { get; set; }
    }
}
