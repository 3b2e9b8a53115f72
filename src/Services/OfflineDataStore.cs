/*
 * Saves trails to the local SpatiaLite database. The table is created if needed, and a 3D geometry
 * column in WGS 84 is added only when geometry_columns has none yet. Then, in one transaction,
 * each trail is inserted or replaced by id and its geom is set from the EWKB hex in geom_3d.
 */
using System.Collections.Generic;
using NordaVio.Mobile.Models;
using Plugin.SpatialiteForms;

namespace NordaVio.Mobile.Services
{
    public class OfflineDataStore
    {
        public void SaveOfflineTrails(SpatialiteDatabase spatialite, IEnumerable<OfflineTrailsDB> trails)
        {
            var connection = spatialite.SQLiteConnection;
            connection.CreateTable<OfflineTrailsDB>();
            if (connection.ExecuteScalar<int>("select count(*) from geometry_columns where f_table_name = lower('OfflineTrailsDB')") == 0)
            {
                connection.ExecuteScalar<int>("select AddGeometryColumn('OfflineTrailsDB', 'geom', 4326, 'GEOMETRY', 'XYZ')");
            }

            // If any statement throws, the transaction is rolled back, so none of this batch is
            // saved.
            connection.RunInTransaction(() =>
            {
                foreach (var trail in trails)
                {
                    connection.InsertOrReplace(trail);
                    connection.Execute("update OfflineTrailsDB set geom = GeomFromEWKB(?) where id = ?", trail.geom_3d, trail.id);
                }
            });
        }
    }
}
