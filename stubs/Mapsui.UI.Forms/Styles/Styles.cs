// Stand-in for Mapsui 2.x (not served here): Mapsui.Styles IStyle, Style, VectorStyle, SymbolStyle, Pen and Brush.
namespace Mapsui.Styles
{
    public interface IStyle
    {
        float Opacity { get; set; }
    }

    public class Style : IStyle
    {
        public float Opacity { get; set; } = 1f;
    }

    public class VectorStyle : Style
    {
        // Outline and Line start non-null so `Line = { Color = .., Width = .. }` initializers work.
        public Brush Fill { get; set; } = new Brush(Color.White);
        public Pen Outline { get; set; } = new Pen(Color.Gray, 1);
        public Pen Line { get; set; } = new Pen(Color.Black, 1);
    }

    public class SymbolStyle : VectorStyle
    {
        public double SymbolScale { get; set; } = 1.0;
    }

    public class Pen
    {
        public Pen(Color color, double width = 1)
        {
            Color = color;
            Width = width;
        }

        public Color Color { get; set; } = Color.Black;
        public double Width { get; set; } = 1;
    }

    public class Brush
    {
        public Brush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }
}
