/*
 * A point of interest along a trail, with its station, distance and offset as received. Its map
 * feature is built from geom on first read and then kept. NearestPnt is left for callers to set,
 * and neither of the two goes to JSON.
 */
using Mapsui.Providers;
using NordaVio.Mobile.Map;
using Newtonsoft.Json;

namespace NordaVio.Mobile.Models.Trails
{
    public class Amenity
    {
        private Feature feature;

        public int id { get; set; }
        public string description { get; set; }
        public string geom { get; set; }
        public string station { get; set; }
        public double stationDistance { get; set; }
        public string offset { get; set; }

        [JsonIgnore]
        public Mapsui.Geometries.Point NearestPnt { get; set; }

        [JsonIgnore]
        public Feature Feature => feature ?? (feature = TrailHelper.LoadTrail(geom));
    }
}
