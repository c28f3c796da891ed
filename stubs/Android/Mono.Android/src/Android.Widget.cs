// Stands in for Mono.Android's Toast and ProgressDialog: the stand-in device shows them by printing.
using System;
using Android.Content;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text) { _text = text; }

        /// <summary>
        /// The context and duration are ignored in this stub, unlike Android, where the duration
        /// sets how long the toast stays visible.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Console.WriteLine($"[toast] {_text}");
    }
}

namespace Android.App
{
    public class ProgressDialog : Java.Lang.Object
    {
        private string _message;

        public ProgressDialog(Context context)
        {
        }

        public bool Indeterminate { get; set; }
        public int Progress { get; set; }
        public bool IsShowing { get; private set; }

        public void SetCancelable(bool flag)
        {
        }

        public void SetMessage(string message)
        {
            _message = message;
            if (IsShowing)
            {
                Print();
            }
        }

        public void Show()
        {
            IsShowing = true;
            Print();
        }

        public void Dismiss() => IsShowing = false;

        private void Print() => Console.WriteLine(Indeterminate ? $"[progress] {_message}" : $"[progress] {_message} ({Progress}%)");
    }
}
