using System;

namespace NordaVio.Mobile.Models
{
    /// <summary>
    /// A recorded position; StopPoint marks the last point before tracking was stopped.
    /// </summary>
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
        public bool StopPoint { get; set; }
    }
}
