/*
 * Runs the logger twice on the same inputs, once given a file path and once given a null path.
 * Each logger records a plain message and then an exception that wraps an inner cause.
 */
using System;

namespace Example
{
    using Common.Data;
    using Logger;

    public static class Program
    {
        public static void Main()
        {
            // The inner argument makes this a two-level exception, so each logger is handed a
            // nested cause as well as the outer failure.
            var error = new InvalidOperationException("Outer failure", new ArgumentException("Inner cause"));

            var fileLogger = new FTLogger("Example", "logs/example.log");
            fileLogger.Log("Started", LogErrorTypes.Information);
            fileLogger.Log(error, LogErrorTypes.Error);

            var eventLogger = new FTLogger("Example", null);
            eventLogger.Log("Started", LogErrorTypes.Information);
            eventLogger.Log(error, LogErrorTypes.Error);

            Console.WriteLine("Logged to logs/example_MM_DD.log (today's date) and to the Application event log.");
        }
    }
}
