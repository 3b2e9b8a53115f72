/*
 * Calls the backend's api/Tracks endpoints through RequestProvider to save, list and delete a
 * user's tracks. Each call sends the caller's access token as a bearer token. The base URL is read
 * from SettingsService on every call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NordaVio.Mobile.Models;
using NordaVio.Mobile.Services.Settings;

namespace NordaVio.Mobile.Services
{
    public class TracksDataStore
    {
        private static string Backend => new SettingsService().BackendEndpoint;

        public async Task<track> SaveTrackAsync(track track, string accesstoken)
        {
            var url = Backend + "api/Tracks";
            RequestProvider.RequestProvider requestProvider = new RequestProvider.RequestProvider();

            // TResult is inferred as track, so the server's response body is read back as a track.
            return await requestProvider.PostAsync(url, track, accesstoken);
        }

        public async Task<IEnumerable<SavedTracks>> GetTracksAsync(string userid, string accesstoken)
        {
            var url = Backend + "api/Tracks?userid=" + userid;
            RequestProvider.RequestProvider requestProvider = new RequestProvider.RequestProvider();

            return await requestProvider.GetAsync<List<SavedTracks>>(url, accesstoken);
        }

        public async Task DeleteTrackAsync(string userid, Guid id, string accesstoken)
        {
            // The user ID and track ID share one path segment, separated by a comma, for example
            // api/Tracks/{userid},{id}, with the Guid in its default hyphenated form.
            var url = Backend + "api/Tracks/" + userid + "," + id;
            RequestProvider.RequestProvider requestProvider = new RequestProvider.RequestProvider();

            await requestProvider.DeleteAsync(url, accesstoken);
        }
    }
}
