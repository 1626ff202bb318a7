/*
 * Writes log events through NLog to one file per day under the folder given to Init, with the
 * module name as logger name and the calling member as a Caller property. Init replaces the whole
 * NLog configuration with a single file rule; SetLogLevel changes that rule's lower bound in
 * place. The chosen level is kept in a field, so it survives a later Init or a folder change. Init
 * must run before anything is written to a file; the Log methods only build an event and hand it
 * to NLog.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Brireria.Base.Log
{
    /// <summary>
    /// Writes the program's log files (one per day under the folder given to Init) through NLog.
    /// </summary>
    public static class NLogHelper
    {
        private static readonly object SyncRoot = new object();
        private static LoggingRule _rule;
        /// <summary>
        /// Kept outside the rule so a level set before Init, or before a folder change, is used by
        /// the next rule built.
        /// </summary>
        private static LogLevel _minLevel = LogLevel.Debug;

        public static string LogFolder { get; private set; }

        public static void Init(string folder)
        {
            lock (SyncRoot)
            {
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(folder);
                LogFolder = folder;
                // ${shortdate} gives one file per day, and KeepFileOpen false opens the file for
                // each write; the Caller property set in Write fills the bracket after the logger
                // name.
                var file = new FileTarget("file")
                {
                    FileName = Path.Combine(folder, "${shortdate}.log"),
                    Layout = "${longdate} [${level:uppercase=true}] [${logger}] [${event-properties:Caller}] ${message}${onexception:${newline}${exception:format=tostring}}",
                    Encoding = Encoding.UTF8,
                    KeepFileOpen = false
                };
                var config = new LoggingConfiguration();
                // "*" matches every logger, so all modules share the one file and the same lowest
                // level.
                _rule = new LoggingRule("*", _minLevel, LogLevel.Fatal, file);
                config.LoggingRules.Add(_rule);
                // Assigning the configuration replaces any earlier one, so a folder change drops
                // the old target.
                LogManager.Configuration = config;
            }
        }

        public static void UpdateLogPath(string folder)
        {
            // A folder equal to the current one, ignoring case, leaves the configuration as it is.
            if (!string.Equals(folder, LogFolder, StringComparison.OrdinalIgnoreCase))
            {
                Init(folder);
            }
        }

        public static void SetLogLevel(NLogDevel level)
        {
            lock (SyncRoot)
            {
                // Debug, and any value not listed, map to LogLevel.Debug.
                _minLevel = level switch
                {
                    NLogDevel.Info => LogLevel.Info,
                    NLogDevel.Warn => LogLevel.Warn,
                    NLogDevel.Error => LogLevel.Error,
                    _ => LogLevel.Debug
                };
                // Before Init there is no rule, so the level is only stored for the next Init.
                if (_rule != null)
                {
                    _rule.SetLoggingLevels(_minLevel, LogLevel.Fatal);
                    // Loggers already handed out keep their old levels until NLog is told to
                    // reconfigure them.
                    LogManager.ReconfigExistingLoggers();
                }
            }
        }

        /// <summary>
        /// CallerMemberName fills caller with the name of the calling method or property unless a
        /// value is passed.
        /// </summary>
        public static void LogDebug(string message, [CallerMemberName] string caller = "") => Write(LogModuleType.Default, LogLevel.Debug, message, null, caller);

        public static void LogDebug(LogModuleType module, string message, [CallerMemberName] string caller = "") => Write(module, LogLevel.Debug, message, null, caller);

        public static void LogInfo(string message, [CallerMemberName] string caller = "") => Write(LogModuleType.Default, LogLevel.Info, message, null, caller);

        public static void LogInfo(LogModuleType module, string message, [CallerMemberName] string caller = "") => Write(module, LogLevel.Info, message, null, caller);

        public static void LogWarn(string message, [CallerMemberName] string caller = "") => Write(LogModuleType.Default, LogLevel.Warn, message, null, caller);

        public static void LogWarn(LogModuleType module, string message, [CallerMemberName] string caller = "") => Write(module, LogLevel.Warn, message, null, caller);

        public static void LogError(string message, Exception ex = null, [CallerMemberName] string caller = "") => Write(LogModuleType.Default, LogLevel.Error, message, ex, caller);

        public static void LogError(LogModuleType module, string message, Exception ex = null, [CallerMemberName] string caller = "") => Write(module, LogLevel.Error, message, ex, caller);

        private static void Write(LogModuleType module, LogLevel level, string message, Exception ex, string caller)
        {
            // The module name is both the logger name and the [${logger}] text, e.g.
            // DataBaseOperation.
            var logEvent = new LogEventInfo(level, module.ToString(), message) { Exception = ex };
            logEvent.Properties["Caller"] = caller;
            LogManager.GetLogger(module.ToString()).Log(logEvent);
        }
    }
}
