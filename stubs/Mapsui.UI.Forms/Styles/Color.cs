// Stand-in for Mapsui 2.x (not served here): Mapsui.Styles.Color, an RGBA colour with a few named colours.
using System;
using System.Collections.Generic;

namespace Mapsui.Styles
{
    public class Color
    {
        private static readonly Dictionary<string, int[]> NamedColors = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "Red", new[] { 255, 0, 0, 255 } },
            { "Green", new[] { 0, 128, 0, 255 } },
            { "Cyan", new[] { 0, 255, 255, 255 } },
            { "Yellow", new[] { 255, 255, 0, 255 } },
            { "White", new[] { 255, 255, 255, 255 } },
            { "Black", new[] { 0, 0, 0, 255 } },
            { "Gray", new[] { 128, 128, 128, 255 } }
        };

        public Color(int r, int g, int b, int a = 255)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Color(Color color) : this(color.R, color.G, color.B, color.A)
        {
        }

        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
        public int A { get; set; }

        // Each call gives a new instance, so changing one colour never changes another.
        public static Color Red => FromString("Red");
        public static Color Cyan => FromString("Cyan");
        public static Color Yellow => FromString("Yellow");
        public static Color White => FromString("White");
        public static Color Black => FromString("Black");
        public static Color Gray => FromString("Gray");

        /// <summary>
        /// A colour by name (case-insensitive), for the names above; others throw ArgumentException.
        /// </summary>
        public static Color FromString(string name)
        {
            if (name == null || !NamedColors.TryGetValue(name, out var rgba))
            {
                throw new ArgumentException($"Unknown colour name '{name}'.", nameof(name));
            }

            return new Color(rgba[0], rgba[1], rgba[2], rgba[3]);
        }
    }
}
