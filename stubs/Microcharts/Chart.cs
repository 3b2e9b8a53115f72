// Stand-in for the Microcharts library (not served here): base of the charts, draws its entries on a SkiaSharp canvas.
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    public abstract class Chart
    {
        private IEnumerable<Entry> entries = new List<Entry>();

        public IEnumerable<Entry> Entries
        {
            get { return entries; }
            set { entries = value ?? new List<Entry>(); }
        }

        public float LabelTextSize { get; set; } = 16;

        public void Draw(SKCanvas canvas, int width, int height)
        {
            canvas.Clear(SKColors.Transparent);
            var list = Entries.ToList();
            if (list.Count > 0 && width > 0 && height > 0)
            {
                DrawContent(canvas, width, height, list);
            }
        }

        protected abstract void DrawContent(SKCanvas canvas, int width, int height, IList<Entry> entries);
    }
}
