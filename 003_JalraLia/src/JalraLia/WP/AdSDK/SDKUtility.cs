using System;
using System.Windows;
using System.Diagnostics;
using System.IO.IsolatedStorage;

namespace JalraLia.WP.AdSDK
{
    /// <summary>
    /// SDK Utility class
    /// </summary>
    public sealed class SDKUtility
    {
        /// <summary>
        /// A category is logged when its LogLevels value is at or above this level. The default,
        /// Minimal (2), lets Info, Critical and Error through but not Debug (1).
        /// </summary>
        private static LogLevels currentLogLevel = LogLevels.IMLogLevelMinimal; 
        private enum LogLocation
        {
            CONSOLE,
            FILE
        }
        private static LogLocation logLocation = LogLocation.CONSOLE;
       
        private static string DEBUG_TAG = "DEBUG";
        private static string INFO_TAG = "INFO";
        private static string CRITICAL_TAG = "CRITICAL";
        private static string ERROR_TAG = "ERROR";
        private static string INTERNAL_TAG = "INTERNAL";
        /// <summary>
        /// The version here is written separately from SdkVersion, so both must be updated
        /// together.
        /// </summary>
        private static string LOG_TAG = "JalraLia SDK 2.0.3";
        /// <summary>
        /// Each line reads as the local time in this format, then LOG_TAG, then the category tag,
        /// then the message.
        /// </summary>
        private static string LOG_DATE_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss,fff";

        /// <summary>
        /// Gets the SDK version 
        /// </summary>
        public static string SdkVersion { get { return "2.0.3"; } }

        /// <summary>
        /// Sets the log level,
        /// to gets filtered logs based on the current log level
        /// </summary>
        public static LogLevels LogLevel
        {
            get { return currentLogLevel; }
            set { currentLogLevel = value; }
        }
      
        /// <summary>
        /// Prints InfoLog
        /// </summary>
        /// <param name="msg">message to be logged</param>
        internal static void LogInfo(string msg)
        {
            // At level None (0), every category passes this check, and LogMessage then suppresses
            // all output.
            if ((int)LogLevels.IMLogLevelMinimal >= (int)currentLogLevel)
            {
                LogMessage(string.Format("{0} {1} {2} {3}", DateTime.Now.ToString(LOG_DATE_TIME_FORMAT), LOG_TAG, INFO_TAG, msg));
            }
        }

        /// <summary>
        /// Prints debug log
        /// </summary>
        /// <param name="msg">message to be logged</param>
        internal static void LogDebug(string msg)
        {
            if ((int)LogLevels.IMLogLevelDebug >= (int)currentLogLevel)
            {
                LogMessage(string.Format("{0} {1} {2} {3}", DateTime.Now.ToString(LOG_DATE_TIME_FORMAT), LOG_TAG, DEBUG_TAG, msg));
            }
        }

        /// <summary>
        /// Prints critical log
        /// </summary>
        /// <param name="msg">message to be logged</param>
        internal static void LogCritical(string msg)
        {
            if ((int)LogLevels.IMLogLevelCritical >= (int)currentLogLevel)
            {
                LogMessage(string.Format("{0} {1} {2} {3}", DateTime.Now.ToString(LOG_DATE_TIME_FORMAT), LOG_TAG, CRITICAL_TAG, msg));
            }
        }

        /// <summary>
        /// Prints Error log
        /// </summary>
        /// <param name="msg">message to be logged</param>
        internal static void LogError(string msg)
        {
            // Error has the highest value (4), so it is the only category still logged when the
            // level is set to Error.
            if ((int)LogLevels.IMLogLevelError >= (int)currentLogLevel)
            {
                LogMessage(string.Format("{0} {1} {2} {3}", DateTime.Now.ToString(LOG_DATE_TIME_FORMAT), LOG_TAG, ERROR_TAG, msg));
            }
        }

        /// <summary>
        /// Prints messages based on the logLocation set
        /// </summary>
        /// <param name="msg">message to be logged</param>
        internal static void LogMessage(string msg)
        {
            // Debug.WriteLine is compiled only when DEBUG is defined, so release builds write
            // nothing here.
            if ((int)currentLogLevel != (int)LogLevels.IMLogLevelNone)
            {
                if ((int)logLocation == (int)LogLocation.CONSOLE)
                {
                    Debug.WriteLine(msg);
                }
            }
        }
    }
}
