namespace Selrolor.Belvinia.Logging
{
    /// <summary>
    ///     Levels of log severity.
    /// </summary>
    public enum LogSeverity
    {
        /// <summary>
        /// Order matters: Severity filtering compares these values, so lower ones are dropped
        /// first.
        /// </summary>
        Debug,
        Info,
        Warning,
        Error,
    }
}
