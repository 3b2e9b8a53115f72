// Stand-in for Mapsui 2.x (not served here): Mapsui.Layers.TileLayer over a BruTile tile source (not drawn).
using System;
using BruTile;
using Mapsui.Geometries;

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

        public override BoundingBox Envelope
        {
            get
            {
                var extent = TileSource.Schema?.Extent;
                return extent == null ? null : new BoundingBox(extent.Value.MinX, extent.Value.MinY, extent.Value.MaxX, extent.Value.MaxY);
            }
        }
    }
}
