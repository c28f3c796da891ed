// Stands in for Mono.Android's Android.Views and Android.Widget: the view classes that renderers and
// their native controls derive from, and an activity's Window (no drawing: the stand-in device has
// no screen).
using Android.Content;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public StatusBarVisibility SystemUiVisibility { get; set; }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }
    }
}

namespace Android.Widget
{
    public class FrameLayout : Android.Views.ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }
}

namespace Android.Views
{
    [System.Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LightStatusBar = 8192,
    }

    public enum StatusBarVisibility
    {
        Visible = 0,
    }

    /// <summary>An activity's window: its status bar colour and its decor view's system UI flags.</summary>
    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new View(context);
        }

        public int StatusBarColor { get; private set; }

        public View DecorView { get; }

        public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color.ToArgb();
    }
}
