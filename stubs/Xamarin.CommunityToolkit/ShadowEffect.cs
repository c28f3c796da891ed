// Stand-in for Xamarin.CommunityToolkit.Effects.ShadowEffect: setting the attached Color adds the shadow
// effect to the element, for a platform that draws it.
using System.Linq;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public class ShadowEffect : RoutingEffect
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.CreateAttached("Color", typeof(Color), typeof(ShadowEffect), Color.Default,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (bindable is VisualElement element && !element.Effects.OfType<ShadowEffect>().Any())
                    element.Effects.Add(new ShadowEffect());
            });

        public ShadowEffect() : base("Xamarin.CommunityToolkit.ShadowEffect")
        {
        }

        public static Color GetColor(BindableObject bindable) => (Color)bindable.GetValue(ColorProperty);

        public static void SetColor(BindableObject bindable, Color value) => bindable.SetValue(ColorProperty, value);
    }
}
