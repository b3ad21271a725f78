// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK), a plain service stand-in: events are accepted and logged, not sent.
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType
    {
        Source = 1,
        Sink = 2
    }

    public enum GAErrorSeverity
    {
        Debug = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Critical = 5
    }

    public class GameAnalytics
    {
        public static void NewDesignEvent(string eventName)
        {
            Debug.Log("GameAnalytics design event " + eventName);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Debug.Log("GameAnalytics design event " + eventName + " = " + eventValue);
        }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Debug.Log("GameAnalytics resource event " + flowType + " " + amount + " " + currency + " " + itemType + ":" + itemId);
        }

        public static void NewErrorEvent(GAErrorSeverity severity, string message)
        {
            Debug.Log("GameAnalytics error event " + severity + ": " + message);
        }

        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            Debug.Log("GameAnalytics business event " + amount + " " + currency + " " + itemType + ":" + itemId + " (" + cartType + ")");
        }

        public static void SetCustomDimension01(string customDimension)
        {
            Debug.Log("GameAnalytics custom dimension 01 = " + customDimension);
        }
    }
}
