/*
 * Logging hook for clan code, split by DebugTopic. Every topic branch is empty, so Log and
 * LogMethod produce no output; LogMethod passes an empty message.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Zenject;

namespace Selrolor.Social.Clans
{
    public static class DebugClans
    {
        public static void Log(DebugTopic topic, string message)
        {
            switch (topic)
            {
                case DebugTopic.CLAN_CHAT:
                    break;
                case DebugTopic.PHOTON:
                    break;
                case DebugTopic.CACHING:
                    break;
                case DebugTopic.DELAYS:
                    break;
            }
        }

        public static void LogMethod(DebugTopic topic)
        {
            Log(topic, string.Empty);
        }
    }
}
