// Stands in for Xamarin.Forms.Svg's Android part: Init keeps the context that SVG images are drawn for.
using Android.Content;

namespace Xamarin.Forms.Svg.Droid
{
    public static class SvgImage
    {
        public static Context Context { get; private set; }

        public static void Init(Context context)
        {
            Context = context;
        }
    }
}
