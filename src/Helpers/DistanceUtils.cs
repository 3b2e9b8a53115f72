/*
 * Unit helpers for distances: a miles-to-kilometers factor, and a great-circle distance between
 * two latitude/longitude pairs that is returned in feet.
 */
using System;

namespace NordaVio.Mobile.Helpers
{
    public static class DistanceUtils
    {
        public static double MilesToKilometers(double miles)
        {
            return miles * 1.609344;
        }
        /// <summary>
        /// Returns distance between two coordinates in feet.
        /// </summary>
        public static double HaversineDistance(double lat1, double lon1, double lat2, double lon2)
        {
            double R = 6370986.0; // Radius of the earth in meters
            double dLat = ToRadians(lat2 - lat1);
            double dLon = ToRadians(lon2 - lon1);
            double a =
            Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
            Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) *
            Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double c = 2 * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
            double d = R * c;
            // 3.28084 converts the meter result to feet.
            return  d*3.28084; // Distance in feet
        }

        public static double ToRadians(this double val)
        {
            return (Math.PI / 180) * val;
        }
    }

}
