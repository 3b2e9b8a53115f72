// Stand-in for the Microcharts library (not served here): one value of a chart with its color and labels.
using SkiaSharp;

namespace Microcharts
{
    public class Entry
    {
        public Entry(float value)
        {
            Value = value;
        }

        public float Value { get; }

        public SKColor Color { get; set; } = SKColors.Black;

        public string ValueLabel { get; set; }

        public string Label { get; set; }
    }
}
