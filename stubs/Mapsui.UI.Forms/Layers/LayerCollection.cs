// Stand-in for Mapsui 2.x (not served here): Mapsui.Layers.LayerCollection, the ordered layers of a map (last is on top).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mapsui.Layers
{
    public class LayerCollection : IEnumerable<ILayer>
    {
        private readonly object sync = new object();
        private readonly List<ILayer> layers = new List<ILayer>();

        public void Add(ILayer layer)
        {
            if (layer == null)
            {
                throw new ArgumentNullException(nameof(layer));
            }

            lock (sync)
            {
                layers.Add(layer);
            }
        }

        public void Insert(int index, ILayer layer)
        {
            if (layer == null)
            {
                throw new ArgumentNullException(nameof(layer));
            }

            lock (sync)
            {
                layers.Insert(index, layer);
            }
        }

        /// <summary>
        /// False when the layer (or null) is not in the collection.
        /// </summary>
        public bool Remove(ILayer layer)
        {
            lock (sync)
            {
                return layer != null && layers.Remove(layer);
            }
        }

        /// <summary>
        /// Enumerates a snapshot, so the collection may change while it is being read.
        /// </summary>
        public IEnumerator<ILayer> GetEnumerator()
        {
            lock (sync)
            {
                return ((IEnumerable<ILayer>)layers.ToArray()).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
