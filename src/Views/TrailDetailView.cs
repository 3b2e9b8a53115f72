/*
 * Links the trail detail page to its TrailDetailViewModel and marks the touched spot on the
 * elevation chart. When the binding context becomes that view model, the page gives it myMap. A
 * press or move stores the touch x in touchX and sends it, with chartView's width, to
 * RefreshElevationPnt. A release or cancel clears touchX and calls StopPoint, and every touch
 * event invalidates canvasView so the paint handler redraws from touchX. The remaining members
 * build list row templates in code.
 */
using System;
using System.Linq;
using NordaVio.Mobile.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using TouchTracking;
using NordaVio.Mobile.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace NordaVio.Mobile.Views
{
    public partial class TrailDetailView : ContentPage
    {
        public TrailDetailView()
        {
            InitializeComponent();
            // The amenity rows find this page by name, as a XAML page would register it.
            NameScope.SetNameScope(this, new NameScope());
            NameScope.GetNameScope(this).RegisterName("TrailDetailPage", this);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is TrailDetailViewModel viewModel)
            {
                // This runs on every context change, so a newly set view model also gets the map;
                // a context of any other type is left alone.
                viewModel.MapControl = myMap;
            }
        }

        /// <summary>
        /// Holds the touch x in view units while a finger is down and null otherwise; the touch
        /// handler writes it and the paint handler reads it.
        /// </summary>
        float? touchX;

        void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            // Assumes the context is a TrailDetailViewModel; any other type makes this cast throw.
            var viewModel = (TrailDetailViewModel)BindingContext;
            if (args.Type == TouchActionType.Pressed || args.Type == TouchActionType.Moved)
            {
                touchX = args.Location.X;
                viewModel.RefreshElevationPnt(args.Location.X, chartView.Width);
            }
            else if (args.Type == TouchActionType.Released || args.Type == TouchActionType.Cancelled)
            {
                touchX = null;
                viewModel.StopPoint();
            }
            // Invalidated for every event type, so after a release the next paint clears the line.
            canvasView.InvalidateSurface();
        }

        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            DrawTouchedPosition(args, touchX, canvasView.Width);
        }

        /// <summary>
        /// Draws the touched position (in the view's units) as a line across the profile chart.
        /// </summary>
        internal static void DrawTouchedPosition(SKPaintSurfaceEventArgs args, float? touchX, double viewWidth)
        {
            var canvas = args.Surface.Canvas;
            // The surface is cleared on each paint, so when touchX is null it ends up empty.
            canvas.Clear();
            if (touchX != null)
            {
                // Scales view units to surface pixels: touchX 100 on a 360-wide view with a
                // 1080-pixel surface gives 100 * 1080 / 360 = 300.
                var x = (float)(touchX.Value * args.Info.Width / viewWidth);
                using (var paint = new SKPaint { Color = SKColors.White, StrokeWidth = 2 })
                {
                    canvas.DrawLine(x, 0, x, args.Info.Height, paint);
                }
            }
        }

        private DataTemplate CreateAmenityItemTemplate()
        {
            return new DataTemplate(new AmenityListTemplate.AmenityCellTemplate { parentValues = new object[] { this } }.LoadDataTemplate);
        }

        private sealed class AmenitySectionTemplate
        {
            internal TrailDetailView root;

            internal object LoadDataTemplate() => root.CreateAmenitiesSectionTemplate().CreateContent();
        }

        private sealed class ProfileSectionTemplate
        {
            internal TrailDetailView root;

            internal object LoadDataTemplate() => CreateTrailItemTemplate().CreateContent();
        }

        private sealed partial class AmenityListTemplate
        {
            internal sealed partial class AmenityCellTemplate
            {
                internal object[] parentValues;
            }
        }

        private static DataTemplate CreateTrailItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // Each row reads Name ( ImperialLength ) on one line, with the brackets as fixed
                // labels between the two bound ones.
                StackLayout row = new StackLayout { Orientation = StackOrientation.Horizontal };
                row.Children.Add(CreateBoundLabel("Name"));
                row.Children.Add(CreateTextLabel(" ("));
                row.Children.Add(CreateBoundLabel("ImperialLength"));
                row.Children.Add(CreateTextLabel(")"));

                StackLayout container = new StackLayout();
                container.Children.Add(row);
                return container;
            });
        }

        private static Label CreateTextLabel(string text)
        {
            Label label = CreateAccentLabel();
            label.Text = text;
            return label;
        }

        private static Label CreateBoundLabel(string path)
        {
            Label label = CreateAccentLabel();
            // The path resolves against the label's binding context, which is the list item when
            // the label sits in a row made by this template.
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        private static Label CreateAccentLabel()
        {
            return new Label
            {
                TextColor = Color.Accent,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
        }
    }
}
