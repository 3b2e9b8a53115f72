namespace NordaVio.Mobile.Models
{
    /// <summary>
    /// A place suggested by the geocoder for a search text.
    /// </summary>
    public class Suggestion
    {
        public string text { get; set; }
        public string magicKey { get; set; }
        public bool isCollection { get; set; }
    }
}
