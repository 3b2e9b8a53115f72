/*
 * One territory's name and the country it belongs to.
 */
namespace NordaVio.Mobile.Models
{
    public class territories
    {
        public string country { get; set; }
        public string name { get; set; }
    }
}
