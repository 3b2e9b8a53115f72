// Stand-in for Mapsui 2.x (not served here): Mapsui.Animations.Easing; only a value, since nothing is animated.
namespace Mapsui.Animations
{
    public class Easing
    {
        public static readonly Easing CubicInOut = new Easing();

        private Easing()
        {
        }
    }
}
