/*
 * A saved track with its trail's name and figures worked out from its geometry. The geom hex is
 * decoded on first use and cached. Length, time, climb and fall are left out of JSON and computed
 * from it again on every read.
 */
using Newtonsoft.Json;

namespace NordaVio.Mobile.Models
{
    public class SavedTracks : track
    {
        private Wkx.Geometry geomWkx;

        public string TrailName { get; set; }

        [JsonIgnore]
        public Wkx.Geometry geomWKX
        {
            get => geomWkx ?? (geomWkx = Map.TrailHelper.GetWkxGeomWebMercator(geom));
            set => geomWkx = value;
        }

        [JsonIgnore]
        public double imperialLength => Map.TrailHelper.GetDistanceFromWkxGeom(geomWKX);

        [JsonIgnore]
        public double Time => Map.TrailHelper.GetSeconds(geomWKX);

        [JsonIgnore]
        public string imperialClimb => Map.TrailHelper.GetImperialClimb(geomWKX);

        [JsonIgnore]
        public string imperialFall => Map.TrailHelper.GetImperialFall(geomWKX);
    }
}
