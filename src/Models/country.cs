/*
 * Holds a single country, identified only by its name.
 */
namespace NordaVio.Mobile.Models
{
    public class country
    {
        public string name { get; set; }
    }
}
