/*
 * Asks the geocoder for place suggestions that match typed text. The text is percent-escaped into
 * the query, the JSON answer is read into a private wrapper, and only that wrapper's suggestion
 * list is returned.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NordaVio.Mobile.Models;
using NordaVio.Mobile.Services.Settings;

namespace NordaVio.Mobile.Services
{
    public class ArcGISDataStore
    {
        private static string Geocoder => new SettingsService().GeocoderEndpoint;

        public async Task<IEnumerable<Suggestion>> GetItemsAsync(string text)
        {
            var url = Geocoder + "suggest?text=" + Uri.EscapeDataString(text) + "&f=json";
            RequestProvider.RequestProvider requestProvider = new RequestProvider.RequestProvider();
            var result = await requestProvider.GetAsync<SuggestResult>(url);
            return result.suggestions;
        }

        private class SuggestResult
        {
            public List<Suggestion> suggestions { get; set; }
        }
    }
}
