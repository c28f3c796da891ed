/*
 * Measures wall-clock time for a keyed operation: the constructor logs a start line, Track logs
 * the time since construction with a message, and Dispose logs the final elapsed time, all through
 * AppLogManager.Log at its default Verbose level.
 */
using Microsoft.AppCenter;
using System;

namespace LanraVel.Client.Common.Domain.Manager
{
    public class TimeTracker : IDisposable
    {
        private const string LOG_DATE_FORMAT = "dd/MM/yy HH:mm:ss fff";


        private string _key;
        private readonly AppLogManager.LogType _logType;
        private DateTime _startTime;

        public TimeTracker(string key, AppLogManager.LogType logType)
        {
            _key = key;
            _logType = logType;
            _startTime = DateTime.Now;

            AppLogManager.Log($"{_key} - { DateTime.Now.ToString(LOG_DATE_FORMAT) } - Time tracker started", _logType);
        }


        /// <summary>
        /// Elapsed time is always measured from construction, not from the previous Track call; a
        /// call 1.5 seconds after start logs 1500ms.
        /// </summary>
        public void Track(string message)
        {

            var elapsedTime = DateTime.Now - _startTime;


            AppLogManager.Log($"{_key} - Elapsed time: {elapsedTime.TotalMilliseconds}ms - { DateTime.Now.ToString(LOG_DATE_FORMAT) } - {message}", _logType);

        }

        public void Dispose()
        {

            var elapsedTime = DateTime.Now - _startTime;


            AppLogManager.Log($"{_key} - Elapsed time: {elapsedTime.TotalMilliseconds}ms - { DateTime.Now.ToString(LOG_DATE_FORMAT) } - Time Tracker completed", _logType);

        }
    }
}
