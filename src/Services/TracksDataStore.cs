using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NordaVio.Mobile.Models;
using NordaVio.Mobile.Services.Settings;

namespace NordaVio.Mobile.Services
{
    /// <summary>
    /// The signed-in user's saved tracks on the back end.
    /// </summary>
    public class TracksDataStore
    {
        private static string Backend => new SettingsService().BackendEndpoint;

        public async Task<track> SaveTrackAsync(track track, string accesstoken)
        {
            var requestProvider = new RequestProvider.RequestProvider();
            return await requestProvider.PostAsync(Backend + "api/Tracks", track, accesstoken);
        }

        public async Task<IEnumerable<SavedTracks>> GetTracksAsync(string userid, string accesstoken)
        {
            var requestProvider = new RequestProvider.RequestProvider();
            return await requestProvider.GetAsync<List<SavedTracks>>(Backend + "api/Tracks?userid=" + userid, accesstoken);
        }

        public async Task DeleteTrackAsync(string userid, Guid id, string accesstoken)
        {
            var requestProvider = new RequestProvider.RequestProvider();
            await requestProvider.DeleteAsync(Backend + "api/Tracks/" + userid + "," + id, accesstoken);
        }
    }
}
