/*
 * Fetches the offline trails for one territory and offset from the backend as a JSON list, with no
 * access token sent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NordaVio.Mobile.Models;
using NordaVio.Mobile.Services.Settings;

namespace NordaVio.Mobile.Services
{
    public class OfflineTrailsDataStore
    {
        private static string Backend => new SettingsService().BackendEndpoint;

        public async Task<IEnumerable<OfflineTrailsDB>> GetItemsAsync(string territory, int offset)
        {
            // The territory is URL-escaped, and the offset is appended as a plain integer.
            var url = Backend + "api/OfflineTrails?territory=" + Uri.EscapeDataString(territory) + "&offset=" + offset;
            RequestProvider.RequestProvider requestProvider = new RequestProvider.RequestProvider();

            return await requestProvider.GetAsync<List<OfflineTrailsDB>>(url);
        }
    }
}
