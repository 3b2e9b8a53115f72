/*
 * A trail extended with its map feature, measured geometry, elevation texts and sections; the
 * section list starts empty.
 */
using System.Collections.Generic;
using Mapsui.Providers;

namespace NordaVio.Mobile.Models.Trails
{
    public class TrailDetail : Trail
    {
        public Feature Feature { get; set; }
        public Wkx.Geometry geom_4d { get; set; }
        public string imperialMaxElevation { get; set; }
        public string imperialMinElevation { get; set; }
        public List<Section> Sections { get; set; } = new List<Section>();
    }
}
