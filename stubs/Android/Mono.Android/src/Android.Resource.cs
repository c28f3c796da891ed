// Stands in for Mono.Android's Android.Resource: the system resources the app names.
namespace Android
{
    public static class Resource
    {
        public static class Drawable
        {
            public const int StatNotifySync = 17301636;
        }
    }
}
