// Stand-in for Mapsui 2.x (not served here): Mapsui.Layers.WritableLayer, an in-memory feature layer.
using System;
using System.Collections.Generic;
using Mapsui.Providers;

namespace Mapsui.Layers
{
    public class WritableLayer : BaseLayer
    {
        private readonly object sync = new object();
        private readonly List<IFeature> features = new List<IFeature>();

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

        /// <summary>
        /// Nothing is drawn, so nothing needs telling.
        /// </summary>
        public void SignalDataChanged()
        {
        }
    }
}
