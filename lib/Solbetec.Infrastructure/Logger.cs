/*
 * Appends one formatted line per call to the log file: each level method funnels into Write, which
 * stamps the time, level and writing class's name, and the exception overloads add the exception
 * and each inner one as ToLogFormat renders them.
 */
using System;
using Solbetec.Extensions;
using System.IO;

namespace Solbetec
{
    /// <summary>
    /// Writes the application's trace lines to Logs\SecurityAssessmentTool.log beside the executable.
    /// The optional type names the class that writes the line.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Serializes writes from several threads, so that lines from concurrent calls in this
        /// process do not interleave.
        /// </summary>
        private static readonly object fileLock = new object();

        public static string LogFilePath { get; } = Path.Combine(AppContext.BaseDirectory, "Logs", "SecurityAssessmentTool.log");

        public static void TraceDebug(string message, Type type = null) => Write("DEBUG", message, type);

        public static void TraceInfo(string message, Type type = null) => Write("INFO", message, type);

        public static void TraceWarning(string message, Type type = null) => Write("WARN", message, type);

        public static void TraceWarning(string message, Exception exception, Type type = null) =>
            Write("WARN", message + Environment.NewLine + exception.ToLogFormat(), type);

        public static void TraceError(string message, Type type = null) => Write("ERROR", message, type);

        public static void TraceError(Exception exception, Type type = null) => Write("ERROR", exception.ToLogFormat(), type);

        public static void TraceError(string message, Exception exception, Type type = null) =>
            Write("ERROR", message + Environment.NewLine + exception.ToLogFormat(), type);

        private static void Write(string level, string message, Type type)
        {
            // The level is padded to five characters, so INFO and WARN lines align with ERROR and
            // DEBUG; a null type prints "-".
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-5} [{2}] {3}{4}",
                DateTime.Now, level, type?.Name ?? "-", message, Environment.NewLine);
            // Only IO and access failures are swallowed; any other exception still reaches the
            // caller.
            try
            {
                lock (fileLock)
                {
                    // Runs before every write, so a Logs folder deleted during the run comes back
                    // with the next line.
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, line);
                }
            }
            catch (IOException)
            {
                // A log line that cannot be written must not stop the application.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
