using System;
using System.Collections.Generic;
using UnityEngine;

namespace Selrolor.Belvinia.Logging
{
    /// <summary>
    ///     Simple implementation of <see cref="IMultiChannelLogger"/> interface as decorator of standard <see cref="ILogger"/>.
    /// </summary>
    public class MultiChannelLogger: IMultiChannelLogger
    {
        /// <summary>
        /// The default string comparer is case-sensitive, so "Http" and "http" are muted
        /// separately.
        /// </summary>
        private readonly HashSet<string> mutedChannels; // hold channels that muted:
        private readonly ILogger unityLogger; // log is refering here:

        /// <summary>
        /// Starts at Debug, the lowest value, so everything is shown until this is raised.
        /// </summary>
        public LogSeverity Severity { get; set; }

        /// <param name="unityLogger">Instance of Unity's ILogger to use as output.</param>
        public MultiChannelLogger(ILogger unityLogger)
        {
            mutedChannels = new HashSet<string>();
            this.unityLogger = unityLogger;
        }

        public void Log(string channel, LogSeverity severity, string message)
        {
            // if channel is muted, quit:
            if(mutedChannels.Contains(channel)) {
                return;
            }
            // not muted, continue
            // check severity:
            if(severity < Severity) {
                return;
            }
            // finally log
            var unitySeverity = ToUnityLogType(severity);
            var prefixedMessage = message;
            // A null or empty channel logs the bare message; "http" with "text" gives "[http]
            // text".
            if(!string.IsNullOrEmpty(channel)) {
                prefixedMessage = string.Format("[{0}] {1}", channel, message);
            }
            unityLogger.Log(unitySeverity, prefixedMessage);
        }

        public void Log(string channel, LogSeverity severity, string message, params object[] formatArgs)
        {
            // Formatting runs before the mute and severity checks, so dropped messages still pay
            // for string.Format.
            Log(channel, severity, string.Format(message, formatArgs));
        }

        public void MuteChannel(string channel)
        {
            mutedChannels.Add(channel);
        }

        public void UnmuteChannel(string channel)
        {
            mutedChannels.Remove(channel);
        }

        private LogType ToUnityLogType(LogSeverity severity)
        {
            switch(severity)
            {
                // Unity has no debug level, so Debug and Info both map to LogType.Log and differ
                // only under Severity filtering.
                case LogSeverity.Debug: return LogType.Log;
                case LogSeverity.Info: return LogType.Log;
                case LogSeverity.Warning: return LogType.Warning;
                case LogSeverity.Error: return LogType.Error;
                default: return LogType.Log;
            }
        }
    }
}
