using System;

namespace NordaVio.Mobile.Models
{
    /// <summary>
    /// A recorded track as the back end stores it; geom is EWKB hex with Z the altitude and M the
    /// seconds since the start.
    /// </summary>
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
        public string geom { get; set; }
    }
}
