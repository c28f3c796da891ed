/*
 * Keeps an Error threshold for each of five log categories and creates TimeTracker instances that
 * send their timing messages to Log under the category each was given.
 */
using GalaSoft.MvvmLight.Helpers;
using Microsoft.AppCenter;
using LanraVel.Common.Framework.Manager;
using LanraVel.Client.Common.Services;
using LanraVel.Common;

namespace LanraVel.Client.Common.Domain.Manager
{
    public static class AppLogManager
    {
        static LogLevel _logFormula = LogLevel.Error;
        static LogLevel _logNavigation = LogLevel.Error;
        static LogLevel _logMap = LogLevel.Error;
        static LogLevel _logApi = LogLevel.Error;
        static LogLevel _logSignalR = LogLevel.Error;


        public enum LogType
        {
            Formula,
            Navigation,
            Map,
            Api,
            SignalR
        }

        public static void Log(string message, LogType logType, LogLevel loglevel = LogLevel.Verbose)
        {
        }

        /// <summary>
        /// Each call returns a new tracker whose clock starts now; dispose it, for example with
        /// using, to log the total elapsed time.
        /// </summary>
        public static TimeTracker GetTimeTracker(string key, LogType logType)
        {
            return new TimeTracker(key, logType);
        }
    }
}
