/*
 * Adds an IsVisible property to a toolbar item. Whenever the value changes, the item is shown or
 * hidden by adding it to, or removing it from, its parent page's toolbar list. Nothing happens
 * while the item has no page as its parent.
 */
using Xamarin.Forms;

namespace NordaVio.Mobile.Extensions
{
    public class ToolbarItemEx : ToolbarItem
    {
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(ToolbarItemEx), true, propertyChanged: OnIsVisibleChanged);

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        private static void OnIsVisibleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var item = (ToolbarItemEx)bindable;
            var page = item.Parent as Page;
            if (page == null)
            {
                return;
            }
            // The Contains check keeps the item from being added twice.
            if ((bool)newValue && !page.ToolbarItems.Contains(item))
            {
                page.ToolbarItems.Add(item);
            }
            else if (!(bool)newValue)
            {
                page.ToolbarItems.Remove(item);
            }
        }
    }
}
