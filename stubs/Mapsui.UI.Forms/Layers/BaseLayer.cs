// Stand-in for Mapsui 2.x (not served here): Mapsui.Layers ILayer and BaseLayer.
using Mapsui.Styles;

namespace Mapsui.Layers
{
    /// <summary>
    /// Mapsui's ILayer also declares Opacity; here only BaseLayer has it.
    /// </summary>
    public interface ILayer
    {
        string Name { get; set; }
        IStyle Style { get; set; }
        bool Enabled { get; set; }
        bool IsMapInfoLayer { get; set; }
    }

    public abstract class BaseLayer : ILayer
    {
        public string Name { get; set; } = "";
        public IStyle Style { get; set; } = new VectorStyle();
        public bool Enabled { get; set; } = true;
        public double Opacity { get; set; } = 1;
        public bool IsMapInfoLayer { get; set; }
    }
}
