/*
 * Severity levels that callers pass with each logged message or exception.
 */
namespace Common.Data
{
    public enum LogErrorTypes
    {
        Error,
        Warning,
        Information
    }
}
