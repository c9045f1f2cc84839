/*
 * Contract for logging either an exception or a text message, each with a severity.
 */
using System;

namespace Common.Interfaces
{
    using Common.Data;

    public interface ILogger
    {
        void Log(Exception exception, LogErrorTypes type);

        void Log(string message, LogErrorTypes type);
    }
}
