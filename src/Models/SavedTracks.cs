using Map = NordaVio.Mobile.Map;
using Newtonsoft.Json;

namespace NordaVio.Mobile.Models
{
    /// <summary>
    /// A saved track of the signed-in user with its statistics, computed from its geometry:
    /// imperialLength in feet, Time in seconds.
    /// </summary>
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
