using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common
{
    public partial class App : Application
    {
    }
}
