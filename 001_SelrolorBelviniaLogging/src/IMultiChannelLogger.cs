namespace Selrolor.Belvinia.Logging
{
    /// <summary>
    ///     Simple logging API.
    /// </summary>
    public interface IMultiChannelLogger
    {
        /// <summary>
        ///     Minimal severity level for log to display. Messages below this severity won't be shown.
        /// </summary>
        LogSeverity Severity { get; set; }

        /// <summary>
        /// Channel names are free-form strings; the same name is used to mute and unmute.
        /// </summary>
        void Log(string channel, LogSeverity severity, string message);

        void Log(string channel, LogSeverity severity, string message, params object[] formatArgs);

        /// <summary>
        /// A muted channel drops every message, whatever its severity, until it is unmuted.
        /// </summary>
        void MuteChannel(string channel);

        void UnmuteChannel(string channel);
    }
}
