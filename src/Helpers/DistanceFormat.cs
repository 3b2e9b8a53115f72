/*
 * Turns a distance into a readable string with a unit. Metric input is read as meters and shown as
 * meters below 500, or as kilometers to one decimal. Imperial output uses feet below 2640 (half a
 * mile), or miles to one decimal.
 */
using System;

namespace NordaVio.Mobile.Helpers
{
    public static class DistanceFormat
    {
        /// <summary>
        /// Given meters distance, format to miles or kilometers
        /// </summary>
        public static string FormatLengthDistance(double MetersLength, bool IsMetric)
        {
            if (IsMetric)
            {
                // Below 500 m the value is rounded to whole meters; from 500 up it is divided by
                // 1000, so 1234 becomes "1.2 kilometers".
                if (MetersLength < 500)
                {
                    return string.Format("{0} meters", Math.Round(MetersLength, 0));
                }
                else
                {
                    return string.Format("{0} kilometers", Math.Round(MetersLength / 1000, 1));
                }
            }
            // 3.28084 feet per meter; for example, 1000 m gives 3280.84 ft, which is past 2640 and
            // prints as "0.6 miles".
            double feet = MetersLength * 3.28084;
            if (feet < 2640)
            {
                return string.Format("{0} feet", Math.Round(feet, 0));
            }
            else
            {
                return string.Format("{0} miles", Math.Round(feet / 5280, 1));
            }
        }
        /// <summary>
        /// given feet distance, format to decimal miles
        /// </summary>
        public static string FormatFeetDistance(double feet)
        {
            // Same half-mile threshold and rounding as the imperial branch above, but the input is
            // already in feet.
            if (feet < 2640)
            {
                return string.Format("{0} feet", Math.Round(feet, 0));
            }
            else
            {
                return string.Format("{0} miles", Math.Round(feet / 5280, 1));
            }
        }

        /// <summary>
        /// Given some distance, format by units of measurement.  Km, m, mi, feet
        /// </summary>
        public static string FormatDistance(double distance, bool IsMetric)
        {
            if (IsMetric)
            {
                if (distance < 500)
                {
                    return string.Format("{0} meters", Math.Round(distance, 0));
                }
                else
                {
                    return string.Format("{0} kilometers", Math.Round(distance / 1000, 1));
                }
            }
            else
            {
                if (distance < 2640)
                {
                    return string.Format("{0} feet", Math.Round(distance, 0));
                }
                else
                {
                    return string.Format("{0} miles", Math.Round(distance / 5280, 1));
                }
            }
        }
    }
}
