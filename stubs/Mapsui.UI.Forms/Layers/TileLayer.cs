// Stand-in for Mapsui 2.x (not served here): Mapsui.Layers.TileLayer over a BruTile tile source (not drawn).
using System;
using BruTile;

namespace Mapsui.Layers
{
    public class TileLayer : BaseLayer
    {
        public TileLayer(ITileSource tileSource)
        {
            TileSource = tileSource ?? throw new ArgumentNullException(nameof(tileSource));
            Name = tileSource.Name ?? "";
        }

        public ITileSource TileSource { get; }
    }
}
