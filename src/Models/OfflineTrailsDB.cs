/*
 * A trail row kept on the device for offline use, keyed by trail id. OfflineDataStore inserts it,
 * then copies geom_3d into a separate SpatiaLite geometry column.
 */
using SQLite;

namespace NordaVio.Mobile.Models
{
    public class OfflineTrailsDB
    {
        [PrimaryKey]
        public int id { get; set; }
        public string name { get; set; }
        public string location { get; set; }
        public string territory { get; set; }
        public double length { get; set; }
        public double climb { get; set; }
        public double fall { get; set; }
        public double maxelevation { get; set; }
        public double minelevation { get; set; }
        public bool loop { get; set; }
        public string tags { get; set; }
        public string geom_3d { get; set; }
    }
}
