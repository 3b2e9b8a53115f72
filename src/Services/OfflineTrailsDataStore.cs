using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NordaVio.Mobile.Models;
using NordaVio.Mobile.Services.Settings;

namespace NordaVio.Mobile.Services
{
    /// <summary>
    /// The trails of a territory, 250 at a time from an offset.
    /// </summary>
    public class OfflineTrailsDataStore
    {
        public async Task<IEnumerable<OfflineTrailsDB>> GetItemsAsync(string territory, int offset)
        {
            var requestProvider = new RequestProvider.RequestProvider();
            var url = new SettingsService().BackendEndpoint + "api/OfflineTrails?territory=" + Uri.EscapeDataString(territory) + "&offset=" + offset;
            return await requestProvider.GetAsync<List<OfflineTrailsDB>>(url);
        }
    }
}
