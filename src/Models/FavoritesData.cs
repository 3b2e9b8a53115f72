/*
 * Links one user id to one trail id as a favourite.
 */
namespace NordaVio.Mobile.Models
{
    public class FavoritesData
    {
        public int id { get; set; }
        public string userid { get; set; }
        public int trailid { get; set; }
    }
}
