/*
 * One section of a trail, with its length, chart, arrow flags and amenities. The map feature is
 * built from MapsuiGeom on first read, drawn in cyan at width 3, and then kept, so MapsuiGeom must
 * be set before Feature is first read; a later change to MapsuiGeom does not alter the kept
 * feature. The amenity list starts empty rather than null.
 */
using System.Collections.Generic;
using Mapsui.Providers;
using Microcharts;
using NordaVio.Mobile.Helpers;
using NordaVio.Mobile.Map;

namespace NordaVio.Mobile.Models.Trails
{
    public class Section
    {
        private Feature feature;

        public int Id { get; set; }
        public string Name { get; set; }
        public int TotalSections { get; set; }
        public double Length { get; set; }
        public bool LeftArrow { get; set; }
        public bool RightArrow { get; set; }
        public Chart Chart { get; set; }
        public Wkx.LineString Geometry { get; set; }
        // M is the distance along the line in feet.
        public Wkx.LineString geom_4d { get; set; }
        public Mapsui.Geometries.LineString MapsuiGeom { get; set; }
        public List<Amenity> Amenities { get; set; } = new List<Amenity>();

        public string ImperialLength => DistanceFormat.FormatFeetDistance(Length);

        public Feature Feature => feature ?? (feature = new Feature
        {
            Geometry = MapsuiGeom,
            Styles = MapHelpers.GetStyle(MapsuiGeom, "Cyan", 3)
        });
    }
}
