using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NordaVio.Mobile.Models;
using NordaVio.Mobile.Services.Settings;

namespace NordaVio.Mobile.Services
{
    /// <summary>
    /// Place suggestions from the geocoder for a search text.
    /// </summary>
    public class ArcGISDataStore
    {
        public async Task<IEnumerable<Suggestion>> GetItemsAsync(string text)
        {
            var requestProvider = new RequestProvider.RequestProvider();
            var url = new SettingsService().GeocoderEndpoint + "suggest?text=" + Uri.EscapeDataString(text) + "&f=json";
            var result = await requestProvider.GetAsync<SuggestResult>(url);
            return result.suggestions;
        }

        private class SuggestResult
        {
            public List<Suggestion> suggestions { get; set; }
        }
    }
}
