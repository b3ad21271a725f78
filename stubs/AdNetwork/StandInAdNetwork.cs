// Stand-in for the ad network, a plain stand-in: the game's code calls no ad library (EasyMobile is only imported, by two
// files that show no ads; AdsManager only asks whether an ad is ready and shows it), so this is the smallest network
// that shape needs, under a name of its own. No ad is ready unless a test's own call readies one; showing a ready ad
// uses it up and reports a rewarded ad watched, an interstitial shown. No ad is played.
using System;

public static class StandInAdNetwork
{
    // Set by a test's own call only: an ad of that kind is loaded and ready to show.
    public static bool RewardedAdReady;
    public static bool InterstitialReady;

    public static void ShowRewardedAd(Action onWatched)
    {
        if (RewardedAdReady)
        {
            RewardedAdReady = false;
            onWatched();
        }
    }

    public static void ShowInterstitial(Action onShown)
    {
        if (InterstitialReady)
        {
            InterstitialReady = false;
            onShown();
        }
    }
}
