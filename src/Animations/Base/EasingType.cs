/*
 * Names the easing curves an animation can use: bounce, cubic, sine and spring, each with in and
 * out forms, plus linear.
 */
namespace NordaVio.Mobile.Animations.Base
{
    public enum EasingType
    {
        BounceIn,
        BounceOut,
        CubicIn,
        CubicInOut,
        CubicOut,
        Linear,
        SinIn,
        SinInOut,
        SinOut,
        SpringIn,
        SpringOut
    }
}
