// Stand-in for the Plugin.SpatialiteForms library (not served here): a sqlite-net connection with SpatiaLite loaded.
using System.Runtime.CompilerServices;
using SQLite;

namespace Plugin.SpatialiteForms
{
    public class SpatialiteDatabase
    {
        static SpatialiteDatabase()
        {
            // mod_spatialite brings the system SQLite into the process, whose symbols then take
            // the place of those of sqlite-net's bundled e_sqlite3 and crash it, so every
            // connection goes through the system SQLite. sqlite-net picks e_sqlite3 in its static
            // constructor, so that runs first.
            RuntimeHelpers.RunClassConstructor(typeof(SQLiteConnection).TypeHandle);
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3());
        }

        public SpatialiteDatabase(string databasePath)
        {
            SQLiteConnection = new SQLiteConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);
            SQLiteConnection.EnableLoadExtension(true);
            SQLiteConnection.ExecuteScalar<string>("select load_extension('mod_spatialite')");
            var hasMetadata = SQLiteConnection.ExecuteScalar<int>("select count(*) from sqlite_master where name = 'geometry_columns'") > 0;
            if (!hasMetadata)
            {
                SQLiteConnection.ExecuteScalar<int>("select InitSpatialMetadata(1)");
            }
        }

        public SQLiteConnection SQLiteConnection { get; }
    }
}
