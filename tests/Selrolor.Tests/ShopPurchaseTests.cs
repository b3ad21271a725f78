using System;
using System.Collections.Generic;
using System.Linq;
using Selrolor.FenvaLin;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using FenvaLin.Shop;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using Selrolor.Tests.Sdk;
using UnityEngine;
using Xunit;
using static Selrolor.Tests.Sdk.SdkFixture;

// Real-money purchases through the shop against the server stand-in: the store answers unpaid unless the test pays
// (paid purchases: ShopJobTests, which load the player's whole state).
[Collection("Sdk")]
public class ShopPurchaseTests
{
    readonly SdkFixture server;

    public ShopPurchaseTests(SdkFixture server)
    {
        this.server = server;
        Engine.Reset();
        ShopJobTests.CloseStore();   // a launch's store: not one an earlier test's ended IAPManager answered
        server.Configure();
    }

    // A new player (with 500 coins more than a new profile gets) logged in, the profile, the shop's items and the store
    // loaded, as the start-up leaves them.
    IAPPackage OpenStore(string label)
    {
        var creator = new TemporaryAccountCreator(Registry.AccountRequestFactory);
        Run(creator.CreateAccount());
        Registry.SessionProvider.LoginData = new EmailPasswordLoginData(Registry.ApplicationId, creator.EmailAddress, creator.Password);
        Run(Registry.SessionProvider.CreateSession());
        Profile profile = null;
        Run(new BelviniaProfileRequests().CreateProfileCoroutine(p => profile = p, null));
        var start = new ItemsCollection();
        start.Add("C_SOFT", 500);
        Run(Registry.InventoryRequestFactory.PrepareAddToInventoryRequest(profile.Id, start, Guid.NewGuid().ToString()).Send());
        bool loaded = false;
        Exception error = null;
        Singleton<PlayerProfile>.Instance.LoadPlayerProfile(() => ItemDatabase.Instance.LoadItemDatabase(
            () => Singleton<PlayerInventory>.Instance.LoadPlayerInventory(() => loaded = true, ex => error = ex), ex => error = ex), ex => error = ex);
        Assert.True(Engine.RunUntil(() => loaded || error != null, 20000));
        Assert.Null(error);
        IAPManager.Instance.InitializePurchasing();
        return ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.HardCurrency).Find(p => p.Label == label);
    }

    internal static Exception Buy(IAPPackage package)
    {
        Exception failure = null;
        bool bought = false;
        ShopManager.Instance.BuyIAPPackage(package, () => bought = true, ex => failure = ex);
        Assert.True(Engine.RunUntil(() => bought || failure != null, 20000));
        return failure;
    }

    string Transactions() => server.Http.GetStringAsync(server.Url + "/_test/log").Result;

    [Fact]
    public void AnUnpaidPurchaseFailsAndTheLeftTransactionIsCancelledOnTheNextCheck()
    {
        IAPPackage gems = OpenStore("IAP_Gems_Small");

        Exception failure = Buy(gems);

        Assert.Contains("PaymentDeclined", failure.Message);
        Assert.Contains("POST /iap/", Transactions());
        Run(IAPManager.Instance.CheckIfThereIsAnythingToGiveToPlayer(null));
        Assert.True(Engine.RunUntil(() => Transactions().Contains("DELETE /iap/"), 2000));
        Assert.Empty(IAPManager.Instance.BoughtItemsButNotGiven);
    }

    [Fact]
    public void APromotionRunsForItsTimeAndOneWithNoTimeEndsAsItStarts()
    {
        OpenStore("IAP_Gems_Small");
        GameDataManager.Instance.PromotionsStaticDataList = new List<PromotionStaticData>
        {
            new PromotionStaticData { Id = 901, Type = 1, TimeInMinutes = 60, SoftCurrencyToGive = 100 },
            new PromotionStaticData { Id = 902, Type = 2, TimeInMinutes = 0, SoftCurrencyToGive = 100 },
        };

        var running = new PromotionData();
        Assert.True(running.StartPromotion(901, false, false));
        Assert.True(running.PromotionStillOngoing());
        Assert.InRange((running.PromotionEndTime - ServerTime.Now).TotalMinutes, 59, 60);

        var ended = new PromotionData();
        ended.StartPromotion(902, false, false);
        Assert.False(ended.PromotionStillOngoing());
    }

    [Fact]
    public void ABronzePackDrawsOnlyShopCyclistsOfItsRaritiesAndOneOfItsCoinAmounts()
    {
        OpenStore("IAP_Gems_Small");
        ShopPackItem bronze = ItemDatabase.Instance.GetShopPacksList().Find(p => p.NameLocId == "Pack_Bronze");
        GameDataManager.Instance.CyclistsStaticDataList = new List<CyclistStaticData>
        {
            new CyclistStaticData { CyclistId = 1, AvailableInShop = true, LeagueLevel = LeagueCategory.BRONZE, Type = CyclistType.SPRINTER },
            new CyclistStaticData { CyclistId = 2, AvailableInShop = true, LeagueLevel = LeagueCategory.GOLD, Type = CyclistType.SPRINTER },
            new CyclistStaticData { CyclistId = 3, AvailableInShop = false, LeagueLevel = LeagueCategory.BRONZE, Type = CyclistType.CLIMBER },
        };

        for (int i = 0; i < 50; i++)
        {
            Assert.Equal(1, bronze.GenerateCyclistRewardedSlow().CyclistId);
            Assert.Contains(bronze.GenerateSoftCurrencyReward(), new uint[] { 100, 300 });
        }
    }

    class SpinEvents : Selrolor.WheelOfFortune.ISpinEventsHandler
    {
        public List<string> Seen = new List<string>();
        public void OnSpinStarted() { Seen.Add("started"); }
        public void OnSpinFailure() { Seen.Add("failure"); }
        public void OnSpinFinished() { Seen.Add("finished"); }
    }

    static Selrolor.WheelOfFortune.WheelOfFortune Wheel(SpinEvents events)
    {
        var reward = new List<Selrolor.WheelOfFortune.WoFReward> { new WoFRewardFenvaLin(1, "C_SOFT", 100, 1f) };
        var configs = new List<Selrolor.WheelOfFortune.WoFConfiguration>
        {
            new Selrolor.WheelOfFortune.WoFConfiguration(1, reward, 0), new Selrolor.WheelOfFortune.WoFConfiguration(2, reward, 1),
        };
        var keeper = (Selrolor.WheelOfFortune.IRewardKeeper)Activator.CreateInstance(typeof(WoFSpinTokenHandler).Assembly.GetType("Selrolor.FenvaLin.WoFRewardKeeper"));
        var wheel = new GameObject("wheel").AddComponent<Selrolor.WheelOfFortune.WheelOfFortune>();
        wheel.Init(configs, new WoFSpinTokenHandler(), new WoFDateProvider(), keeper, events);
        return wheel;
    }

    [Fact]
    public void TheDaysFreeSpinKeepsItsRewardOnTheProfileAndASpinWithNoTokensFails()
    {
        OpenStore("IAP_Gems_Small");
        var events = new SpinEvents();

        Wheel(events).SpinTheWheel();
        Assert.True(Engine.RunUntil(() => events.Seen.Contains("finished"), 2000));

        var reopened = Wheel(events);
        Assert.True(reopened.RestorePendingReward());
        Assert.Equal("C_SOFT", reopened.GetWonReward().Name);
        reopened.CleanAndRefreshRewards();
        Assert.Equal(2, reopened.GetCurrentConfiguration().Id);
        reopened.SpinTheWheel();
        Assert.Equal("failure", events.Seen.Last());
    }

    [Fact]
    public void APackBoughtWithCoinsIsPaidOnTheServerAndOneTooDearIsRefused()
    {
        OpenStore("IAP_Gems_Small");
        ShopPackItem bronze = ItemDatabase.Instance.GetShopPacksList().Find(p => p.NameLocId == "Pack_Bronze");
        uint coins = Singleton<PlayerInventory>.Instance.GetInventory()["C_SOFT"];
        Exception failure = null;
        bool bought = false, reloaded = false;

        ShopManager.Instance.BuyPackage(bronze.Package, bronze.Prices[0], () => bought = true, ex => failure = ex);
        Assert.True(Engine.RunUntil(() => bought || failure != null, 20000));
        Assert.Null(failure);
        Singleton<PlayerInventory>.Instance.LoadPlayerInventory(() => reloaded = true);
        Assert.True(Engine.RunUntil(() => reloaded, 20000));
        Assert.Equal(coins - 1000, Singleton<PlayerInventory>.Instance.GetInventory()["C_SOFT"]);

        ShopManager.Instance.BuyPackage(bronze.Package, bronze.Prices[0], () => bought = false, ex => failure = ex);
        Assert.Contains("Not enough", failure.Message);
    }
}
