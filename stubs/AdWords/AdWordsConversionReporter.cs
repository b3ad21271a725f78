// Stand-in for Google's AdWords conversion reporter for Unity (global AdWordsConversionReporter), a plain service
// stand-in: the install conversion is accepted and logged, not reported.
using UnityEngine;

public class AdWordsConversionReporter
{
    public static void Init(string androidConversionId, bool isRepeatable, string iosConversionId, string iosLabel, string iosValue)
    {
        Debug.Log("AdWords conversion reporter init " + androidConversionId + " / " + iosConversionId);
    }
}
