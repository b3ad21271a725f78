using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Unity;
using FenvaLin.Account;
using FenvaLin.Localization;
using FenvaLin.Player;
using FenvaLin.UI;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using Selrolor.FenvaLin;
using Selrolor.Social.Clans;
using Selrolor.Tests.Sdk;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static TeamScene;

// The menu scene's hub: the top HUD's burger menu and buttons, the way back with the Escape key, the options'
// Facebook account, and the modals the hub opens, each through its handler against the server stand-in.
[Collection("Sdk")]
public class MenuHudTests : IDisposable
{
    readonly SdkFixture server;

    public MenuHudTests(SdkFixture server)
    {
        this.server = server;
    }

    public void Dispose()
    {
        FB.LogOut();
    }

    // The menu scene as the last scene asked for the hub (or, at the game's launch, nothing): its screens, the HUD above them.
    static FENVALINScreenManager Hub(params Type[] modals) => Hub(FENVALINScreenManager.ScreenToRedirectType.MAIN, modals);

    static FENVALINScreenManager Hub(FENVALINScreenManager.ScreenToRedirectType redirect, params Type[] modals)
    {
        ClanSystem.ClearCurrentView();
        var menu = Menu(modals);
        menu.TutorialController.TutorialResultsPopup = Make<TutorialResultsPopup>("TutorialResultsPopup");
        menu.MainScreen = Screen<MainScreen>("main_screen");
        menu.LeaguesScreen = Screen<HeadToHeadLeaguesScreen>("HeadToHeadLeaguesScreen");
        Set(Get<LeaguesScreenGroupRanking>(menu.LeaguesScreen, "groupRanking"), "rankingRowPrefab", Make<RankingDetailContainer>("GroupRow").gameObject);
        Set(Get<LeaguesScreenGlobalsRanking>(menu.LeaguesScreen, "globalsRanking"), "rankingRowPrefab", Make<RankingDetailContainer>("GlobalRow").gameObject);
        Set(Get<LeaguesScreenLeaguesInfo>(menu.LeaguesScreen, "leaguesInfo"), "leagueInfoPrefab", Make<LeagueInfoUI>("LeagueInfo").gameObject);
        menu.TeamManagment = Screen<AbstractScreen>("team_managment");
        menu.BikeScreen = Screen<AbstractScreen>("bike_screen");
        menu.ShopScreen = Screen<ShopScreen>("shop_screen");
        menu.StageScreen = menu.MainScreen.CareerCardList.targetScreen = Screen<AbstractScreen>("stages_screen");
        menu.WheelOfFortuneScreen = Make<WheelOfFortuneScreen>("WheelOfFortuneScreen");
        DraggedPanel hubWindows = menu.MainScreen.DraggedPanel;
        hubWindows.RectDraggedContainer = hubWindows.gameObject.AddComponent<RectTransform>();
        for (int i = 0; i < 4; i++) hubWindows.contents.Add(new GameObject("window" + i).AddComponent<RectTransform>());
        hubWindows.initContentID = 3;
        Set(hubWindows, "sliderButtons", new List<SliderButton>());
        menu.screenList = new AbstractScreen[] { menu.MainScreen, menu.LeaguesScreen, menu.TeamManagment, menu.BikeScreen, menu.ShopScreen, menu.StageScreen };
        FENVALINScreenManager.SCREEN_TO_REDIRECT = redirect;
        menu.gameObject.SetActive(true);
        menu.topUI.gameObject.SetActive(true);
        Engine.RunFrames(60);
        return menu;
    }

    [Fact]
    public void TheBurgerMenuAndTheBottomButtonsLeadToTheirScreensAndTheHudFollowsLevelAndCurrency()
    {
        NewPlayer(server, StartingInventory(), soft: 900, hard: 67);
        var menu = Hub(typeof(LeagueRewardsModal), typeof(ClaimDailyRewardModal));
        MainHUD hud = menu.topUI;
        var soft = Get<TMPro.TextMeshProUGUI>(Get<CurrencyController>(hud, "currencyController"), "softCurrencyLabel");
        var xp = Get<TMPro.TextMeshProUGUI>(Get<LevelXpController>(hud, "levelXpController"), "levelProgressNumbersLabel");
        Assert.Equal("900", soft.text);

        hud.TeamButtonTapped();
        Assert.True(Engine.RunUntil(() => menu.TeamManagment.gameObject.activeSelf && !menu.MainScreen.gameObject.activeSelf, 300));
        hud.BikeButtonTapped();
        Assert.True(Engine.RunUntil(() => menu.BikeScreen.gameObject.activeSelf && !menu.TeamManagment.gameObject.activeSelf, 300));
        Give(new ItemsCollection { { "C_SOFT", 11445 } });
        hud.StoreButtonTapped();
        Assert.True(Engine.RunUntil(() => menu.ShopScreen.gameObject.activeSelf, 300));
        Assert.Equal("12.3 K", soft.text);
        hud.BurgerMenuItemTapped(3);
        Assert.True(Engine.RunUntil(() => menu.LeaguesScreen.gameObject.activeSelf, 300));
        hud.BurgerMenuItemTapped(1);
        Assert.True(Engine.RunUntil(() => menu.StageScreen.gameObject.activeSelf, 3000));
        Assert.Equal(PlayerProfile.Instance.GetSeasonCurrentCompetitionId(), GameDataManager.Instance.CareerStateData.GetSelectedCompetition().StaticData.CompetitionId);
        hud.BurgerMenuItemTapped(2);
        Assert.True(Engine.RunUntil(() => menu.MainScreen.gameObject.activeSelf, 300));
        Engine.RunFrames(60);
        Assert.Equal(1, Get<int>(menu.MainScreen.DraggedPanel, "currentID"));   // the daily challenge's window between
        hud.BurgerMenuItemTapped(4);
        Assert.Equal(2, Get<int>(menu.MainScreen.DraggedPanel, "currentID"));
        hud.BurgerMenuItemTapped(0);
        Engine.RunFrames(60);
        Assert.Equal(3, Get<int>(menu.MainScreen.DraggedPanel, "currentID"));

        int before = GameDataManager.Instance.PlayerStateData.XP;
        GameDataManager.Instance.PlayerStateData.GrantXP(5, null);
        Assert.Equal((before + 5) + "/" + GameDataManager.Instance.PlayerStateData.XPNeededForNextLevel, xp.text);
    }

    [Fact]
    public void EscapeGoesBackAScreenUnlessTheTutorialLeadsAndLeavesTheClanViewsForHome()
    {
        NewPlayer(server, StartingInventory());
        var menu = Hub(typeof(LeagueRewardsModal), typeof(ClaimDailyRewardModal));
        menu.TeamManagment.customPrevScreen = menu.MainScreen;
        menu.topUI.TeamButtonTapped();
        Assert.True(Engine.RunUntil(() => menu.TeamManagment.gameObject.activeSelf && !menu.MainScreen.gameObject.activeSelf, 300));

        TutorialController.OUTGAME_TUTORIAL_I = true;
        Input.SetKeyDown(KeyCode.Escape);
        Engine.RunFrames(30);
        TutorialController.OUTGAME_TUTORIAL_I = false;
        Assert.Same(menu.TeamManagment, menu.currentScreen);
        Input.SetKeyDown(KeyCode.Escape);
        Assert.True(Engine.RunUntil(() => menu.MainScreen.gameObject.activeSelf && !menu.TeamManagment.gameObject.activeSelf, 300));

        menu.topUI.BurgerMenuItemTapped(8);
        Assert.True(Engine.RunUntil(() => ClanSystem.CurrentView == ClanView.SEARCH, 3000));
        Assert.Equal(MainHUD.ECurrentScene.ClanList, menu.topUI.CurrentScene);
        Input.SetKeyDown(KeyCode.Escape);
        Assert.True(Engine.RunUntil(() => ClanSystem.CurrentView == ClanView.MAIN && menu.MainScreen.gameObject.activeSelf, 300));
        Assert.Equal(MainHUD.ECurrentScene.MainMenu, menu.topUI.CurrentScene);
    }

    // A device's first start: the account flow makes its guest account and profile, and the player is loaded.
    static string Guest(SdkFixture server)
    {
        Engine.Reset();
        server.Configure();
        Engine.SetRoot(Path.Combine(Path.GetTempPath(), "menu-hud-" + Guid.NewGuid().ToString("N")));
        Controller.Instance.InitCheck();
        Wait((ok, fail) => AccountFlowManager.Instance.TryToLogin(method => ok(), fail));
        Wait((ok, fail) => PlayerProfile.Instance.LoadPlayerProfile(ok, fail));
        GameDataManager.Instance.TicketsStaticData = new List<TicketsStaticData> { new TicketsStaticData { MaxTickets = 5 } };
        PlayerProfile.Instance.PlayerStateData = new PlayerStateData();
        return Registry.SessionProvider.Session.AccountId;
    }

    // The options screen of the menu scene, with the modals its Facebook buttons open.
    static OptionsScreen Options()
    {
        var menu = Menu(typeof(GenericInformationPopup), typeof(AbstractModalController));
        ModalManager.Instance.modalNames = new List<string> { "ServerErrorModal", "MergeModal" };
        var options = Make<OptionsScreen>("options_screen");
        options.screenManager = menu;
        foreach (SliderButton slider in new[] { options.ButtonSFX, options.ButtonMusic, options.ButtonNotifications })
        {
            slider.button = slider.gameObject.AddComponent<UnityEngine.UI.Button>();
            slider.button.image = slider.gameObject.AddComponent<UnityEngine.UI.Image>();
        }
        options.gameObject.SetActive(true);
        return options;
    }

    static LoginMethodType LoginMethod()
    {
        return (LoginMethodType)PlayerPrefs.GetInt("USER_LOGIN_METHOD_KEY");
    }

    [Fact]
    public void AttachingFacebookWithNobodySignedInShowsTheErrorAndKeepsTheGuestAccount()
    {
        string guest = Guest(server);
        OptionsScreen options = Options();

        options.ButtonLogin.onClick.Invoke();
        var error = ModalManager.Instance.GetModal<GenericInformationPopup>("ServerError");
        Assert.True(Engine.RunUntil(() => error.gameObject.activeSelf, 300));
        Assert.False(ScreenManager.Instance.LoadingScreen.activeSelf);
        Assert.True(options.FBLogInContainer.activeSelf);
        Assert.Equal(guest, Registry.SessionProvider.Session.AccountId);
        Assert.Equal(LoginMethodType.Device, LoginMethod());
    }

    // Signs the Facebook user in on the device (the stand-in's test call) and presses the options' Facebook button:
    // the merge modal that asks whose progress stays, or null when the game reloads.
    static AbstractModalController PressFacebook(string user)
    {
        OptionsScreen options = Options();
        AccessToken.SignInForTest(user, "Rider");
        SceneManager.LoadedScenes.Clear();
        options.ButtonLogin.onClick.Invoke();
        var merge = ModalManager.Instance.GetModal<AbstractModalController>("MergeModal");
        bool reloaded = false;
        Assert.True(Engine.RunUntil(() => (reloaded = SceneManager.LoadedScenes.Contains("StartScene")) || merge.gameObject.activeSelf, 3000));
        return reloaded ? null : merge;
    }

    // A relaunch of the app on the device through the start, until it asks for the menu.
    static void Relaunch(string device)
    {
        Selrolor.Tests.StartupTests.NewProcess(device);
        StartScene.Create();
        Assert.True(Engine.RunUntil(() => SceneManager.LoadedScenes.Count > 0, 36000));
        Assert.Equal(new[] { "MainMenu" }, SceneManager.LoadedScenes);
    }

    static string Device() => Path.GetDirectoryName(Application.persistentDataPath);

    // The game's launch enters the menu scene with nothing to redirect to: a new player's starts no promotion; the same
    // player's after a purchase and four days away starts the sheet's launch promotion for its hours, with its popup.
    [Fact]
    public void ALaunchStartsTheLaunchPromotionOfAPayerBackAfterDaysAwayAndNoneForANewPlayer()
    {
        server.Configure();
        string device = Path.Combine(Path.GetTempPath(), "menu-hud-" + Guid.NewGuid().ToString("N"));
        Relaunch(device);
        Engine.Frame(); // the menu scene asked for loads
        Hub(FENVALINScreenManager.ScreenToRedirectType.NONE, typeof(GenericPromotionPopup), typeof(LeagueRewardsModal), typeof(ClaimDailyRewardModal));
        PlayerStateData state = PlayerProfile.Instance.PlayerStateData;
        Assert.True(Engine.RunUntil(() => PlayerProfile.Instance.GetPropertyAsString("Promo_TT_1") != null, 300)); // the launch promotion's type first seen
        Engine.RunFrames(30);
        Assert.Empty(state.CurrentPlayerPromotions);

        // that launch four days ago, a purchase made in it
        state.InAppPurchasesMade = 1;
        Set(state, "lastPlayerTypeCheckDate", (DateTime?)ServerTime.Now.AddDays(-4));
        Wait((ok, fail) => PlayerProfile.Instance.SavePlayerStateData(ok, true, () => fail(new Exception("not saved"))));
        PlayerProfile.Instance.SetProperty("Promo_TT_1", ServerTime.Now.AddDays(-4).ToString());
        Wait((ok, fail) => PlayerProfile.Instance.UpdateProfile(ok, () => fail(new Exception("not saved"))));

        Relaunch(device);
        Engine.Frame(); // the menu scene asked for loads
        Hub(FENVALINScreenManager.ScreenToRedirectType.NONE, typeof(GenericPromotionPopup), typeof(LeagueRewardsModal), typeof(ClaimDailyRewardModal));
        state = PlayerProfile.Instance.PlayerStateData;
        Assert.True(Engine.RunUntil(() => state.CurrentPlayerPromotions.Count > 0, 300));
        PromotionData promotion = Assert.Single(state.CurrentPlayerPromotions);
        Assert.Equal(2, promotion.StaticData.Id);
        Assert.InRange((promotion.PromotionEndTime - ServerTime.Now).TotalHours, 23.9, 24);
        Assert.True(ModalManager.Instance.GetModal<GenericPromotionPopup>("GenericPromotionPopupModal").IsStillOpen());
    }

    [Fact]
    public void AFacebookUserNewToTheGameIsAttachedWithNoMergeARelaunchIsHimOnTheSameProfileAndLoggingOutSignsHimOut()
    {
        string guest = Guest(server);
        string profile = PlayerProfile.Instance.GetProfile().Id;
        Assert.Null(PressFacebook("fb-" + Guid.NewGuid().ToString("N")));
        Assert.Equal(guest, Registry.SessionProvider.Session.AccountId);

        Relaunch(Device());
        Assert.Equal(LoginMethodType.Facebook, LoginMethod());
        Assert.Equal(profile, PlayerProfile.Instance.GetProfile().Id);
        Assert.True(Engine.RunUntil(() => FacebookLogin.Instance.IsLoggedIn, 300));

        Options().ButtonLogOut.onClick.Invoke();
        Assert.Null(AccessToken.CurrentAccessToken);
        Assert.True(Engine.RunUntil(() => SceneManager.LoadedScenes.Contains("StartScene"), 300));
        Assert.Equal(FENVALINScreenManager.ScreenToRedirectType.MAIN, FENVALINScreenManager.SCREEN_TO_REDIRECT);
        Assert.False(PlayerPrefs.HasKey(Registry.ApplicationId + "_email"));
    }

    // A Facebook user who plays on a first device (attached there with no merge); a new player on a second device
    // attaches him and is asked whose progress stays.
    (AbstractModalController Merge, string FirstDevice, string HisProfile) AskToMerge()
    {
        string user = "fb-" + Guid.NewGuid().ToString("N");
        Guest(server);
        string firstDevice = Device(), his = PlayerProfile.Instance.GetProfile().Id;
        Assert.Null(PressFacebook(user));
        Guest(server);
        AbstractModalController merge = PressFacebook(user);
        Assert.NotNull(merge);
        return (merge, firstDevice, his);
    }

    [Fact]
    public void KeepingTheFacebookUsersProgressRelaunchesTheSecondDeviceOnHisProfileAndDetachingReturnsToTheGuest()
    {
        var (merge, _, his) = AskToMerge();
        string guest = Registry.SessionProvider.Session.AccountId;
        merge.onConfirm();
        Assert.True(Engine.RunUntil(() => SceneManager.LoadedScenes.Contains("StartScene"), 3000));

        Relaunch(Device());
        Assert.Equal(LoginMethodType.Facebook, LoginMethod());
        Assert.Equal(his, PlayerProfile.Instance.GetProfile().Id);
        Assert.True(Engine.RunUntil(() => FacebookLogin.Instance.IsLoggedIn, 300));

        Wait((ok, fail) => AccountFlowManager.Instance.DetachFacebook(ok, fail));
        Assert.Null(AccessToken.CurrentAccessToken);
        Assert.Equal(guest, Registry.SessionProvider.Session.AccountId);
        Assert.Equal(LoginMethodType.Device, LoginMethod());
    }

    [Fact]
    public void KeepingTheLocalProgressMovesTheFacebookUserToItForTheRelaunchAndTheFirstDevice()
    {
        var (merge, firstDevice, _) = AskToMerge();
        string secondDevice = Device(), mine = PlayerProfile.Instance.GetProfile().Id;
        merge.onCancel();
        Assert.True(Engine.RunUntil(() => SceneManager.LoadedScenes.Contains("StartScene"), 3000));

        Relaunch(secondDevice);
        Assert.Equal(LoginMethodType.Facebook, LoginMethod());
        Assert.Equal(mine, PlayerProfile.Instance.GetProfile().Id);
        Relaunch(firstDevice);
        Assert.Equal(mine, PlayerProfile.Instance.GetProfile().Id);
    }

    [Fact]
    public void TheRatePromptOpensTheStoreOrAfterARefusalAsksForFeedbackByMailAndIsNotOfferedAgain()
    {
        Guest(server);
        RateAppModalController rate = Menu(typeof(RateAppModalController)).RateAppModal;
        rate.Open();
        rate.RateApp();
        Assert.Equal(Globals.RATE_APP_LINK, Application.OpenedURLs.Last());
        Assert.Equal(0, PlayerPrefs.GetInt("showRateApp", 1));

        PlayerPrefs.DeleteKey("showRateApp");
        rate.Open();
        rate.NotRate();
        Assert.Equal(0, PlayerPrefs.GetInt("showRateApp", 1));
        Assert.True(rate.gameObject.activeSelf);
        Assert.True(Get<GameObject>(rate, "FeedbackButtonContainer").activeSelf);
        rate.GiveFeedback();
        Assert.Equal("mailto:support@studio.example?subject=FENVALIN2017%20-%20My%20improvement%20feedbacks", Application.OpenedURLs.Last());
        Assert.False(rate.gameObject.activeSelf);
    }

    [Fact]
    public void TheLevelTappedInTheHudShowsTheProgressAndEachLevelsRewardsTheReachedOnesMarked()
    {
        NewPlayer(server, StartingInventory());
        Menu(typeof(PlayerProfileModal), typeof(LevelUpModalController));
        var modal = ScreenManager.Instance.PlayerProfileModal;
        var row = Make<PlayerProfileXPLevelInfo>("row");
        Set(row, "levelReachedBackgroundColor1", Color.green);
        Set(row, "levelReachedBackgroundColor2", Color.green);
        Set(modal, "levelXpInfoPrefab", row.gameObject);
        Get<RectTransform>(modal, "levelXpInfoScrollviewParent").gameObject.AddComponent<UnityEngine.UI.GridLayoutGroup>();
        LevelStaticData levels = GameDataManager.Instance.LevelStaticData;
        PlayerProfile.Instance.SetXP(levels.ExpRequiredForNextLevel[0] + 10, false);

        Make<MainHUD>("hud").LevelXpTapped();
        Assert.True(modal.gameObject.activeSelf);
        Assert.Equal("2", Get<TMPro.TextMeshProUGUI>(modal, "levelLabel").text);
        Assert.Equal("10 / " + (levels.ExpRequiredForNextLevel[1] - levels.ExpRequiredForNextLevel[0]), Get<TMPro.TextMeshProUGUI>(modal, "progressBarText").text);
        var rows = Get<List<PlayerProfileXPLevelInfo>>(modal, "rows");
        Assert.Equal(levels.RewardsForLevels.Length + 1, rows.Count);
        PlayerProfileXPLevelInfo second = rows[rows.Count - 2], third = rows[rows.Count - 3];
        Assert.Equal("2", Get<TMPro.TextMeshProUGUI>(second, "levelLabel").text);
        Assert.Equal(levels.ExpRequiredForNextLevel[0].ToString(), Get<TMPro.TextMeshProUGUI>(second, "pointsNeededLabel").text);
        Assert.Equal(levels.GetHardCurrencyRewardForLevel(1) > 0, Get<GameObject>(second, "hardCurrencyRewardParent").activeSelf);
        Assert.Equal(Color.green, Get<UnityEngine.UI.Image>(second, "background").color);
        Assert.NotEqual(Color.green, Get<UnityEngine.UI.Image>(third, "background").color);
    }

    [Fact]
    public void ACurrentEnterGameMessageIsShownOnceAndConfirmingItGivesItsRewardsAndTakesNothing()
    {
        NewPlayer(server, StartingInventory(), soft: 1000, hard: 10);
        Hub(typeof(LeagueRewardsModal), typeof(ClaimDailyRewardModal));   // the menu scene the messages open in
        var messages = Make<Selrolor.FenvaLin.CustomMessageController>("messages");
        var modal = Make<CustomMessageModal>("CustomMessageModal");
        Set(messages, "customMessageModal", modal);
        var confirm = Get<UnityEngine.UI.Button>(modal, "bottomButton");
        confirm.image = confirm.gameObject.AddComponent<UnityEngine.UI.Image>();
        PlayerProfile.Instance.PlayerStateData.ConsumeTourTicket();

        messages.gameObject.SetActive(true);
        Engine.Frame();
        Assert.True(modal.gameObject.activeSelf);
        Assert.Equal(LocalizationManager.Instance.GetLocalizedString("ID_MESSAGE_TITLE_2"), Get<TMPro.TextMeshProUGUI>(modal, "titleText").text);
        Assert.Equal("2", Get<TMPro.TextMeshProUGUI>(modal, "bikepartsRewardCount").text);
        var part = Get<Selrolor.FenvaLin.BikePartItemReward>(modal, "selectedBikePartItemReward").Item;
        int parts = PlayerInventory.Instance.GetAmountOfBikeParts(part.Type, part.Level);
        confirm.onClick.Invoke();
        Assert.False(modal.gameObject.activeSelf);
        // its coins, cash and two parts in, and the tickets refilled for free
        Assert.True(Engine.RunUntil(() => PlayerInventory.Instance.SoftCurrencyAmount == 1200 && PlayerInventory.Instance.HardCurrencyAmount == 10 + 5, 3000));
        Assert.Equal(parts + 2, PlayerInventory.Instance.GetAmountOfBikeParts(part.Type, part.Level));
        Assert.True(PlayerProfile.Instance.PlayerStateData.IsTickesFull());
        Assert.False(PlayerProfile.Instance.PlayerStateData.BoughtStaminaRefill);   // not the paid refill, whose price is taken later
        Assert.Equal(new List<int> { 2 }, PlayerProfile.Instance.GetSeenCustomMessages());

        Make<Selrolor.FenvaLin.CustomMessageController>("next start").gameObject.SetActive(true);
        Engine.Frame();
        Assert.False(modal.gameObject.activeSelf);
    }
}
