using Xamarin.Forms;

namespace NordaVio.Mobile.Extensions
{
    /// <summary>
    /// A toolbar item that can be hidden through a binding.
    /// </summary>
    public class ToolbarItemEx : ToolbarItem
    {
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(ToolbarItemEx), true);

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }
    }
}
