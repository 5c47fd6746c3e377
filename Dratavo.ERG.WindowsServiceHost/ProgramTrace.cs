namespace Dratavo.Diagnostics
{
    using Dratavo.ERG.Server.Configuration;
    using GarnoDex.Common;

    /// <summary>
    /// Trace levels, most severe first. A configured level lets through itself and every level
    /// before it.
    /// </summary>
    public enum TraceLevel
    {
        Error,
        Warning,
        Info,
        Verbose
    }

    /// <summary>
    /// Writes trace messages of the server
    /// </summary>
    public interface IProgramTrace
    {
        void Write(TraceLevel level, string category, string message);
    }

    /// <summary>
    /// Traces through the GarnoDex log file as the surf application, leaving out messages below
    /// the configured level.
    /// </summary>
    public class ProgramTrace : IProgramTrace
    {
        private static ProgramTrace instance;

        private readonly TraceLevel traceLevel;

        private ProgramTrace(TraceLevel traceLevel)
        {
            this.traceLevel = traceLevel;
        }

        /// <summary>
        /// Get the singleton instance, tracing at the level the configuration gives
        /// </summary>
        public static ProgramTrace GetInstance(ConfigurationReader config)
        {
            if (instance == null)
            {
                instance = new ProgramTrace(config.TraceLevel);
            }

            return instance;
        }

        /// <summary>
        /// Writes the message, preceded by the category when there is one. Error and Warning keep
        /// their severity, Info and Verbose are written as Information.
        /// </summary>
        public void Write(TraceLevel level, string category, string message)
        {
            if (level > this.traceLevel)
            {
                return;
            }

            LogSeverity severity = level == TraceLevel.Error ? LogSeverity.Error
                : level == TraceLevel.Warning ? LogSeverity.Warning : LogSeverity.Information;
            Logging.GetInstance(Source.Surf).WriteLog(string.IsNullOrEmpty(category) ? message : category + " : " + message, severity);
        }
    }
}
