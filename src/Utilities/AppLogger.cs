/*
 * Sets up NLog for the whole program in code and gives one static entry point for writing log
 * lines. The static constructor builds a single file target with a size-based archive, filters it
 * by the level that GetLogLevel reads from the application settings, and replaces
 * LogManager.Configuration with the result. SetPath runs the same steps again, so calling it later
 * swaps in a fresh configuration and re-reads the level setting. Every level method (Trace through
 * Fatal, plus ErrorException) passes its fixed level to the private Log, which writes through the
 * one shared logger.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.IO;
namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Utilities
{
    /// <summary>
    /// Class AppLogger.
    /// </summary>
    public static class AppLogger
    {
        /// <summary>
        /// Comes from GetCurrentClassLogger, so its name is this class's full name; the logging
        /// rules match only that name, so loggers obtained elsewhere under other names get no
        /// output from this configuration.
        /// </summary>
        private static Logger _logger;
        /// <summary>
        /// Holds the resolved folder path for GetLogsDirectory; the NLog file names below use a
        /// ${specialfolder} layout instead and are resolved by NLog itself.
        /// </summary>
        private static string _logsDirectoryPath;

        /// <summary>
        /// Initializes the <see cref="AppLogger"/> class.
        /// </summary>
        static AppLogger()
        {
            _logger = LogManager.GetCurrentClassLogger();
            _logsDirectoryPath = string.Empty;
            string filename = "VxStentofonIntegration.log";

            // The date and GUID are fixed when the configuration is built, not when a file is
            // archived, so all archives from one configuration share them and differ only by
            // sequence number.
            string archiveFilename = string.Format("{0}_{1}_{2}.log", "VxStentofonIntegration",
                DateTime.Now.ToString("MM-dd-yyyy"), Guid.NewGuid().ToString("D"));

            _logsDirectoryPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dranetia\\OpsCenter\\Logs\\StentofonIntegration");

            string fullLogFileName = "${specialfolder:folder=CommonApplicationData}\\"
                + "Dranetia\\OpsCenter\\Logs\\StentofonIntegration" + "\\" + filename;
            // NLog replaces {######} with the archive number padded to six digits, so the first
            // archive ends in ".000000.txt", the next ".000001.txt", and so on.
            string archiveLogFileName = "${specialfolder:folder=CommonApplicationData}\\"
                + "Dranetia\\OpsCenter\\Logs\\StentofonIntegration" + "\\Archive\\" + archiveFilename + ".{######}.txt";

            LoggingConfiguration logConfiguration = new LoggingConfiguration();

            // Once the live log passes 10,485,760 bytes (10 MiB), NLog moves it into the Archive
            // folder. In the layout, the exception's message and stack trace are separated by '*',
            // and the exception part renders empty when none was passed.
            FileTarget fileTarget = new FileTarget
            {
                ArchiveAboveSize = 10485760,
                ArchiveFileName = archiveLogFileName,
                ArchiveNumbering = ArchiveNumberingMode.Sequence,
                Name = _logger.Name,
                FileName = fullLogFileName,
                Layout = "${date} - ${message} ${exception:format=message,stacktrace:separator=*}"
            };

            logConfiguration.AddTarget("file", fileTarget);
            LogLevel loggerLevel = GetLogLevel();

            // Sets the minimum level for this logger's name; anything below it is dropped. For
            // example, with Warn, Info and Debug calls write nothing.
            LoggingRule rule = new LoggingRule(_logger.Name, loggerLevel, fileTarget);

            logConfiguration.LoggingRules.Add(rule);
            // Assigning replaces whatever configuration NLog had, including one loaded from a
            // config file, and reconfigures existing loggers.
            LogManager.Configuration = logConfiguration;
        }

        /// <summary>
        /// Sets the path.
        /// </summary>
        public static void SetPath()
        {

            // Builds a configuration identical to the static constructor's but with a new date and
            // GUID in the archive name and a freshly read level, so call it after changing the
            // LogLevel setting.
            string filename = "VxStentofonIntegration.log";

            string archiveFilename = string.Format("{0}_{1}_{2}.log", "VxStentofonIntegration",
                DateTime.Now.ToString("MM-dd-yyyy"), Guid.NewGuid().ToString("D"));

            _logsDirectoryPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dranetia\\OpsCenter\\Logs\\StentofonIntegration");

            string fullLogFileName = "${specialfolder:folder=CommonApplicationData}\\"
                + "Dranetia\\OpsCenter\\Logs\\StentofonIntegration" + "\\" + filename;
            string archiveLogFileName = "${specialfolder:folder=CommonApplicationData}\\"
                + "Dranetia\\OpsCenter\\Logs\\StentofonIntegration" + "\\Archive\\" + archiveFilename + ".{######}.txt";

            LoggingConfiguration logConfiguration = new LoggingConfiguration();

            FileTarget fileTarget = new FileTarget
            {
                ArchiveAboveSize = 10485760,
                ArchiveFileName = archiveLogFileName,
                ArchiveNumbering = ArchiveNumberingMode.Sequence,
                Name = _logger.Name,
                FileName = fullLogFileName,
                Layout = "${date} - ${message} ${exception:format=message,stacktrace:separator=*}"
            };

            logConfiguration.AddTarget("file", fileTarget);
            LogLevel loggerLevel = GetLogLevel();

            LoggingRule rule = new LoggingRule(_logger.Name, loggerLevel, fileTarget);

            logConfiguration.LoggingRules.Add(rule);
            LogManager.Configuration = logConfiguration;
        }

        /// <summary>
        /// Gets the log level.
        /// </summary>
        /// <returns>LogLevel.</returns>
        public static LogLevel GetLogLevel()
        {
            // Info is the fallback both when the setting is null and when it matches none of the
            // names below.
            LogLevel loggerLevel = LogLevel.Info;
            if (Properties.Settings.Default.LogLevel == null)
                return loggerLevel;

            // The setting is lowercased before comparing, so the Constants values must stay
            // lowercase. For example, "DEBUG" becomes "debug" and selects Debug.
            if (Properties.Settings.Default.LogLevel.ToLower() == Constants.LogLevelInfo)
                loggerLevel = LogLevel.Info;

            else if (Properties.Settings.Default.LogLevel.ToLower() == Constants.LogLevelTrace)
                loggerLevel = LogLevel.Trace;

            else if (Properties.Settings.Default.LogLevel.ToLower() == Constants.LogLevelDebug)
                loggerLevel = LogLevel.Debug;

            else if (Properties.Settings.Default.LogLevel.ToLower() == Constants.LogLevelError)
                loggerLevel = LogLevel.Error;

            else if (Properties.Settings.Default.LogLevel.ToLower() == Constants.LogLevelFatal)
                loggerLevel = LogLevel.Fatal;

            else if (Properties.Settings.Default.LogLevel.ToLower() == Constants.LogLevelWarn)
                loggerLevel = LogLevel.Warn;

            return loggerLevel;
        }

        /// <summary>
        /// Traces the specified message.
        /// </summary>
        /// <param name="message">Text of log message.</param>
        /// <param name="exception">Exception Info.</param>
        public static void Trace(string message, Exception exception = null)
        {
            // Each public level method differs only in the fixed level it passes to Log.
            Log(LogLevel.Trace, message, exception);
        }

        /// <summary>
        /// Debugs the specified message.
        /// </summary>
        /// <param name="message">Text of log message.</param>
        /// <param name="exception">Exception Info.</param>
        public static void Debug(string message, Exception exception = null)
        {
            Log(LogLevel.Debug, message, exception);
        }

        /// <summary>
        /// Information messages.
        /// </summary>
        /// <param name="message">Text of log message.</param>
        /// <param name="exception">Exception Info.</param>
        public static void Info(string message, Exception exception = null)
        {
            Log(LogLevel.Info, message, exception);
        }

        /// <summary>
        /// Warnings messages.
        /// </summary>
        /// <param name="message">Text of log message.</param>
        /// <param name="exception">Exception Info.</param>
        public static void Warn(string message, Exception exception = null)
        {
            Log(LogLevel.Warn, message, exception);
        }

        /// <summary>
        /// Has error messages.
        /// </summary>
        /// <param name="message">Text of log message.</param>
        /// <param name="exception">Exception Info.</param>
        public static void Error(string message, Exception exception = null)
        {
            Log(LogLevel.Error, message, exception);
        }

        /// <summary>
        /// Had Fatal messages.
        /// </summary>
        /// <param name="message">Text of log message.</param>
        /// <param name="exception">Exception Info.</param>
        public static void Fatal(string message, Exception exception = null)
        {
            Log(LogLevel.Fatal, message, exception);
        }

        /// <summary>
        /// Has Errors with Excdeption details.
        /// </summary>
        /// <param name="exception">Exception Info.</param>
        public static void ErrorException(Exception exception)
        {
            // The exception's own message becomes the log text, so a null exception throws
            // NullReferenceException here.
            Log(LogLevel.Error, exception.Message, exception);
        }

        /// <summary>
        /// Gets the logs directory.
        /// </summary>
        /// <returns>string.</returns>
        public static string GetLogsDirectory()
        {
            // Returns the path computed during configuration; the directory is not created here.
            return _logsDirectoryPath;
        }

        /// <summary>
        /// Logs the specified message.
        /// </summary>
        /// <param name="level">Log Level.</param>
        /// <param name="message">Message.</param>
        /// <param name="exception">Exception Info.</param>
        private static void Log(LogLevel level, string message, Exception exception = null)
        {
            // Every level method ends here. A null exception simply leaves the ${exception} part
            // of the layout empty.
            _logger.Log(level, exception, message, new object[0]);

        }

    }
}
