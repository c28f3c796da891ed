using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.UserProfile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : SelvedexBasePage
	{
	}
}
