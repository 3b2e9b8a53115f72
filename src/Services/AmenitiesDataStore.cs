/*
 * Fetches the amenities of one section from the back end's API, either for a trail by its integer
 * id or for a track by its Guid. The endpoint is read again on each call and must end with a
 * slash, because the path is appended straight onto it. A new RequestProvider is made for each
 * call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NordaVio.Mobile.Models.Trails;
using NordaVio.Mobile.Services.Settings;

namespace NordaVio.Mobile.Services
{
    public class AmenitiesDataStore
    {
        private static string Backend => new SettingsService().BackendEndpoint;

        public async Task<IEnumerable<Amenity>> GetAmenitiesAsync(int trailid, int section)
        {
            var url = Backend + "api/Amenities?trailid=" + trailid + "&section=" + section;
            RequestProvider.RequestProvider requestProvider = new RequestProvider.RequestProvider();

            return await requestProvider.GetAsync<List<Amenity>>(url);
        }

        public async Task<IEnumerable<Amenity>> GetTrackAmenitiesAsync(Guid trackid, int section)
        {
            var url = Backend + "api/TrackAmenities?trackid=" + trackid + "&section=" + section;
            RequestProvider.RequestProvider requestProvider = new RequestProvider.RequestProvider();

            return await requestProvider.GetAsync<List<Amenity>>(url);
        }
    }
}
