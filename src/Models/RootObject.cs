/*
 * Shapes a geocoding answer: a list of candidates, each with an address, an x/y location and a
 * match score.
 */
using System.Collections.Generic;

namespace NordaVio.Mobile.Models
{
    public class RootObject
    {
        public List<Candidate> candidates { get; set; }
    }

    public class Candidate
    {
        public string address { get; set; }
        public Location location { get; set; }
        public double score { get; set; }
    }

    public class Location
    {
        public double x { get; set; }
        public double y { get; set; }
    }
}
