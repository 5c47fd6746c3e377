namespace GarnoDex.Common
{
    using System;
    using System.IO;

    /// <summary>
    /// Enumeration of different log levels
    /// </summary>
    public enum LogSeverity
    {
        /// <summary>
        /// Information log severity
        /// </summary>
        Information,
        /// <summary>
        /// Warning log severity
        /// </summary>
        Warning,
        /// <summary>
        /// Error log severity
        /// </summary>
        Error
    }

    /// <summary>
    /// This enum defines the logging sources for log entries
    /// </summary>
    public enum Source
    {
        /// <summary>
        /// Log entries from the surf application
        /// </summary>
        Surf,
        /// <summary>
        /// Log entries from the hub application
        /// </summary>
        Hub,
        /// <summary>
        /// Log entries from the common assembly
        /// </summary>
        Common,
        /// <summary>
        /// Log entries from the WebDAV plugin install step
        /// </summary>
        App,
        /// <summary>
        /// Log entries from the WebDAV plugin uninstall step
        /// </summary>
        WebFeatures
    }

    /// <summary>
    /// This logging class logs messages to a file
    /// </summary>
    public class Logging
    {
        private const string ProgramDataPath = "%PROGRAMDATA%";
        private const string LineFormat = "{0} : {1} : {2} : {3}";
        /// <summary>
        /// Both paths expand the program data variable once, when the instance is built.
        /// </summary>
        private readonly string DirectoryPath = Environment.ExpandEnvironmentVariables(ProgramDataPath)
            + "\\DRATAVO\\";
        private readonly string Path = Environment.ExpandEnvironmentVariables(ProgramDataPath)
            + "\\DRATAVO\\GarnoDex.log";

        // Declarations
        private static Source logSource;
        private static Logging instance;

        /// <summary>
        /// Constructor
        /// </summary>
        private Logging()
        {
        }

        /// <summary>
        /// Get the singleton instance of the logging class
        /// </summary>
        /// <param name="source">The source of the log</param>
        /// <returns>Returns the singleton instance of the class</returns>
        public static Logging GetInstance(Source source = Source.Common)
        {
            // This check is not locked, so two threads arriving together may each create an
            // instance.
            if (instance == null)
            {
                instance = new Logging();
                // The source is fixed by whichever caller reaches this first; later calls with a
                // different source still get the first one, so every line is tagged with that
                // first source.
                logSource = source;
            }

            return instance;
        }

        /// <summary>
        /// Writes a message to the log file
        /// </summary>
        /// <param name="contentToWrite">Message to write to the log file</param>
        /// <param name="severity">The severity level of the log message</param>
        /// <returns>True if the write succeeded, false otherwise</returns>
        public bool WriteLog(string contentToWrite, LogSeverity severity)
        {
            try
            {
                if (!Directory.Exists(DirectoryPath))
                {
                    Directory.CreateDirectory(DirectoryPath);
                }

                // A line reads like "date : Hub : Warning : message", using the current culture's
                // date format.
                string logLine = string.Format(
                                    LineFormat,
                                    System.DateTime.Now.ToString(),
                                    logSource.ToString(),
                                    severity.ToString(),
                                    contentToWrite);

                // The file is opened in append mode and created when missing; each write opens and
                // closes it, so no handle is held between calls.
                using (var streamWriter = new StreamWriter(this.Path, true))
                {
                    streamWriter.WriteLine(logLine);
                }
                return true;
            }
            catch (Exception)
            {
                // Any failure, including a missing folder that could not be created or a locked
                // file, is reported as false rather than thrown.
                return false;
            }
        }
    }
}
