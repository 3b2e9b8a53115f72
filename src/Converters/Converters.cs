/*
 * Holds the one-way value converters the views bind through, each turning a model value into
 * something to display: text, a colour, an icon or picture, or a row height. All of them derive
 * from OneWayConverter, whose ConvertBack throws, so they fit bindings that never write back.
 * InverseBoolConverter is the exception: it converts back by inverting again.
 */
using System;
using System.Globalization;
using NordaVio.Mobile.Helpers;
using Xamarin.Forms;

namespace NordaVio.Mobile.Converters
{
    public abstract class OneWayConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class InverseBoolConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a true bool, null included, gives true.
            return !(value is bool b && b);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }

    public class CountToBoolConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True when the list is empty, so an empty-list message shows.
            return value == null || System.Convert.ToInt32(value) == 0;
        }
    }

    public class NullToBoolConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }
    }

    public class ItemTappedEventArgsConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Pulls the tapped item out of the event arguments, so EventToCommandBehavior can hand
            // the item itself to a command. Other argument types give null, and the behavior then
            // passes the raw arguments instead.
            return (value as ItemTappedEventArgs)?.Item;
        }
    }

    public class BoolToYesNoConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? "Yes" : "No";
        }
    }

    public class BoolToAccentColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An enabled tab is one that is not shown; the shown tab is in the accent colour.
            return value is bool b && b ? Color.White : Color.Accent;
        }
    }

    public class TagsConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Empty pieces from doubled or trailing commas are dropped, so "loop,,dogs," becomes
            // "Tags: loop, dogs". Spaces around a piece are kept.
            return string.IsNullOrEmpty(value as string) ? string.Empty : "Tags: " + string.Join(", ", ((string)value).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }

    public class ImperialLengthConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DistanceFormat.FormatFeetDistance(System.Convert.ToDouble(value));
        }
    }

    public class TimeSpanConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is a count of seconds. From one hour up, whole hours and the minute part
            // show, so 5400 gives "1h 30m". Below an hour, minutes and seconds show, so 95 gives
            // "1m 35s". Hours do not wrap at a day: 90000 gives "25h 0m".
            var time = TimeSpan.FromSeconds(System.Convert.ToDouble(value));
            return time.TotalHours >= 1
                ? string.Format("{0}h {1}m", (int)time.TotalHours, time.Minutes)
                : string.Format("{0}m {1}s", time.Minutes, time.Seconds);
        }
    }

    public class DatetimeConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Month names and AM/PM are in English whatever the device culture. ToLocalTime treats
            // a date of Unspecified kind as UTC, and anything that is not a DateTime gives an
            // empty string.
            return value is DateTime date ? date.ToLocalTime().ToString("MMM d, yyyy h:mm tt", CultureInfo.InvariantCulture) : string.Empty;
        }
    }

    public class ActivityConverter : OneWayConverter
    {
        /// <summary>
        /// A null or non-string value falls back to "Hike", which gives hike.png.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each activity has its icon, e.g. "Mountain Bike" shows mountainbike.png.
            return ((value as string) ?? "Hike").Replace(" ", string.Empty).ToLowerInvariant() + ".png";
        }
    }

    public class ImageConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A trail's picture is named by its id.
            return ImageSource.FromFile($"trail_{value}.jpg");
        }
    }

    public class ListviewWidthConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A row is as high as a 16:9 picture of the list's width.
            var width = System.Convert.ToDouble(value);
            // A width of 320 gives a row of 180. A width of zero or less gives Auto.
            return width > 0 ? new GridLength(width * 9 / 16) : GridLength.Auto;
        }
    }
}
