using System.Collections.Generic;
using Mapsui.Providers;

namespace NordaVio.Mobile.Models.Trails
{
    /// <summary>
    /// A trail opened in the detail page: its map feature, its line with M as the distance in
    /// feet (geom_4d), its statistics and its sections.
    /// </summary>
    public class TrailDetail : Trail
    {
        public Feature Feature { get; set; }
        public Wkx.Geometry geom_4d { get; set; }
        public string imperialMaxElevation { get; set; }
        public string imperialMinElevation { get; set; }
        public List<Section> Sections { get; set; } = new List<Section>();
    }
}
