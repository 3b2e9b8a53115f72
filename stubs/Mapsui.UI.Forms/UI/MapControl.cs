// Stand-in for Mapsui 2.x (not served here): Mapsui.UI.Forms.MapControl, a map view without drawing, with tap hit-testing.
using System;
using System.Linq;
using Mapsui.Layers;
using Mapsui.Providers;
using Point = Mapsui.Geometries.Point;

namespace Mapsui.UI.Forms
{
    public class MapControl : Xamarin.Forms.View
    {
        /// <summary>
        /// How close, in screen pixels, a tap must be to a feature to hit it.
        /// </summary>
        private const double TapTolerancePixels = 10;

        private readonly Viewport viewport;

        public MapControl()
        {
            // 400 x 600 pixels until the control is laid out; zoom level 0 at the origin.
            viewport = new Viewport(400, 600, 156543.03392804097);
            Navigator = new Navigator(viewport);
            SizeChanged += OnSizeChanged;
        }

        public Map Map { get; set; } = new Map();

        public INavigator Navigator { get; }

        public IReadOnlyViewport Viewport => viewport;

        public event EventHandler<MapInfoEventArgs> Info;

        /// <summary>
        /// Hit-tests the enabled layers with IsMapInfoLayer, topmost first, and raises Info. The hit is
        /// the feature nearest to the point within 10 pixels (the later added on a tie) in the topmost
        /// layer that has one; when nothing is hit, Feature and Layer are null.
        /// </summary>
        public void TapAt(Point worldPosition)
        {
            if (worldPosition == null)
            {
                throw new ArgumentNullException(nameof(worldPosition));
            }

            var mapInfo = new MapInfo { WorldPosition = worldPosition };
            var tolerance = TapTolerancePixels * viewport.Resolution;
            var layers = Map?.Layers.Reverse() ?? Enumerable.Empty<ILayer>();

            foreach (var layer in layers.Where(l => l.IsMapInfoLayer && l.Enabled).OfType<WritableLayer>())
            {
                IFeature nearest = null;
                var nearestDistance = double.MaxValue;
                foreach (var feature in layer.GetFeatures().Where(f => f.Geometry != null))
                {
                    var distance = feature.Geometry.Distance(worldPosition);
                    if (distance <= tolerance && distance <= nearestDistance)
                    {
                        nearest = feature;
                        nearestDistance = distance;
                    }
                }

                if (nearest != null)
                {
                    mapInfo.Feature = nearest;
                    mapInfo.Layer = layer;
                    break;
                }
            }

            Info?.Invoke(this, new MapInfoEventArgs { MapInfo = mapInfo });
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            if (Width > 0 && Height > 0)
            {
                viewport.SetSize(Width, Height);
            }
        }
    }

    public class MapInfo
    {
        public IFeature Feature { get; set; }
        public ILayer Layer { get; set; }
        public Point WorldPosition { get; set; }
    }

    public class MapInfoEventArgs : EventArgs
    {
        public MapInfo MapInfo { get; set; }
    }
}
