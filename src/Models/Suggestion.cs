/*
 * One geocoder suggestion: its text, its lookup key, and whether it names a collection.
 */
namespace NordaVio.Mobile.Models
{
    public class Suggestion
    {
        public string text { get; set; }
        public string magicKey { get; set; }
        public bool isCollection { get; set; }
    }
}
