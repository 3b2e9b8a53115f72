/*
 * Maps the app's own EasingType values onto the built-in Xamarin.Forms easing curves of the same
 * name, so animation code can choose a curve by enum value and pass the result to Forms animation
 * calls.
 */
using NordaVio.Mobile.Animations.Base;
using Xamarin.Forms;

namespace NordaVio.Mobile.Helpers
{
    public static class EasingHelper
    {
        /// <summary>
        /// Each listed member returns the Forms curve it names; any other value, including an
        /// undefined integer cast to the enum, reaches the default branch.
        /// </summary>
        public static Xamarin.Forms.Easing GetEasing(EasingType type)
        {
            switch (type)
            {
                case EasingType.BounceIn:
                    return Xamarin.Forms.Easing.BounceIn;
                case EasingType.BounceOut:
                    return Xamarin.Forms.Easing.BounceOut;
                case EasingType.CubicIn:
                    return Xamarin.Forms.Easing.CubicIn;
                case EasingType.CubicInOut:
                    return Xamarin.Forms.Easing.CubicInOut;
                case EasingType.CubicOut:
                    return Xamarin.Forms.Easing.CubicOut;
                case EasingType.Linear:
                    return Xamarin.Forms.Easing.Linear;
                case EasingType.SinIn:
                    return Xamarin.Forms.Easing.SinIn;
                case EasingType.SinInOut:
                    return Xamarin.Forms.Easing.SinInOut;
                case EasingType.SinOut:
                    return Xamarin.Forms.Easing.SinOut;
                case EasingType.SpringIn:
                    return Xamarin.Forms.Easing.SpringIn;
                case EasingType.SpringOut:
                    return Xamarin.Forms.Easing.SpringOut;
                // Unmapped values give null instead of throwing.
                default:
                    return null;
            }
        }
    }
}
