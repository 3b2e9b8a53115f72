using System;

namespace NordaVio.Mobile.Models
{
    public class track
    {
        public Guid id { get; set; }
        public string userid { get; set; }
        public string name { get; set; }
        public string activity { get; set; }
        public string notes { get; set; }
        public bool shared { get; set; }
        public DateTime starttime { get; set; }
        public DateTime endtime { get; set; }
        public int? trailid { get; set; }
        // EWKB hex: Z the altitude, M the seconds since the start.
        public string geom { get; set; }
    }
}
