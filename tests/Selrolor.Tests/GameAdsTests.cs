using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using Selrolor.FenvaLin;
using Selrolor.Tests.Sdk;
using UnityEngine;
using Xunit;
using static TeamScene;
using Ad = Selrolor.FenvaLin.AdsManager.TypeOfRewardedAdvertisement;

// The ads rules from the Ads_Config / AdsRewards_Config settings, for a player loaded from the server stand-in.
[Collection("Sdk")]
public class GameAdsTests
{
    readonly SdkFixture server;

    public GameAdsTests(SdkFixture server)
    {
        this.server = server;
    }

    [Fact]
    public void ANewPlayerIsANonPayerWhoseRewardedAdsWaitForTheirGameplaysAndAPurchaseEndsHisInterstitials()
    {
        NewPlayer(server, StartingInventory());
        AdsManager ads = Singleton<AdsManager>.Instance;
        Assert.True(Engine.RunUntil(() => ads.rewardsConfiguration != null, 20000));
        Assert.Equal("Ads_Config_NonPayer", ads.playerConfiguration.configurationName);
        Assert.Equal("AdsRewards_Config_NonPayer", ads.rewardsConfiguration.configurationName);

        PlayerProfile profile = PlayerProfile.Instance;
        profile.SetRequiredGameplaysToReward(2, false);
        profile.SetGameplaysSinceLastReward(0, false);
        ads.IncreaseGameplaysSinceLastReward(false, false);
        Assert.False(ads.ConditionsForRewardFulfilled(Ad.INCREASE_REWARD));
        ads.IncreaseGameplaysSinceLastReward(true, false);
        Assert.True(ads.ConditionsForRewardFulfilled(Ad.INCREASE_REWARD));
        Assert.Equal(1, profile.GetDefaultStagesSinceAd());
        Assert.Equal(1, profile.GetShortStagesSinceAd());

        // the gems package, found by its store id, makes him a payer, whose settings show no interstitials
        Assert.True(ads.NoAdsAfterIAP(ItemDatabase.Instance.GetIAPByStoreId("com.selrolor.fenvalin.gems_small")));
    }
}
