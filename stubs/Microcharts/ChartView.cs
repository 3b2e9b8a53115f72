// Stand-in for Microcharts.Forms (not served here): a canvas view that draws its bound chart.
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Microcharts.Forms
{
    public class ChartView : SKCanvasView
    {
        public static readonly BindableProperty ChartProperty = BindableProperty.Create(
            nameof(Chart), typeof(Chart), typeof(ChartView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((ChartView)bindable).InvalidateSurface());

        public ChartView()
        {
            PaintSurface += (sender, e) =>
            {
                if (Chart != null)
                {
                    Chart.Draw(e.Surface.Canvas, e.Info.Width, e.Info.Height);
                }
                else
                {
                    e.Surface.Canvas.Clear(SkiaSharp.SKColors.Transparent);
                }
            };
        }

        public Chart Chart
        {
            get { return (Chart)GetValue(ChartProperty); }
            set { SetValue(ChartProperty, value); }
        }
    }
}
