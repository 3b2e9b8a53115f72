/*
 * Names one kind of activity a track can be recorded as.
 */
namespace NordaVio.Mobile.Models
{
    public class TrackActivity
    {
        public string Name { get; set; }
    }
}
