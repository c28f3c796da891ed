/*
 * A flyout item with one extra bindable char property, FontIcon, so flyout templates can bind a
 * glyph to show as the item's icon.
 */
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Navigation
{
    //https://stackoverflow.com/questions/62436925/adding-an-icon-visual-element-in-shell-flyout-items
    public class SelvedexFlyoutItem : FlyoutItem
    {
        /// <summary>
        /// Registered as OneWay, with no validation, coercion or change callbacks, so any char is
        /// accepted as set.
        /// </summary>
        public static readonly BindableProperty FontIconProperty = BindableProperty.Create
        (
             propertyName: "FontIcon",
             returnType: typeof(char),
             declaringType: typeof(SelvedexFlyoutItem),
             defaultValue: null,
             defaultBindingMode: BindingMode.OneWay,
             validateValue: null,
             propertyChanged: null,
             propertyChanging: null,
             coerceValue: null,
             defaultValueCreator: null
        );

        /// <summary>
        /// The wrapper reads and writes through the bindable store, so values set in XAML or by
        /// bindings reach the getter.
        /// </summary>
        public char FontIcon
        {
            get { return (char)GetValue(FontIconProperty); }
            set { SetValue(FontIconProperty, value); }
        }
    }
}
