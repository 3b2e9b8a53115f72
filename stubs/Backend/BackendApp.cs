// Stand-in for the trails back end and the ArcGIS World geocoder (not served here): builds the app and maps their routes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Backend
{
    public static class BackendApp
    {
        private const double AmenityDistance = 500;

        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null,
            PropertyNameCaseInsensitive = true
        };

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.ConfigureHttpJsonOptions(options =>
            {
                options.SerializerOptions.PropertyNamingPolicy = null;
                options.SerializerOptions.PropertyNameCaseInsensitive = true;
            });
            var app = builder.Build();

            var dataFolder = Path.Combine(AppContext.BaseDirectory, "Data");
            if (!Directory.Exists(dataFolder))
            {
                dataFolder = Path.Combine(app.Environment.ContentRootPath, "Data");
            }
            var trails = Load<Trail>(dataFolder, "trails.json").OrderBy(t => t.id).ToList();
            trails.ForEach(t => t.Geometry = Geo.Read(t.geom_3d));
            var amenities = Load<Amenity>(dataFolder, "amenities.json");
            amenities.ForEach(a => a.Geometry = Geo.Read(a.geom));
            var places = Load<Place>(dataFolder, "places.json");
            var users = Load<User>(dataFolder, "users.json");
            int.TryParse(builder.Configuration["token-lifetime"], out int lifetime);
            var oidc = new Oidc(users, lifetime > 0 ? lifetime : 3600);
            var store = new Store();

            app.MapGet("/api/Trails", (double nelat, double nelng, double swlat, double swlng) =>
                trails.Where(t => Geo.IntersectsBox(t.Geometry, nelat, nelng, swlat, swlng)).Select(t => t.WithChart(null)).ToList());

            app.MapGet("/api/Trails/{id:int}", (int id) =>
            {
                var trail = trails.FirstOrDefault(t => t.id == id);
                return trail == null ? Results.NotFound() : Results.Ok(trail.WithChart(Geo.Chart(trail.Geometry)));
            });

            app.MapGet("/api/favoriteMap", (HttpContext context, string userid) =>
                Guard(context, oidc, userid) ?? Results.Ok(store.Favorites(userid, null)
                    .Select(f => trails.FirstOrDefault(t => t.id == f.trailid)).Where(t => t != null).Select(t => t.WithChart(null)).ToList()));

            app.MapGet("/api/favoriteTrails", (HttpContext context, string userid, int? trailid) =>
                Guard(context, oidc, userid) ?? Results.Ok(store.Favorites(userid, trailid)));

            app.MapPost("/api/favoriteTrails", (HttpContext context, Favorite favorite) =>
            {
                var denied = Guard(context, oidc, favorite.userid);
                if (denied != null)
                {
                    return denied;
                }
                if (!trails.Any(t => t.id == favorite.trailid))
                {
                    return Results.NotFound();
                }
                return Results.Ok(store.AddFavorite(favorite.userid, favorite.trailid));
            });

            app.MapDelete("/api/favoriteTrails/{userid},{trailid:int}", (HttpContext context, string userid, int trailid) =>
                Guard(context, oidc, userid) ?? (store.RemoveFavorite(userid, trailid) ? Results.Ok() : Results.NotFound()));

            app.MapPost("/api/Tracks", (HttpContext context, Track track) =>
            {
                var denied = Guard(context, oidc, track.userid);
                if (denied != null)
                {
                    return denied;
                }
                try
                {
                    track.Geometry = Geo.Read(track.geom);
                }
                catch (Exception)
                {
                    return Results.BadRequest(new { error = "geom is not EWKB hex" });
                }
                if (track.id == Guid.Empty)
                {
                    track.id = Guid.NewGuid();
                }
                track.TrailName = track.trailid == null ? null : trails.FirstOrDefault(t => t.id == track.trailid)?.name;
                store.SaveTrack(track);
                return Results.Ok(track);
            });

            app.MapGet("/api/Tracks", (HttpContext context, string userid) =>
                Guard(context, oidc, userid) ?? Results.Ok(store.Tracks(userid)));

            app.MapDelete("/api/Tracks/{userid},{id:guid}", (HttpContext context, string userid, Guid id) =>
                Guard(context, oidc, userid) ?? (store.RemoveTrack(userid, id) ? Results.Ok() : Results.NotFound()));

            app.MapGet("/api/Amenities", (int trailid, int section) =>
            {
                var trail = trails.FirstOrDefault(t => t.id == trailid);
                return trail == null ? Results.NotFound() : Results.Ok(Near(amenities, trail.Geometry, section));
            });

            app.MapGet("/api/TrackAmenities", (Guid trackid, int section) =>
            {
                var track = store.FindTrack(trackid);
                return track == null ? Results.NotFound() : Results.Ok(Near(amenities, track.Geometry, section));
            });

            app.MapGet("/api/OfflineTrails", (string territory, int? offset) =>
                trails.Where(t => string.Equals(t.territory, territory, StringComparison.OrdinalIgnoreCase))
                    .Skip(Math.Max(0, offset ?? 0)).Take(250).Select(t => t.WithChart(null)).ToList());

            const string geocoder = "/arcgis/rest/services/World/GeocodeServer/";
            app.MapGet(geocoder + "suggest", (string text) =>
            {
                // Suggestions come only from places.json, by a case-insensitive substring match on
                // name or address, and magicKey is the place's index in that list; the ArcGIS
                // World geocoder searches its own worldwide data instead.
                var found = string.IsNullOrWhiteSpace(text) ? new List<int>() : Enumerable.Range(0, places.Count)
                    .Where(i => Contains(places[i].name, text) || Contains(places[i].address, text)).Take(5).ToList();
                return new
                {
                    suggestions = found.Select(i => new { text = places[i].name + ", " + places[i].address, magicKey = i.ToString(), isCollection = false }).ToList()
                };
            });

            app.MapGet(geocoder + "findAddressCandidates", (string singleLine, string magicKey) =>
            {
                IEnumerable<Place> found;
                if (!string.IsNullOrEmpty(magicKey))
                {
                    // When a magicKey is given, singleLine is ignored here and the key alone picks
                    // the place, whereas the ArcGIS service takes the two together: the magicKey
                    // from suggest along with the suggestion text in singleLine.
                    found = int.TryParse(magicKey, out int index) && index >= 0 && index < places.Count ? new[] { places[index] } : new Place[0];
                }
                else
                {
                    var text = (singleLine ?? string.Empty).Trim();
                    found = text.Length == 0 ? new Place[0] : places.Where(p =>
                        Contains(p.name + ", " + p.address, text) || Contains(text, p.name));
                }
                // Every candidate gets a fixed score of 100, while the World geocoder scores each
                // candidate from 0 to 100 by how well it matches.
                return new
                {
                    candidates = found.Select(p => new { address = p.name + ", " + p.address, location = new { x = p.x, y = p.y }, score = 100 }).ToList()
                };
            });

            oidc.Map(app);
            return app;
        }

        private static List<T> Load<T>(string folder, string file)
        {
            return JsonSerializer.Deserialize<List<T>>(File.ReadAllText(Path.Combine(folder, file)), JsonOptions);
        }

        private static bool Contains(string value, string text)
        {
            return value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // Null when the bearer token is valid and belongs to userid; else the answer to send.
        private static IResult Guard(HttpContext context, Oidc oidc, string userid)
        {
            var subject = oidc.Subject(context);
            if (subject == null)
            {
                context.Response.Headers["WWW-Authenticate"] = "Bearer";
                return Results.Unauthorized();
            }
            return Store.SameUser(subject, userid) ? null : Results.StatusCode(StatusCodes.Status403Forbidden);
        }

        private static List<Amenity> Near(List<Amenity> amenities, NetTopologySuite.Geometries.Geometry geometry, int section)
        {
            var lines = Geo.Lines(geometry);
            if (section < 1 || section > lines.Count)
            {
                return new List<Amenity>();
            }
            return amenities.Where(a => Geo.WithinMeters(lines[section - 1], a.Geometry, AmenityDistance)).ToList();
        }
    }
}
