namespace Dratavo.ERG.Common
{
    using System;
    using System.Reflection;
    using System.Text;
    using Dratavo.Diagnostics;

    /// <summary>
    /// Helpers for tracing method entry and exit and for describing exceptions
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// Writes "Entering Type.Method" or "Leaving Type.Method" for the calling method at
        /// Verbose, followed by the message when there is one. Nothing is written without a logger.
        /// </summary>
        public static void LogVerboseInfo(bool entering, IProgramTrace logger, string message)
        {
            if (logger == null)
            {
                return;
            }

            MethodBase method = new System.Diagnostics.StackFrame(1).GetMethod();
            string text = (entering ? "Entering " : "Leaving ") + method.DeclaringType.Name + "." + method.Name;
            logger.Write(TraceLevel.Verbose, string.Empty, string.IsNullOrEmpty(message) ? text : text + " : " + message);
        }

        /// <summary>
        /// Gives the type and message of the exception and of each inner exception, one a line,
        /// then the stack trace.
        /// </summary>
        public static string GetMessageForException(this Exception exception)
        {
            var text = new StringBuilder();
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                text.AppendLine(current.GetType().FullName + " : " + current.Message);
            }

            return text.Append(exception.StackTrace).ToString();
        }
    }
}
