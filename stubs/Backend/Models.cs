// Stand-in for the back end's tables (not served here): trails, amenities, places, users, and favorites and tracks kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using NetTopologySuite.Geometries;

namespace Backend
{
    public class Trail
    {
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
        public string osm_ids { get; set; }
        public string geom_3d { get; set; }
        public string chart { get; set; }

        [JsonIgnore]
        public Geometry Geometry { get; set; }

        public Trail WithChart(string value)
        {
            var copy = (Trail)MemberwiseClone();
            copy.chart = value;
            return copy;
        }
    }

    public class Amenity
    {
        public int id { get; set; }
        public string description { get; set; }
        public string geom { get; set; }

        [JsonIgnore]
        public Geometry Geometry { get; set; }
    }

    public class Place
    {
        public string name { get; set; }
        public string address { get; set; }
        public double x { get; set; }
        public double y { get; set; }
    }

    public class User
    {
        public string id { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string name { get; set; }
    }

    public class Favorite
    {
        public int id { get; set; }
        public string userid { get; set; }
        public int trailid { get; set; }
    }

    public class Track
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
        public string TrailName { get; set; }

        [JsonIgnore]
        public Geometry Geometry { get; set; }
    }

    // Favorites and tracks of all users while the app runs.
    public class Store
    {
        private readonly object sync = new object();
        private readonly List<Favorite> favorites = new List<Favorite>();
        private readonly List<Track> tracks = new List<Track>();
        private int lastFavoriteId;

        public List<Favorite> Favorites(string userid, int? trailid)
        {
            lock (sync)
            {
                return favorites.Where(f => SameUser(f.userid, userid) && (trailid == null || f.trailid == trailid)).ToList();
            }
        }

        public Favorite AddFavorite(string userid, int trailid)
        {
            lock (sync)
            {
                var favorite = favorites.FirstOrDefault(f => SameUser(f.userid, userid) && f.trailid == trailid);
                if (favorite == null)
                {
                    favorite = new Favorite { id = ++lastFavoriteId, userid = userid, trailid = trailid };
                    favorites.Add(favorite);
                }
                return favorite;
            }
        }

        public bool RemoveFavorite(string userid, int trailid)
        {
            lock (sync)
            {
                return favorites.RemoveAll(f => SameUser(f.userid, userid) && f.trailid == trailid) > 0;
            }
        }

        public List<Track> Tracks(string userid)
        {
            lock (sync)
            {
                return tracks.Where(t => SameUser(t.userid, userid)).OrderByDescending(t => t.starttime).ToList();
            }
        }

        public Track FindTrack(Guid id)
        {
            lock (sync)
            {
                return tracks.FirstOrDefault(t => t.id == id);
            }
        }

        public void SaveTrack(Track track)
        {
            lock (sync)
            {
                tracks.RemoveAll(t => t.id == track.id);
                tracks.Add(track);
            }
        }

        public bool RemoveTrack(string userid, Guid id)
        {
            lock (sync)
            {
                return tracks.RemoveAll(t => t.id == id && SameUser(t.userid, userid)) > 0;
            }
        }

        public static bool SameUser(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
