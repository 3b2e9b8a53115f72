// Stand-in for Mapsui 2.x (not served here): Mapsui.Utilities OpenStreetMap tile layer factory and ScaleMethod.
using BruTile;
using BruTile.Predefined;
using BruTile.Web;
using Mapsui.Layers;

namespace Mapsui.Utilities
{
    public enum ScaleMethod
    {
        /// <summary>The whole extent stays visible.</summary>
        Fit,
        /// <summary>The extent fills the view; part of it may be cut off.</summary>
        Fill
    }

    public static class OpenStreetMap
    {
        public static TileLayer CreateTileLayer()
        {
            var tileSource = new HttpTileSource(
                new GlobalSphericalMercator(),
                "https://tile.openstreetmap.org/{z}/{x}/{y}.png",
                name: "OpenStreetMap",
                attribution: new Attribution("© OpenStreetMap contributors", "https://www.openstreetmap.org/copyright"),
                // The OSM tile servers refuse requests that do not identify the application.
                configureHttpRequestMessage: r => r.Headers.TryAddWithoutValidation("User-Agent", "NordaVio.Mobile"));
            return new TileLayer(tileSource) { Name = "OpenStreetMap" };
        }
    }
}
