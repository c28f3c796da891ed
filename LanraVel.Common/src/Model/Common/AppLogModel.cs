/*
 * Log entry with user, area, message, caller and data, stamped with a new id and the current time.
 */
using Newtonsoft.Json.Serialization;
using System;
using System.Runtime.Serialization;

namespace LanraVel.Common.Model.Common
{
    public class AppLogModel
    {
        public Guid Id { get; } = Guid.NewGuid();
        public Guid UserId { get; set; }
        public string Area { get; set; }
        public string Message { get; set; }
        public string CallerName { get; set; }
        public string Data { get; set; }
        public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.Now;

        /// <summary>
        /// Newtonsoft.Json calls this when an error occurs during (de)serialization; marking it
        /// handled skips the failing member instead of throwing.
        /// </summary>
        [OnError]
        internal void OnError(StreamingContext context, ErrorContext errorContext)
        {
            errorContext.Handled = true;
        }
    }
}
