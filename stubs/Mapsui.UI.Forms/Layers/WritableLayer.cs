// Stand-in for Mapsui 2.x (not served here): Mapsui.Layers.WritableLayer, an in-memory feature layer.
using System;
using System.Collections.Generic;
using Mapsui.Geometries;
using Mapsui.Providers;

namespace Mapsui.Layers
{
    public class WritableLayer : BaseLayer
    {
        private readonly object sync = new object();
        private readonly List<IFeature> features = new List<IFeature>();

        /// <summary>
        /// Raised by SignalDataChanged.
        /// </summary>
        public event EventHandler DataChanged;

        public override BoundingBox Envelope
        {
            get
            {
                BoundingBox result = null;
                foreach (var feature in GetFeatures())
                {
                    var box = feature.Geometry?.BoundingBox;
                    if (box != null)
                    {
                        result = result == null ? box : result.Join(box);
                    }
                }

                return result;
            }
        }

        public void Add(IFeature feature)
        {
            if (feature == null)
            {
                throw new ArgumentNullException(nameof(feature));
            }

            lock (sync)
            {
                features.Add(feature);
            }
        }

        public void Clear()
        {
            lock (sync)
            {
                features.Clear();
            }
        }

        /// <summary>
        /// A snapshot of the features in the order they were added.
        /// </summary>
        public IEnumerable<IFeature> GetFeatures()
        {
            lock (sync)
            {
                return features.ToArray();
            }
        }

        public void SignalDataChanged()
        {
            DataChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
