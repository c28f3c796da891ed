// Stands in for Mono.Android's Android.Content, Android.Content.PM and Android.Content.Res: Context
// (a ContextWrapper hands everything to the application context, which is the stand-in device's
// system side), Intent and ComponentName, and the enums the activity attribute and code name.
using System;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string NotificationService = "notification";

        public abstract string PackageName { get; }
        public abstract Context ApplicationContext { get; }
        public abstract Java.Lang.Object GetSystemService(string name);
        public abstract ComponentName StartService(Intent service);
        public abstract ComponentName StartForegroundService(Intent service);
        /// <summary>
        /// ContentResolver here has no members, unlike Android's, which queries and opens content
        /// by URI.
        /// </summary>
        public ContentResolver ContentResolver { get; } = new ContentResolver();
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper(Context baseContext)
        {
            BaseContext = baseContext;
        }

        public Context BaseContext { get; private set; }

        protected virtual void AttachBaseContext(Context baseContext) => BaseContext = baseContext;

        internal void Attach(Context baseContext) => AttachBaseContext(baseContext);

        public override string PackageName => BaseContext.PackageName;
        public override Context ApplicationContext => BaseContext.ApplicationContext;
        public override Java.Lang.Object GetSystemService(string name) => BaseContext.GetSystemService(name);
        public override ComponentName StartService(Intent service) => BaseContext.StartService(service);
        public override ComponentName StartForegroundService(Intent service) => BaseContext.StartForegroundService(service);
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }
        public string ClassName { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext.PackageName, type.FullName);
            ComponentType = type;
        }

        public ComponentName Component { get; }

        internal Type ComponentType { get; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }
}
