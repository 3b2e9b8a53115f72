/*
 * A track with everything a detail view shows: decoded geometries, length, time, pace, climb, fall
 * and elevation texts, a map feature and its sections. Unlike SavedTracks, nothing here is
 * derived; each value is set by whoever builds the object.
 */
using System.Collections.Generic;
using Mapsui.Providers;
using NordaVio.Mobile.Models.Trails;

namespace NordaVio.Mobile.Models
{
    public class TrackDetail : track
    {
        public string TrailName { get; set; }
        public Wkx.Geometry geomWKX { get; set; }
        public Wkx.Geometry geom_4d { get; set; }
        public double imperialLength { get; set; }
        public double Time { get; set; }
        public string imperialClimb { get; set; }
        public string imperialFall { get; set; }
        public string imperialMaxElevation { get; set; }
        public string imperialMinElevation { get; set; }
        public string imperialPace { get; set; }
        public Feature Feature { get; set; }
        public List<Section> Sections { get; set; }
    }
}
