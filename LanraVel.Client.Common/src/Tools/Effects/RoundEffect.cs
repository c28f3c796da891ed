/*
 * Routes to the platform effect resolved as "LanneNo.RoundEffect".
 */
using Xamarin.Forms;

namespace LanraVel.Client.Common.Tools.Effects
{
    public class RoundEffect : RoutingEffect
    {
        public RoundEffect() : base("LanneNo.RoundEffect")
        {
        }
    }
}
