using System;
using System.Collections.Generic;
using System.Reflection;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using FenvaLin.Shop;
using Selrolor.Belvinia.Entities;
using UnityEngine.Purchasing;
using Selrolor.FenvaLin;
using Selrolor.Tests.Sdk;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TeamScene;

// The shop's jobs through the handlers the menu scene wires, for a player loaded from the server stand-in: the daily
// reward, promotions, the wheel of fortune, purchases and their claim, and the rewarded ads. The store answers unpaid
// unless a test pays, the ad network has no ad ready unless a test readies one.
[Collection("Sdk")]
public class ShopJobTests : IDisposable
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
        CloseStore();
        IAPManager.Instance.InitializePurchasing();
    }

    internal static void CloseStore() => typeof(IAPManager).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

    public void Dispose() => CloseStore(); // no later test's purchase answered to this test's ended IAPManager

    // The wheel's screen as the menu scene holds it (its curves, lights, colours and reward entry prefab), not yet set up.
    static WheelOfFortuneScreen WheelScreen()
    {
        var screen = Make<WheelOfFortuneScreen>("WheelOfFortuneScreen");
        screen.gameObject.AddComponent<Selrolor.WheelOfFortune.WheelOfFortune>();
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
        return screen;
    }

    // The menu's waiting indicator, shown while a purchase is under way.
    static AbstractModalController Waiting()
    {
        var waiting = Make<AbstractModalController>("WaitingModal", ModalManager.Instance.transform);
        ModalManager.Instance.modalNames.Add("WaitingModal");
        ModalManager.Instance.modals.Add(waiting);
        return waiting;
    }

    [Fact]
    public void TheMainScreenOffersTodaysDailyRewardOnceAndClaimingItGivesItOnTheServer()
    {
        FENVALINScreenManager manager = Menu(typeof(ClaimDailyRewardModal));
        manager.FocusOnMainHub = false;
        var main = Make<MainScreen>("MainScreen");
        main.screenManager = manager;
        var modal = ModalManager.Instance.GetModal<ClaimDailyRewardModal>("ClaimDailyRewardModal");
        var days = new List<DailyRewardDayEntry> { Make<DailyRewardDayEntry>("Day1"), Make<DailyRewardDayEntry>("Day2") };
        Set(main.GetDailyRewardsContainer(), "dayEntries", days);
        bool Marked(int day, string mark) => Get<GameObject>(days[day - 1], mark).activeSelf;

        main.TransitionIn();
        Assert.True(modal.IsStillOpen());
        modal.onConfirm();
        Assert.True(Engine.RunUntil(() => !modal.IsStillOpen(), 20000));

        Wait((ok, fail) => PlayerInventory.Instance.LoadPlayerInventory(ok, fail));
        Assert.Equal(5100, PlayerInventory.Instance.SoftCurrencyAmount); // day 1: 100 coins
        Assert.Equal(1, PlayerProfile.Instance.GetDaysInRow_DailyReward());
        Assert.True(Marked(1, "claimedMark") && Marked(1, "todayMark"));
        main.TransitionIn();
        Assert.False(modal.IsStillOpen());

        // back the day after: day 1 claimed, day 2 today's
        PlayerProfile.Instance.SetDayOfLastDailyReward(DailyRewardsContainer.GetDayNumber(ServerTime.Now) - 1);
        main.TransitionIn();
        Assert.True(modal.IsStillOpen());
        Assert.True(Marked(1, "claimedMark") && !Marked(1, "todayMark"));
        Assert.True(!Marked(2, "claimedMark") && Marked(2, "todayMark"));
    }

    [Fact]
    public void TheWheelsFreeSpinIsClaimedOnTheServerAndASpinWithNoTokensAsksTheStoreWhichLeavesItUnspun()
    {
        OpenStore();
        Menu();
        WheelOfFortuneScreen screen = WheelScreen();
        var wheel = screen.GetComponent<Selrolor.WheelOfFortune.WheelOfFortune>();
        var ui = Get<WoFScreenUIHandler>(screen, "UIHandler");
        // a pack won opens in the shop screen, which this scene does not hold
        GameDataManager.Instance.WheelOfFortuneConfigs[0].RewardsList.RemoveAll(r => ((WoFRewardFenvaLin)r).IsPack);
        screen.Init();
        screen.TransitionIn();

        Button spin = Get<Button>(Get<WoFSpinButton>(ui, "SpinButton"), "SpinButton");
        server.Fault("{\"path\":\"/profiles\",\"method\":\"PUT\",\"status\":400,\"count\":1}");
        screen.OnSpinButtonPressed(); // the won reward's save refused: the spin goes on, the profile's next save sends it
        Assert.True(Engine.RunUntil(() => wheel.GetWonReward() != null && !wheel.IsRotationStarted(), 20000));
        screen.OnClaimRewardPressed();
        Assert.True(Engine.RunUntil(() => spin.interactable, 20000)); // given and cleared on the server: the next spin offered
        Assert.Equal(1, PlayerProfile.Instance.GetPropertyAsInt("numOfSpinsPerformedToday", 0));

        screen.OnSpinButtonPressed(); // no token for it: one is bought, the store answers unpaid
        Assert.False(spin.interactable);
        Assert.True(Engine.RunUntil(() => spin.interactable, 20000));
        Assert.Null(wheel.GetWonReward());
    }

    // Leaving the hub starts the sheet's first promotion (its pack of coins, cash, parts and a silver pack, sold through
    // the store): its popup opens, the hub's panel turns to it while it runs and back to the daily reward once it ends.
    [Fact]
    public void APromotionStartedOnLeavingTheHubIsOfferedAndShownWhileItRunsAndItsStorePurchaseRefusedGivesNothing()
    {
        OpenStore();
        FENVALINScreenManager manager = Menu(typeof(GenericPromotionPopup));
        var popup = ModalManager.Instance.GetModal<GenericPromotionPopup>("GenericPromotionPopupModal");
        PlayerStateData state = GameDataManager.Instance.PlayerStateData;
        var hub = Make<MainHubPromotionsAndDailyRewardButton>("PromotionsAndDailyReward");
        hub.gameObject.AddComponent<Animator>();
        Set(hub, "exchangeContentTime", 1f);
        hub.gameObject.SetActive(true);

        // a player back the same day (as a launch loading his saved state counts), first seen two days ago
        state.DaysNotPlayed = 0;
        PlayerProfile.Instance.SetProperty("Promo_TT_0", ServerTime.Now.AddDays(-2).ToString());

        state.CheckForPromotions("MainScreen", PromotionWhenToStart.SCREEN_EXIT);
        PromotionData promotion = Assert.Single(state.CurrentPlayerPromotions);
        Assert.True(popup.IsStillOpen());
        Assert.True(Engine.RunUntil(() => Get<GameObject>(hub, "promotionContainer").activeSelf, 5000));

        int cash = PlayerInventory.Instance.HardCurrencyAmount;
        AbstractModalController waiting = Waiting();
        popup.onConfirm();
        Assert.True(waiting.enabled);
        Assert.True(Engine.RunUntil(() => !waiting.enabled, 20000));
        Assert.True(popup.IsStillOpen());
        Wait((ok, fail) => PlayerInventory.Instance.LoadPlayerInventory(ok, fail));
        Assert.Equal(cash, PlayerInventory.Instance.HardCurrencyAmount);

        promotion.PromotionEndTime = ServerTime.Now; // its time is over
        Assert.True(Engine.RunUntil(() => Get<GameObject>(hub, "dailyRewardsContainer").activeSelf, 5000));
    }

    // The sheet's rider promotion, offered in its popup and bought for its cash: its coins, a rider the player does not
    // own at the training level it draws (5 and up), and its stamina.
    [Fact]
    public void TheRiderPromotionBoughtWithEnoughCashGivesItsCoinsItsRiderAtItsTrainingLevelAndItsStamina()
    {
        FENVALINScreenManager manager = Menu(typeof(GenericPromotionPopup));
        manager.currentScreen = Screen<AbstractScreen>("shop");
        manager.currentScreen.Build();
        manager.TeamManagment = Screen<AbstractScreen>("team_managment"); // where the rider bought is shown
        var popup = ModalManager.Instance.GetModal<GenericPromotionPopup>("GenericPromotionPopupModal");
        PlayerStateData state = GameDataManager.Instance.PlayerStateData;
        var promotion = new PromotionData();
        Assert.True(promotion.StartPromotion(2, false, false));
        PromotionStaticData offer = promotion.StaticData;
        int rider = promotion.GetCyclistIdThatPromotionLocks(), level = promotion.CyclistTrainingData, tickets = state.TourTickets;
        Assert.DoesNotContain(rider, PlayerInventory.Instance.BoughtCyclistsIds);
        LeagueCategory league = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == rider).LeagueLevel;
        Assert.InRange(level, offer.CyclistToGive_TrainingMinimum, TrainingManager.Instance.TrainingStaticDataList[(int)league - 1].Count);

        popup.Setup(promotion, true, false);
        popup.onConfirm();
        Assert.True(Engine.RunUntil(() => !popup.IsStillOpen(), 20000));
        Assert.Contains(rider, PlayerInventory.Instance.BoughtCyclistsIds);
        Assert.Equal(level, TrainingManager.Instance.GetCurrentBenefitsForCyclist(rider).CardLevel);
        Assert.Equal(tickets + offer.StaminaToGive, state.TourTickets);
        Wait((ok, fail) => PlayerInventory.Instance.LoadPlayerInventory(ok, fail));
        Assert.Equal(100 - offer.PriceQuantity, PlayerInventory.Instance.HardCurrencyAmount);
        Assert.Equal(5000 + offer.SoftCurrencyToGive, PlayerInventory.Instance.SoftCurrencyAmount);
    }

    // Leaving the wheel with no token offers its token pack for the settings' offer time; the store's purchase refused
    // leaves the offer open and no token given.
    [Fact]
    public void LeavingTheWheelWithNoTokenOffersItsTokenPackForItsTimeAndAPurchaseTheStoreRefusesGivesNoToken()
    {
        OpenStore();
        FENVALINScreenManager manager = Menu(typeof(WheelOfFortunePromotionModal));
        var offer = ModalManager.Instance.GetModal<WheelOfFortunePromotionModal>("WheelOfFortunePromotionModal");
        WheelOfFortuneScreen screen = WheelScreen();
        manager.WheelOfFortuneScreen = screen;
        screen.Init();
        Engine.RunFrames(20); // the offer's settings arrive

        manager.ChangeScreenDetected(screen, null);
        Assert.True(offer.IsStillOpen());
        Assert.InRange((PlayerProfile.Instance.GetLastWoFPromotionDate() - ServerTime.Now).TotalHours, 23.9, 24);

        AbstractModalController waiting = Waiting();
        offer.ConfirmTapped();
        Assert.True(waiting.enabled);
        Assert.True(Engine.RunUntil(() => !waiting.enabled, 20000));
        Assert.True(offer.IsStillOpen());
        Wait((ok, fail) => PlayerInventory.Instance.LoadPlayerInventory(ok, fail));
        Assert.Equal(0, WoFSpinTokenHandler.GetAmountOfSpinTokens());
    }

    // The starter pack's panel runs for the sheet's time after the tutorial's end, the clans' panel after.
    [Fact]
    public void TheStarterPackIsOfferedForItsTimeAfterTheTutorialAndTheClansAfter()
    {
        var starter = Make<StarterPackManager>("StarterPack");
        Set(starter, "testFlag", false);
        var panel = Get<MainHubStarterPackButton>(starter, "mainScreenElement");
        PlayerProfile.Instance.SetTutorialFinishTicks();
        starter.gameObject.SetActive(true);
        Assert.True(Get<GameObject>(panel, "starterPackPanel").activeSelf);

        starter.gameObject.SetActive(false);
        PlayerProfile.Instance.SetProperty("TutorialFinishTicks", ServerTime.Now.AddMinutes(-2881).Ticks.ToString()); // two days ago
        starter.gameObject.SetActive(true);
        Assert.True(Get<GameObject>(panel, "clansPanel").activeSelf);
        Assert.False(Get<GameObject>(panel, "starterPackPanel").activeSelf);
    }

    // A paid gems package adds its cash and counts as the player's purchase; the starter pack paid on the shop's packs
    // page gives its cash and coins, the pack's rider and coins, and the flag that ends its offer.
    [Fact]
    public void APaidGemsPackageAddsItsCashAndTheStarterPackItsContentAndItsFlag()
    {
        OpenStore();
        int cash = PlayerInventory.Instance.HardCurrencyAmount, coins = PlayerInventory.Instance.SoftCurrencyAmount;
        StandInStore.NextPurchaseSucceeds = true;
        Assert.Null(ShopPurchaseTests.Buy(ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.HardCurrency).Find(p => p.Label == "IAP_Gems_Small")));
        Wait((ok, fail) => PlayerInventory.Instance.LoadPlayerInventory(ok, fail));
        Assert.Equal(cash + 100, PlayerInventory.Instance.HardCurrencyAmount);
        Assert.Equal(1, GameDataManager.Instance.PlayerStateData.InAppPurchasesMade);

        FENVALINScreenManager manager = Menu(typeof(BuyShopPackModalController), typeof(PackOpenModalController));
        manager.MainScreen = Screen<MainScreen>("main_screen");
        var shop = Screen<ShopScreen>("shop_screen");
        manager.ShopScreen = shop;
        shop.screenManager = manager;
        var packs = Make<PacksController>("packs");
        packs.shopScreen = shop;
        packs.cardPrefab.gameObject.SetActive(false); // a prefab, not a scene object
        shop.pageView.contentList = new System.Collections.Generic.List<PageView.PageContent> { new PageView.PageContent { label = "packs", container = packs.gameObject.AddComponent<RectTransform>() } };
        PlayerProfile.Instance.SetTutorialFinishTicks(); // the starter pack is offered for its time after the tutorial
        int riders = PlayerInventory.Instance.BoughtCyclistsIds.Count;
        packs.gameObject.SetActive(true);
        Engine.RunFrames(2);
        StandInStore.NextPurchaseSucceeds = true;
        packs.cardsList.Find(c => c.IsStarterPack).onConfirm();
        packs.BuyShopPackModal.onConfirm();
        Assert.True(Engine.RunUntil(() => packs.PackOpenModal.IsStillOpen(), 20000));
        Wait((ok, fail) => PlayerInventory.Instance.LoadPlayerInventory(ok, fail));
        Assert.Equal(cash + 150, PlayerInventory.Instance.HardCurrencyAmount);
        Assert.Equal(coins + 6000, PlayerInventory.Instance.SoftCurrencyAmount);
        Assert.Equal(riders + 1, PlayerInventory.Instance.BoughtCyclistsIds.Count);
        Assert.True(PlayerProfile.Instance.GetStartedPackFinishedAndCollected());
    }

    // A purchase the store paid and the server refused (a fault set on its verification) is found again as the menu starts
    // and offered to claim: the claim gives it once. Its receipt offered again at the next start for a later purchase the
    // store refused is refused, and restoring finds no bought non-consumable to give back.
    [Fact]
    public void APaidPurchaseTheServerRefusedIsGivenOnceByItsClaimAtTheMenusStartAndARestoreGivesNothing()
    {
        OpenStore();
        IAPPackage gems = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.HardCurrency).Find(p => p.Label == "IAP_Gems_Big");
        int cash = PlayerInventory.Instance.HardCurrencyAmount;
        server.Fault("{\"path\":\"/iap/" + Selrolor.Belvinia.Services.Registry.ApplicationId + "/transactions/\",\"method\":\"POST\",\"status\":400}");
        StandInStore.NextPurchaseSucceeds = true;
        Assert.NotNull(ShopPurchaseTests.Buy(gems));

        FENVALINScreenManager manager = Menu(typeof(IAPGrantedClaimModal));
        AbstractModalController waiting = Waiting();
        manager.WheelOfFortuneScreen = WheelScreen();
        manager.currentScreen = manager.WheelOfFortuneScreen;
        Set(manager, "startTransition", false);
        var claim = ModalManager.Instance.GetModal<IAPGrantedClaimModal>("IAPGrantedClaimModal");
        for (int start = 0; start < 2; start++)
        {
            manager.Start();
            Assert.True(Engine.RunUntil(() => claim.IsStillOpen(), 20000));
            claim.ClaimClicked();
            Assert.True(waiting.enabled);
            Assert.True(Engine.RunUntil(() => !waiting.enabled, 20000));
            Wait((ok, fail) => PlayerInventory.Instance.LoadPlayerInventory(ok, fail));
            Assert.Equal(cash + 550, PlayerInventory.Instance.HardCurrencyAmount);
            Assert.NotNull(ShopPurchaseTests.Buy(gems)); // the store's default: unpaid
        }

        bool restored = false;
        IAPManager.Instance.RestorePurchases(() => restored = true);
        Assert.True(restored);
        Wait((ok, fail) => PlayerInventory.Instance.LoadPlayerInventory(ok, fail));
        Assert.Equal(cash + 550, PlayerInventory.Instance.HardCurrencyAmount);
    }

    // A rewarded ad the player's gameplays earned is offered and given only when the ad network has one ready: with none,
    // the stamina modal's and the results' offers are off and watching gives nothing; once a test readies one, the
    // stamina refill and a won match's doubled coins are each given once. A due interstitial is shown once one is ready.
    [Fact]
    public void AnEarnedRewardedAdIsGivenOnceOnlyWhenTheNetworkHasOneReadyAndADueInterstitialIsShownWhenReady()
    {
        AdsManager ads = Singleton<AdsManager>.Instance;
        Assert.True(Engine.RunUntil(() => ads.rewardsConfiguration != null, 20000));
        PlayerProfile profile = PlayerProfile.Instance;
        profile.SetRequiredGameplaysToRefill(0, false);
        profile.SetRequiredGameplaysToReward(0, false);
        for (int i = 0; i < 3; i++) ads.IncreaseGameplaysSinceLastReward(false, false);
        Assert.True(ads.ConditionsForRewardFulfilled(AdsManager.TypeOfRewardedAdvertisement.INCREASE_REWARD));
        Menu(typeof(NotEnoughStaminaModalController), typeof(ResultPopup), typeof(CareerResultsPopup));

        var stamina = ModalManager.Instance.GetModal<NotEnoughStaminaModalController>("NotEnoughStaminaModal");
        PlayerStateData state = GameDataManager.Instance.PlayerStateData;
        state.ConsumeTourTicket(state.TourTickets, false);
        stamina.SetModalType();
        Assert.False(stamina.refillForAdButton.interactable);
        stamina.OnWatchRewardedVideo();
        Assert.Equal(0, state.TourTickets);
        StandInAdNetwork.RewardedAdReady = true;
        stamina.SetModalType();
        Assert.True(stamina.refillForAdButton.interactable);
        stamina.OnWatchRewardedVideo();
        stamina.OnWatchRewardedVideo();
        Assert.Equal(3, state.TourTickets); // the settings' refill, once

        var results = ModalManager.Instance.GetModal<ResultPopup>("ResultPopupModal");
        profile.SetLeagueInternalName("bronze");
        BelviniaManager.Instance.SetupLeagues();
        Assert.True(Engine.RunUntil(() => BelviniaManager.Instance.AllLeaguesDataInitialized(), 20000));
        GameDataManager.Instance.MultiplayerStateData.SetSelectedTeam(0); // the team the match was played with
        var rival = new HeadToHeadRivalData(GameDataManager.Instance.TournamentsFakePlayerList[0], null, true, true);
        var won = new HeadToHeadMatchResultsData { RivalReference = rival, RewardSoftCurrency = 100, RewardXp = 10, RewardFans = 5,
            MatchResults = new HeadToHeadMatchData.HeadToHeadMatchResults { PlayerWon = true } };
        results.Setup(won, 1);
        Assert.False(Get<GameObject>(results, "softCurRewardedAdButton").activeSelf || Get<GameObject>(results, "bikePartsRewardedAdButton").activeSelf);
        results.OnWatchRewardedVideo();
        Assert.Equal(100, Get<int>(results, "softAmountToGive"));
        StandInAdNetwork.RewardedAdReady = true;
        UnityEngine.Random.InitState(1); // the results' draw offers the coins' bonus
        results.Setup(won, 1);
        Assert.True(Get<GameObject>(results, "softCurRewardedAdButton").activeSelf);
        results.OnWatchRewardedVideo();
        results.OnWatchRewardedVideo();
        Assert.Equal(200, Get<int>(results, "softAmountToGive"));

        CareerStateData career = GameDataManager.Instance.CareerStateData; // a career stage whose objective was met
        career.InitInside();
        CompetitionStateData competition = career.CompetitionStateDataList[0];
        competition.InitializeWithTeam(new TeamData(GameDataManager.Instance.TeamsStaticDataList[0], true, false));
        career.SetSelectedCompetition(competition.StaticData.CompetitionId);
        competition.GetLastPlayedStageObjective().UpdateObjectives(1, 100, 100);
        var stage = ModalManager.Instance.GetModal<CareerResultsPopup>("CareerResultsPopupModal");
        stage.Setup(competition.GetLastPlayedStageData());
        Assert.True(Get<GameObject>(stage, "stageObjectiveAchievedIcon").activeSelf);
        Assert.False(Get<GameObject>(stage, "softCurRewardedAdButton").activeSelf || Get<GameObject>(stage, "moraleRewardedAdButton").activeSelf || Get<GameObject>(stage, "bikePartsRewardedAdButton").activeSelf);
        stage.OnWatchRewardedVideo();
        Assert.Equal(competition.GetLastPlayedStageData().StaticData.ObjectivesStaticData.RewardSoftCurrency, Get<int>(stage, "softAmountToGive"));

        ads.CheckIfInterstitialIsNeeded(FENVALINScreenManager.ScreenToRedirectType.STAGE); // 3 stages: one is due
        Assert.Equal(3, profile.GetDefaultStagesSinceAd());
        StandInAdNetwork.InterstitialReady = true;
        ads.CheckIfInterstitialIsNeeded(FENVALINScreenManager.ScreenToRedirectType.STAGE);
        Assert.Equal(0, profile.GetDefaultStagesSinceAd());
    }
}