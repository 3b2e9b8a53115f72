using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NordaVio.Mobile.Models.Trails;
using NordaVio.Mobile.Services.Settings;

namespace NordaVio.Mobile.Services
{
    /// <summary>
    /// Amenities near one section (line, counted from 1) of a trail or of a saved track.
    /// </summary>
    public class AmenitiesDataStore
    {
        private static string Backend => new SettingsService().BackendEndpoint;

        public async Task<IEnumerable<Amenity>> GetAmenitiesAsync(int trailid, int section)
        {
            var requestProvider = new RequestProvider.RequestProvider();
            return await requestProvider.GetAsync<List<Amenity>>(Backend + "api/Amenities?trailid=" + trailid + "&section=" + section);
        }

        public async Task<IEnumerable<Amenity>> GetTrackAmenitiesAsync(Guid trackid, int section)
        {
            var requestProvider = new RequestProvider.RequestProvider();
            return await requestProvider.GetAsync<List<Amenity>>(Backend + "api/TrackAmenities?trackid=" + trackid + "&section=" + section);
        }
    }
}
