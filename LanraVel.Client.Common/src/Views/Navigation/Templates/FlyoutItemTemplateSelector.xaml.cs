/*
 * Picks the flyout template per item: FlyoutItems routed "Header" get the header template and are
 * disabled, and all other items get the item template.
 */
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Navigation.Templates
{

    //https://stackoverflow.com/questions/62670573/creating-two-header-items-in-xamarin-forms-shell
    public class FlyoutItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NavigationHeaderTemplate { get; set; }
        public DataTemplate NavigationItemTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items that are not FlyoutItems, such as menu items, skip this check and use the item
            // template.
            if (item is FlyoutItem && ((FlyoutItem)item).Route == "Header")
            {
                ((FlyoutItem)item).IsEnabled = false;
                return NavigationHeaderTemplate;
            }
            return NavigationItemTemplate;
        }
    }
}
