using System;
using System.Reflection;
using FenvaLin.Player;
using FenvaLin.Shop;
using Selrolor.FenvaLin;
using Selrolor.Tests.Sdk;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TeamScene;

// The shop's jobs through the handlers the menu scene wires, for a player loaded from the server stand-in: the daily
// reward, promotions, the wheel of fortune, restoring purchases and the ads on result popups. The store answers
// unpaid unless a test pays, and the server refuses the stand-in store's unsigned receipts.
[Collection("Sdk")]
public class ShopJobTests
{
    readonly SdkFixture server;

    public ShopJobTests(SdkFixture server)
    {
        this.server = server;
        NewPlayer(server, StartingInventory(), 5000, 100);
    }

    // The store as a launch finds it: the engine reset ended the IAPManager the store answered, so it is set up anew.
    static void OpenStore()
    {
        typeof(IAPManager).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        IAPManager.Instance.InitializePurchasing();
    }

    [Fact]
    public void TheMainScreenOffersTodaysDailyRewardOnceAndClaimingItGivesItOnTheServer()
    {
        FENVALINScreenManager manager = Menu(typeof(ClaimDailyRewardModal));
        manager.FocusOnMainHub = false;
        var main = Make<MainScreen>("MainScreen");
        main.screenManager = manager;
        var modal = ModalManager.Instance.GetModal<ClaimDailyRewardModal>("ClaimDailyRewardModal");

        main.TransitionIn();
        Assert.True(modal.IsStillOpen());
        modal.onConfirm();
        Assert.True(Engine.RunUntil(() => !modal.IsStillOpen(), 20000));

        Wait((ok, fail) => PlayerInventory.Instance.LoadPlayerInventory(ok, fail));
        Assert.Equal(5100, PlayerInventory.Instance.SoftCurrencyAmount); // day 1: 100 coins
        Assert.Equal(1, PlayerProfile.Instance.GetDaysInRow_DailyReward());
        main.TransitionIn();
        Assert.False(modal.IsStillOpen());
    }

    [Fact]
    public void TheWheelsFreeSpinIsClaimedOnTheServerAndASpinWithNoTokensAsksTheStoreWhichLeavesItUnspun()
    {
        OpenStore();
        Menu();
        var screen = Make<WheelOfFortuneScreen>("WheelOfFortuneScreen");
        screen.gameObject.AddComponent<Selrolor.WheelOfFortune.WheelOfFortune>();
        var wheel = screen.GetComponent<Selrolor.WheelOfFortune.WheelOfFortune>();
        var ui = Get<WoFScreenUIHandler>(screen, "UIHandler");
        foreach (string curve in new[] { "BgGlowAnimation", "TitleColorAnimation", "ClaimButtonSizeAnimation" })
            Set(ui, curve, new AnimationCurve());
        foreach (string lights in new[] { "FreeLightsAnimator", "PaidLightsAnimator" })
            Set(Get<WoFLightsAnimator>(ui, lights), "LightObjects", Array.CreateInstance(typeof(WoFLightsAnimator).GetNestedType("LightObject", BindingFlags.NonPublic), 0));
        var view = Get<WoFWheelView>(ui, "WheelView");
        var entry = Make<WoFRewardEntry>("WoFRewardEntry");
        entry.gameObject.AddComponent<RectTransform>();
        Set(view, "EntryPrefab", entry);
        Set(view, "freeBgColors", new[] { Color.white });
        Set(view, "premiumBgColors", new[] { Color.white });
        // a pack won opens in the shop screen, which this scene does not hold
        GameDataManager.Instance.WheelOfFortuneConfigs[0].RewardsList.RemoveAll(r => ((WoFRewardFenvaLin)r).IsPack);
        screen.Init();
        screen.TransitionIn();

        Button spin = Get<Button>(Get<WoFSpinButton>(ui, "SpinButton"), "SpinButton");
        screen.OnSpinButtonPressed();
        Assert.True(Engine.RunUntil(() => wheel.GetWonReward() != null && !wheel.IsRotationStarted(), 20000));
        screen.OnClaimRewardPressed();
        Assert.True(Engine.RunUntil(() => spin.interactable, 20000)); // given and cleared on the server: the next spin offered
        Assert.Equal(1, PlayerProfile.Instance.GetPropertyAsInt("numOfSpinsPerformedToday", 0));

        screen.OnSpinButtonPressed(); // no token for it: one is bought, the store answers unpaid
        Assert.False(spin.interactable);
        Assert.True(Engine.RunUntil(() => spin.interactable, 20000));
        Assert.Null(wheel.GetWonReward());
        Assert.Contains("POST /iap/", server.Http.GetStringAsync(server.Url + "/_test/log").Result);
    }
}
