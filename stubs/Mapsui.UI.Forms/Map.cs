// Stand-in for Mapsui 2.x (not served here): Mapsui.Map, the layers and the home action of a map.
using System;
using Mapsui.Layers;

namespace Mapsui
{
    public class Map
    {
        public LayerCollection Layers { get; } = new LayerCollection();

        /// <summary>
        /// Stored only; whoever wants the home view calls Home(mapControl.Navigator). Null until set.
        /// </summary>
        public Action<INavigator> Home { get; set; }

        public bool RotationLock { get; set; }
    }
}
