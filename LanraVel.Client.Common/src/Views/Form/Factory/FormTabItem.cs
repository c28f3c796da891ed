/*
 * A Sharpnado underlined tab header that keeps the Guid of the form tab it stands for, labelled
 * with the tab title and styled from the FormTabItemStyle resource.
 */
using System;
using Sharpnado.Tabs;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Form.Factory
{
    public class FormTabItem : MaterialUnderlinedTabItem
    {
        public FormTabItem(Guid tabItemId, string title)
        {
            TabItemId = tabItemId;
            Label = title;
            Padding = new Thickness(15, 0);
            SetDynamicResource(StyleProperty, "FormTabItemStyle");
        }
        
        public Guid TabItemId { get; }
    }
}
