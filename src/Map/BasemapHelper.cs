/*
 * Builds Mapsui tile layers for a basemap chosen by display name: OpenStreetMap, a Google aerial
 * source or an ArcGIS-hosted USGS topo source. Each layer's name carries a "Basemap:" prefix.
 * Google tile requests pass through a callback that sets extra HTTP headers before they are sent.
 */
using System;
using BruTile.Web;
using BruTile.Predefined;
using System.Net.Http;
using Mapsui.Layers;
using Mapsui.UI.Forms;
using BruTile;
using Mapsui.Layers;
using Mapsui.Styles;
using Mapsui.Utilities;
using NordaVio.Mobile.Models;
using NordaVio.Mobile.Map;
using Plugin.Geolocator.Abstractions;
using Mapsui.Geometries;
using Mapsui.Providers;
using Wkx;

namespace NordaVio.Mobile.Map
{
    public static class BasemapHelper
    {
        public static TileLayer GetNewBasemapLayer(string newBasemapName)
        {
            // Matches the exact display string. Any unknown or null name falls to the default
            // case, so callers still get an OpenStreetMap layer.
            switch (newBasemapName)
            {
                case "Open Street Map":
                    var tileLayerOSM = OpenStreetMap.CreateTileLayer();
                    tileLayerOSM.Name = "Basemap:Open Street Map";
                    return tileLayerOSM;

                case "Google Aerial":
                    return CreateGoogleAerialLayer();

                case "USGS Topo":
                    return CreateUSGStopoLayer();

                default:
                    var tileLayer = OpenStreetMap.CreateTileLayer();
                    tileLayer.Name = "Basemap:Open Street Map";
                    return tileLayer;
            }
        }

        private static TileLayer CreateUSGStopoLayer()
        {
            // The schema is limited to zoom levels 0 to 15, and the URL template puts y before x.
            var newHttpTileSource =
                new HttpTileSource(
                    new GlobalSphericalMercator(0, 15), "https://server.arcgisonline.com/ArcGIS/rest/services/USA_Topo_Maps/MapServer/tile/{z}/{y}/{x}",
                    null, null,
                    "Basemap:USGS Topo",
                    null
                );
            var newHttpLayer = new TileLayer(newHttpTileSource);
            newHttpLayer.Name = "Basemap:USGS Topo";
         
            return newHttpLayer;
        }
        private static TileLayer CreateGoogleAerialLayer() 
        { 
            // The four subdomain values are substituted into {s} in the template, spreading
            // requests across hosts. The last argument hooks FetchGoogleTile into each tile
            // request.
            var newHttpTileSource = 
                new HttpTileSource(
                    new GlobalSphericalMercator(), "http://mt{s}.google.com/vt/lyrs=s&x={x}&y={y}&z={z}",
                    new[] { "0", "1", "2", "3" }, null, 
                    null, 
                    null,
                    null,
                    FetchGoogleTile
                    );
            var newHttpLayer = new TileLayer(newHttpTileSource);
            newHttpLayer.Name = "Basemap:Google Aerial";
            return  newHttpLayer; 
        }

        /// <summary>
        /// Runs on each outgoing tile request. TryAddWithoutValidation skips the format checks that
        /// Add applies, so the header text is used as given.
        /// </summary>
        private static void FetchGoogleTile(HttpRequestMessage request)
        {
            request.Headers.TryAddWithoutValidation("Referer", "http://maps.google.com/");
            request.Headers.TryAddWithoutValidation("User-Agent", "Mozilla / 5.0(Windows; U; Windows NT 6.0; en - US; rv: 1.9.1.7) Gecko / 20091221 Firefox / 3.5.7");
        }
    }
}
