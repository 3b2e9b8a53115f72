// Stand-in for the Microcharts library (not served here): line chart drawing the entry values as a polyline with their labels.
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    public class LineChart : Chart
    {
        protected override void DrawContent(SKCanvas canvas, int width, int height, IList<Entry> entries)
        {
            var hasLabels = entries.Any(e => !string.IsNullOrEmpty(e.Label));
            // Room above the line for the value labels and below it for the entry labels.
            var top = LabelTextSize + 4;
            var bottom = height - (hasLabels ? LabelTextSize + 4 : 2);
            if (bottom <= top)
            {
                top = 0;
                bottom = height;
            }

            var min = entries.Min(e => e.Value);
            var max = entries.Max(e => e.Value);
            var points = new SKPoint[entries.Count];
            for (var i = 0; i < entries.Count; i++)
            {
                var x = entries.Count == 1 ? width / 2f : i * (width - 1f) / (entries.Count - 1);
                var y = max > min ? top + (max - entries[i].Value) / (max - min) * (bottom - top) : (top + bottom) / 2;
                points[i] = new SKPoint(x, y);
            }

            using (var line = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = 3, IsAntialias = true })
            using (var dot = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true })
            using (var text = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true })
            using (var font = new SKFont(SKTypeface.Default, LabelTextSize))
            {
                for (var i = 1; i < points.Length; i++)
                {
                    line.Color = entries[i].Color;
                    // Segments are straight, each drawn in the color of the entry it ends at,
                    // whereas Microcharts' LineChart draws a spline by default.
                    canvas.DrawLine(points[i - 1], points[i], line);
                }

                for (var i = 0; i < points.Length; i++)
                {
                    var entry = entries[i];
                    if (!string.IsNullOrEmpty(entry.ValueLabel))
                    {
                        dot.Color = entry.Color;
                        // A dot appears only for entries that have a value label, whereas
                        // Microcharts draws a point for every entry.
                        canvas.DrawCircle(points[i], 3, dot);
                        text.Color = entry.Color;
                        var x = Clamp(points[i].X, font.MeasureText(entry.ValueLabel), width);
                        canvas.DrawText(entry.ValueLabel, x, Math.Max(points[i].Y - 6, LabelTextSize), SKTextAlign.Center, font, text);
                    }

                    if (!string.IsNullOrEmpty(entry.Label))
                    {
                        text.Color = entry.Color;
                        var x = Clamp(points[i].X, font.MeasureText(entry.Label), width);
                        canvas.DrawText(entry.Label, x, height - 2, SKTextAlign.Center, font, text);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps a centered text of the given width inside the canvas.
        /// </summary>
        private static float Clamp(float x, float textWidth, int width)
        {
            return Math.Min(Math.Max(x, textWidth / 2), Math.Max(width - textWidth / 2, textWidth / 2));
        }
    }
}
