// Stands in for Mono.Android's Java.Lang, Java.IO, Java.Net and Java.Interop types: the base of every
// bound Java object (its Handle stays non-zero until the object is disposed), exceptions, File, URL.
using System;
using System.Threading;

namespace Java.Lang
{
    public class Object : IDisposable, Android.Runtime.IJavaObject
    {
        static long _lastHandle;

        public Object()
        {
            // This is a process-wide counter here, not a JNI reference.
            Handle = new IntPtr(Interlocked.Increment(ref _lastHandle));
        }

        public IntPtr Handle { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Handle = IntPtr.Zero;
        }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            AbsolutePath = System.IO.Path.GetFullPath(pathname);
        }

        public string AbsolutePath { get; }
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }
}

namespace Java.Net
{
    public class URL : Java.Lang.Object
    {
        private readonly Uri _uri;

        public URL(string spec)
        {
            _uri = new Uri(spec);
        }

        public override string ToString() => _uri.ToString();
    }
}

namespace Java.Interop
{
    public static class JavaObjectExtensions
    {
        public static TResult JavaCast<TResult>(this Android.Runtime.IJavaObject instance) where TResult : class, Android.Runtime.IJavaObject
        {
            // A plain cast, so the managed object must already implement TResult; Mono.Android
            // instead checks the underlying Java object.
            return (TResult)instance;
        }
    }
}
