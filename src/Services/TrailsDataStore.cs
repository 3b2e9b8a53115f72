/*
 * Wraps the backend's trail and favorite endpoints and a geocoder lookup, and also keeps a
 * separate in-memory trail list. Add, update and delete change only that list. Each fetch builds a
 * URL from the current backend setting, creates a new RequestProvider and awaits a typed GET, POST
 * or DELETE. Favorite calls pass the caller's access token on to the provider, while trail lookups
 * and geocoding send none.
 */
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using NordaVio.Mobile.Models;
using NordaVio.Mobile.Models.Trails;
using NordaVio.Mobile.Services;
using Mapsui.Geometries;
using NordaVio.Mobile.Services.RequestProvider;
using NordaVio.Mobile.Services.Settings;

namespace NordaVio.Mobile.Services
{
    public class TrailsDataStore
    {
        /// <summary>
        /// This is local storage only: no method here fills it from the backend, and GetItemAsync
        /// does not read it.
        /// </summary>
        private List<Trail> items;

        const string ApiUrlBase = "api/Trails?nelat=41.66037545718436&nelng=-81.39892558880452&swlat=41.632379274187514&swlng=-81.42248611279126&zoom=14";
        
        /// <summary>
        /// A new SettingsService is read on every access, so a changed endpoint applies from the
        /// next call onward. Paths are appended directly to this value, so the endpoint needs a
        /// trailing slash.
        /// </summary>
        private static string Backend => new SettingsService().BackendEndpoint;

        public TrailsDataStore()
        {
            items = new List<Trail>();
        }

        public async Task<bool> AddItemAsync(Trail item)
        {
            items.Add(item);

            // Task.FromResult keeps the async signature, but the work finishes synchronously and
            // the result is always true.
            return await Task.FromResult(true);
        }

        public async Task<bool> UpdateItemAsync(Trail item)
        {
            // If no trail has this id, _item is null and Remove(null) removes nothing, so the item
            // is just appended. In either case the updated trail ends up last in the list.
            var _item = items.Where((Trail arg) => arg.id == item.id).FirstOrDefault();
            
            items.Remove(_item);
            items.Add(item);

            return await Task.FromResult(true);
        }

        public async Task<bool> DeleteItemAsync(int id)
        {
            // A missing id leaves the list unchanged, yet the method still returns true.
            var _item = items.Where((Trail arg) => arg.id == id).FirstOrDefault();
            items.Remove(_item);

            return await Task.FromResult(true);
        }
          
        public async Task<Trail> GetItemAsync(int id)
        {
            var url = Backend + "api/Trails/" + id;
            RequestProvider.RequestProvider requestProvider = new RequestProvider.RequestProvider();

            return await requestProvider.GetAsync<Trail>(url);
        }

        public async Task<Trail> GetTrailElevationAsync(int id)
        {
            var url = Backend + "api/Trails/" + id;
            RequestProvider.RequestProvider requestProvider = new RequestProvider.RequestProvider();
            return await requestProvider.GetAsync<Trail>(url);
        }

        public async Task<Mapsui.Geometries.Point> GetLatLon(string location, string magickey)
        {

            RequestProvider.RequestProvider requestProvider = new RequestProvider.RequestProvider();
            // Sends the free-text location and the magic key to the geocoder's
            // findAddressCandidates endpoint as a JSON request. The first candidate's x and y
            // become the point.
            var result = await requestProvider.GetAsync<RootObject>(new SettingsService().GeocoderEndpoint + "findAddressCandidates?singleLine="+ location + "&magicKey=" + magickey + "&f=json");
            Mapsui.Geometries.Point point = new Mapsui.Geometries.Point(result.candidates[0].location.x, result.candidates[0].location.y);

            return point;
        }

        public async Task<IEnumerable<Trail>> GetItemsAsync(double lat, double lon, double minlat, double minlon, int zoom, bool forceRefresh = false)
        {
            // InvariantCulture keeps the decimal separator as '.', even on devices whose culture
            // uses a comma.
            var url = Backend + "api/Trails?nelat=" + minlat.ToString(CultureInfo.InvariantCulture) + "&nelng=" + lon.ToString(CultureInfo.InvariantCulture) + "&swlat=" + lat.ToString(CultureInfo.InvariantCulture) + "&swlng=" + minlon.ToString(CultureInfo.InvariantCulture) + "&zoom=" + zoom;
            RequestProvider.RequestProvider requestProvider = new RequestProvider.RequestProvider();

            return  await requestProvider.GetAsync<System.Collections.ObjectModel.ObservableCollection<Trail>>(url);
        }

        public async Task<IEnumerable<Trail>> GetFavoritesAsync(string userid, string accesstoken)
        {
            // The bounding box and zoom are fixed at zero, so the user id is the only query value
            // that changes.
            var url = Backend + "api/favoriteMap?nelat=0&nelng=0&swlat=0&swlng=0&zoom=0&userid=" + userid;
            RequestProvider.RequestProvider requestProvider = new RequestProvider.RequestProvider();

            return await requestProvider.GetAsync<System.Collections.ObjectModel.ObservableCollection<Trail>>(url, accesstoken);
        }

        public async Task<IEnumerable<FavoritesData>> GetFavoriteAsync(string userid, int trailid, string accesstoken)
        {
            var url = Backend + "api/favoriteTrails?userid=" + userid + "&trailid=" + trailid;
            RequestProvider.RequestProvider requestProvider = new RequestProvider.RequestProvider();
            return await requestProvider.GetAsync<System.Collections.ObjectModel.ObservableCollection<FavoritesData>>(url, accesstoken);
        }

        public async Task<FavoritesData> SaveFavoriteAsync(int trailid, string userid, string accesstoken)
        {
            //api/favoriteTrails
            var url = Backend + "api/favoriteTrails";
            RequestProvider.RequestProvider requestProvider = new RequestProvider.RequestProvider();
            // The POST body carries only the trail and user ids.
            var fav = new FavoritesData
            {
                trailid = trailid,
                userid = userid
            };
            return await requestProvider.PostAsync<FavoritesData>(url, fav, accesstoken);
        }

        public async Task DeleteFavoriteAsync(int trailid, string userid, string accesstoken)
        {
            //api/favoriteTrails/{UserId},{trailid}
            RequestProvider.RequestProvider requestProvider = new RequestProvider.RequestProvider();
            // The user id and the trail id share one path segment, joined by a comma. For example,
            // user "u1" and trail 7 give api/favoriteTrails/u1,7.
            var url = Backend + "api/favoriteTrails/" + userid + "," + trailid;
            await requestProvider.DeleteAsync(url, accesstoken);
        }
    }
}
