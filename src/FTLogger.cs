/*
 * Writes error and message entries either to a dated text file through a process-wide Trace
 * listener or, when no path is given or file setup throws, to the Windows event log with the
 * application name as source. The constructor fixes the mode once in _useLogFile. The Log
 * overloads fall back to LogEvent in event-log mode, while LogEvent returns at once in file mode,
 * so each entry reaches one target only. Exceptions are flattened with their inner chain into one
 * text block before writing.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Logger
{
    using Common.Data;
    using Common.Interfaces;

    public class FTLogger : ILogger
    {
        private const string DateTimeFormatMonthDayPattern = "MM/dd/yyyy H:mm:ss";

        /// <summary>
        /// Set once in the constructor: true only when a path was given and file setup did not
        /// throw. Every write method branches on it.
        /// </summary>
        private readonly bool _useLogFile;

        /// <summary>
        /// Stays null if setup throws before it is assigned, which does no harm because _useLogFile
        /// is then false and the file branch never formats a date.
        /// </summary>
        private readonly DateTimeFormatInfo dateTimeFormat;

        public FTLogger(string applicationName, string logFile)
        {
            ApplicationName = applicationName;
            this._useLogFile = logFile != null;
            try
            {
                if (this._useLogFile)
                {
                    logFile = GetLogFilePathWithDate(logFile);
                    var dirPath = Path.GetDirectoryName(logFile);
                    if (!string.IsNullOrEmpty(dirPath) && !Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }
                    // The listener is named by its path, so a second logger for the same path and
                    // day reuses the existing process-wide listener instead of adding another one
                    // for the same file.
                    if (Trace.Listeners[logFile] == null)
                    {
                        Trace.Listeners.Add(new TextWriterTraceListener(logFile, logFile));
                    }
                    // Flushes after each write, so entries reach the file without an explicit
                    // Flush or Close.
                    Trace.AutoFlush = true;
                }
                this.dateTimeFormat = new DateTimeFormatInfo {MonthDayPattern = DateTimeFormatMonthDayPattern};
            }
            catch (Exception ex)
            {
                // If setup throws, the error and all later entries go to the event log instead.
                this._useLogFile = false;
                LogEvent(ex, LogErrorTypes.Error);
            }
        }

        public string ApplicationName { get; private set; }

        public void Log(Exception exception, LogErrorTypes type)
        {
            if (!this._useLogFile)
            {
                LogEvent(exception, type);
                return;
            }

            var errorText = string.Empty;
            var stackTrace = string.Empty;
            // Builds the message chain and picks one stack trace; see GetExceptionBody.
            this.GetExceptionBody(exception, ref errorText, ref stackTrace);

            errorText = errorText + Environment.NewLine + "Stack trace: " + Environment.NewLine + stackTrace;

            try
            {
                // Trace.WriteLine goes to every registered listener, not only this file. The
                // format info supplies invariant '/' and ':' separators, so the timestamp does not
                // follow the machine's culture.
                Trace.WriteLine(string.Format("[{0}] Log type \"{1}\": {2}", DateTime.Now.ToString(DateTimeFormatMonthDayPattern, this.dateTimeFormat), type.ToString(), errorText));
                LogEvent(exception, LogErrorTypes.Error);
            }
            catch (Exception)
            {
            }
        }

        public void Log(string message, LogErrorTypes type)
        {
            if (!this._useLogFile)
            {
                LogEvent(message, type);
                return;
            }

            try
            {
                Trace.WriteLine(string.Format("[{0}] Log type \"{1}\": {2}", DateTime.Now.ToString(DateTimeFormatMonthDayPattern, this.dateTimeFormat), type.ToString(), message));
                LogEvent(message, LogErrorTypes.Error);
            }
            catch (Exception)
            {
            }
        }

        public void LogEvent(Exception exception, LogErrorTypes type)
        {
            if (this._useLogFile)
            {
                return;
            }

            LogEvent(exception.ToString(), type);
        }

        public void LogEvent(string message, LogErrorTypes type)
        {
            if (this._useLogFile)
            {
                return;
            }

            // Registers the source under the Application log on first use.
            if (!EventLog.SourceExists(ApplicationName))
            {
                EventLog.CreateEventSource(ApplicationName, "Application");
            }

            using (var eventLog = new EventLog { Source = ApplicationName })
            {
                // Error and Warning map directly; any other type is written as Information.
                var eventType = type == LogErrorTypes.Error ? EventLogEntryType.Error : type == LogErrorTypes.Warning ? EventLogEntryType.Warning : EventLogEntryType.Information;
                eventLog.WriteEntry(message, eventType);
            }
        }

        private string _f(string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// Recurses to the innermost exception first, then each outer level prepends its type and
        /// message, so the text reads outermost to innermost: A wrapping B gives the lines for A,
        /// then B. The stack trace is checked before recursing, so it comes from the outermost
        /// exception that has one.
        /// </summary>
        private void GetExceptionBody(Exception err, ref string errorText, ref string stackTrace)
        {
            try
            {
                if (err != null)
                {
                    if (string.IsNullOrEmpty(stackTrace) && err.StackTrace != null)
                    {
                        stackTrace = err.StackTrace;
                    }

                    this.GetExceptionBody(err.InnerException, ref errorText, ref stackTrace);

                    errorText = Environment.NewLine +
                                "Err Type: " + err.GetType() + Environment.NewLine +
                                "Description: " + err.Message + errorText;
                }
            }
            catch
            {
            }
        }

        private string GetLogFilePathWithDate(string initialLogPath)
        {
            // An empty path still enables file logging, so it gets a default file name.
            if (string.IsNullOrEmpty(initialLogPath))
            {
                initialLogPath = "SafePstBackup.log";
            }

            var extension = Path.GetExtension(initialLogPath);
            // A path without an extension is used as is, with no date added.
            if (string.IsNullOrEmpty(extension))
            {
                return initialLogPath;
            }

            // Only the extension at the end is replaced, so on 7 March "app.log" becomes
            // "app_03_07.log". The date is fixed when the logger is built, so a long-running
            // logger keeps writing to that day's file.
            return
                initialLogPath.Remove(initialLogPath.Length - extension.Length) +
                    string.Format("_{0}_{1}{2}", DateTime.Now.Month.ToString("00"),
                        DateTime.Now.Day.ToString("00"), extension);
        }
    }
}
