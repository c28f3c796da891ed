// Stand-in for Microsoft.AppCenter.Crashes: tracked errors, and once started the app's unhandled
// exceptions with the attachments the app gives for them, are written to the console; nothing is sent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static Func<ErrorReport, IEnumerable<ErrorAttachmentLog>> GetErrorAttachments { get; set; }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            var details = (properties ?? new Dictionary<string, string>()).Select(p => $"{p.Key}={p.Value}")
                .Concat(attachments.Select(a => $"{a.FileName}: {a.Text}"));
            Console.WriteLine($"Crashes: error {exception} [{string.Join("; ", details)}]");
        }

        internal static void Start() =>
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                var exception = e.ExceptionObject as Exception;
                // Attachments are requested here at the moment of the crash. The App Center SDK
                // requests them when it processes the crash report on the app's next start.
                var attachments = GetErrorAttachments?.Invoke(new ErrorReport(exception)) ?? Enumerable.Empty<ErrorAttachmentLog>();
                Console.WriteLine($"Crashes: crash {exception} [{string.Join("; ", attachments.Select(a => $"{a.FileName}: {a.Text}"))}]");
            };
    }

    public class ErrorReport
    {
        public ErrorReport(Exception exception) => Exception = exception;

        public Exception Exception { get; }
    }

    public class ErrorAttachmentLog
    {
        public string Text { get; private set; }

        public string FileName { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) =>
            new ErrorAttachmentLog { Text = text, FileName = fileName };
    }
}
