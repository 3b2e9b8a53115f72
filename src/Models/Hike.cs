/*
 * A recording: an observable list of position fixes and when it was recorded.
 */
using System;
using System.Collections.ObjectModel;

namespace NordaVio.Mobile.Models
{
    public class Hike
    {
        public ObservableCollection<GPS> Points { get; set; }
        public DateTime RecordedTimeStamp { get; set; }
    }
}
