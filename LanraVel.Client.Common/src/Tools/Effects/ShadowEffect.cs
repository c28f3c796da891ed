/*
 * Attaches the platform effect that resolves under the name "LanneNo.ShadowEffect".
 */
using Newtonsoft.Json;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Tools.Effects
{
    public class ShadowEffect : RoutingEffect
    {
        public ShadowEffect() : base("LanneNo.ShadowEffect")
        {
        }
    }
}
