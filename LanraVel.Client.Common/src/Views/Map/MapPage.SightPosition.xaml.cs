/*
 * Centers SightLbl in its RelativeLayout parent, shifted by half the difference between opposite
 * iOS safe-area insets.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace LanraVel.Client.Common.Views.Map
{
    public partial class MapPage : SelvedexBasePage, ISelvedexPage
    {
		private void EnsureSightPosition()
		{
			// The insets are read once here and captured by both lambdas, so later inset changes
			// only apply if this method runs again.
			var safeInsets = On<iOS>().SafeAreaInsets();
			// For example, width 400, left inset 44 and right inset 0 give x = 200 - 15 + 22 =
			// 207.
			SightLbl.SetValue(
				RelativeLayout.XConstraintProperty,
				Constraint.RelativeToParent(p => p.Width / 2 - 15 - (safeInsets.Right - safeInsets.Left) / 2));

			SightLbl.SetValue(
				RelativeLayout.YConstraintProperty,
				Constraint.RelativeToParent(p => p.Height / 2 - 15 - (safeInsets.Bottom - safeInsets.Top) / 2));
		}
	}
}
