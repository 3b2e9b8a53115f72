/*
 * A trail as the back end sends it, with its length, climb and fall also offered as text for
 * display. The three texts are worked out lazily from geom_3d, which is decoded once into a cached
 * geometry, and each text is then cached as well. Assigning a text stores it directly, so reading
 * it no longer decodes the geometry. None of the three is read from or written to JSON.
 */
using Newtonsoft.Json;
using NordaVio.Mobile.Helpers;
using NordaVio.Mobile.Map;

namespace NordaVio.Mobile.Models.Trails
{
    public class Trail
    {
        public int id { get; set; }
        public string name { get; set; }
        public string location { get; set; }
        public double length { get; set; }
        public double climb { get; set; }
        public double fall { get; set; }
        public double maxelevation { get; set; }
        public double minelevation { get; set; }
        public bool loop { get; set; }
        public string tags { get; set; }
        public string osm_ids { get; set; }
        public string geom_3d { get; set; }
        public string chart { get; set; }

        private Wkx.Geometry geometry;
        private string imperialLengthText;
        private string imperialClimbText;
        private string imperialFallText;

        // geom_3d decoded once for the statistics.
        private Wkx.Geometry Geometry => geometry ?? (geometry = TrailHelper.GetWkxGeomWebMercator(geom_3d));

        [JsonIgnore]
        public string imperialLength
        {
            // This text comes from the distance of the decoded geometry, not from the length
            // field.
            get => imperialLengthText ?? (imperialLengthText = DistanceFormat.FormatFeetDistance(TrailHelper.GetDistanceFromWkxGeom(Geometry)));
            set => imperialLengthText = value;
        }

        [JsonIgnore]
        public string imperialClimb
        {
            get => imperialClimbText ?? (imperialClimbText = TrailHelper.GetImperialClimb(Geometry));
            set => imperialClimbText = value;
        }

        [JsonIgnore]
        public string imperialFall
        {
            get => imperialFallText ?? (imperialFallText = TrailHelper.GetImperialFall(Geometry));
            set => imperialFallText = value;
        }
    }
}
