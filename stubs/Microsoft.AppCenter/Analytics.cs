// Stand-in for Microsoft.AppCenter.Analytics.Analytics: the app only names the service when starting
// App Center and tracks no events, so it holds nothing.
namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}
