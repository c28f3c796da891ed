// Stands in for Xamarin.Essentials' Android Platform class (kept apart from the Xamarin.Essentials
// stand-in): Init keeps the activity; permission results have no request waiting for them here, as
// the stand-in device asks the user for none.
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }
    }
}
