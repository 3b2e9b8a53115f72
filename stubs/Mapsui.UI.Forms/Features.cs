// Stand-in for Mapsui 2.x (not served here): Mapsui.Providers IFeature, Feature and Features.
using System.Collections.Generic;
using Mapsui.Geometries;
using Mapsui.Styles;

namespace Mapsui.Providers
{
    public interface IFeature
    {
        Geometry Geometry { get; set; }

        /// <summary>
        /// Attribute value by name; null when the name was never set.
        /// </summary>
        object this[string key] { get; set; }
    }

    public class Feature : IFeature
    {
        private readonly Dictionary<string, object> attributes = new Dictionary<string, object>();

        public Geometry Geometry { get; set; }
        public ICollection<IStyle> Styles { get; set; } = new List<IStyle>();

        public object this[string key]
        {
            get => attributes.TryGetValue(key, out var value) ? value : null;
            set => attributes[key] = value;
        }
    }

    public class Features : List<IFeature>
    {
    }
}
