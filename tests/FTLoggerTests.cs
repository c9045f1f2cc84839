/*
 * Tests FTLogger against two targets: dated text files when it is given a path, and the
 * Application event log when the path is null. Each run writes under a fresh temporary folder, and
 * each event-log test uses a unique source name. Because of this, leftovers from earlier runs
 * cannot satisfy the assertions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Logger.Tests
{
    using Common.Data;

    public class FTLoggerTests
    {
        /// <summary>
        /// Static, so it is built once per test run and shared by every test in the class.
        /// </summary>
        private static readonly string TempRoot = Path.Combine(Path.GetTempPath(), "FTLoggerTests", Guid.NewGuid().ToString("N"));

        static FTLoggerTests()
        {
            // Mono keeps event log entries as files under this folder; without it they are dropped.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(TempRoot, "eventlog"));
        }

        private static string DateSuffix
        {
            // On March 5 this yields "_03_05", the text the tests expect between a file's name and
            // its extension.
            get { return string.Format("_{0:MM}_{0:dd}", DateTime.Now); }
        }

        [Fact]
        public void LogMessageToFileCreatesFolderAndAppendsDatedLines()
        {
            var dir = Path.Combine(TempRoot, "some", "new", "dir");
            var logger = new FTLogger("App", Path.Combine(dir, "app.log"));

            logger.Log("first text", LogErrorTypes.Warning);
            logger.Log("second text", LogErrorTypes.Error);

            // "app.log" is expected to become, for example, "app_03_05.log" in the newly created
            // folder.
            var text = File.ReadAllText(Path.Combine(dir, "app" + DateSuffix + ".log"));
            // Any non-empty bracketed prefix is accepted before the log type text.
            Assert.Matches(@"\[[^\]]+\] Log type ""Warning"": first text", text);
            Assert.Contains("Log type \"Error\": second text", text);
        }

        [Fact]
        public void LogExceptionToFileWritesEachLevelOutermostFirstThenStackTrace()
        {
            var path = Path.Combine(TempRoot, "exception.log");
            var exception = Thrown();

            new FTLogger("App", path).Log(exception, LogErrorTypes.Error);

            var text = File.ReadAllText(Path.Combine(TempRoot, "exception" + DateSuffix + ".log"));
            var outer = text.IndexOf("Err Type: System.InvalidOperationException" + Environment.NewLine + "Description: outer");
            var inner = text.IndexOf("Err Type: System.ArgumentException" + Environment.NewLine + "Description: inner");
            // Only the outer exception was thrown, so it alone has a stack trace to match.
            var stack = text.IndexOf("Stack trace: " + Environment.NewLine + exception.StackTrace);
            // IndexOf returns -1 for missing text, so the first check together with the ordering
            // proves all three parts exist: outer first, then inner, then the stack trace.
            Assert.True(outer >= 0 && outer < inner && inner < stack, text);
        }

        [Fact]
        public void PathWithoutExtensionIsUsedAsItIs()
        {
            var path = Path.Combine(TempRoot, "plain");

            new FTLogger("App", path).Log("no extension", LogErrorTypes.Information);

            // Without an extension no date suffix is expected, so the exact path is read.
            Assert.Contains("no extension", File.ReadAllText(path));
        }

        [Fact]
        public void EmptyPathWritesADatedLogFileInTheWorkingFolder()
        {
            var message = "empty path " + Guid.NewGuid();

            new FTLogger("App", string.Empty).Log(message, LogErrorTypes.Information);

            // The file's base name is not fixed, so every dated log in the working folder is
            // searched for the GUID-tagged message.
            var files = Directory.GetFiles(Environment.CurrentDirectory, "*" + DateSuffix + ".log");
            Assert.Contains(files, file => File.ReadAllText(file).Contains(message));
        }

        [Theory]
        [InlineData(LogErrorTypes.Error, EventLogEntryType.Error)]
        [InlineData(LogErrorTypes.Warning, EventLogEntryType.Warning)]
        [InlineData(LogErrorTypes.Information, EventLogEntryType.Information)]
        public void LogMessageToEventLogCreatesSourceAndMapsEntryType(LogErrorTypes type, EventLogEntryType expected)
        {
            // A fresh source did not exist before, so SourceExists shows that logging created it,
            // and Assert.Single sees only this test's entry.
            var source = "App" + Guid.NewGuid().ToString("N");

            new FTLogger(source, null).Log("event text", type);

            Assert.True(EventLog.SourceExists(source));
            var entry = Assert.Single(EntriesOf(source));
            Assert.Equal("event text", entry.Message);
            Assert.Equal(expected, entry.EntryType);
        }

        [Fact]
        public void LogExceptionToEventLogWritesItsFullText()
        {
            var source = "App" + Guid.NewGuid().ToString("N");
            var exception = Thrown();

            new FTLogger(source, null).Log(exception, LogErrorTypes.Error);

            // Exception.ToString() already includes the inner exception and the stack trace.
            Assert.Equal(exception.ToString(), Assert.Single(EntriesOf(source)).Message);
        }

        private static Exception Thrown()
        {
            // Throwing the exception, rather than only constructing it, gives it a non-null
            // StackTrace.
            try
            {
                throw new InvalidOperationException("outer", new ArgumentException("inner"));
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        private static EventLogEntry[] EntriesOf(string source)
        {
            // Reads the whole Application log and keeps only the entries from the given source.
            return new EventLog("Application").Entries.Cast<EventLogEntry>().Where(e => e.Source == source).ToArray();
        }
    }
}
