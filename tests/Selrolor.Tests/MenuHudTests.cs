using System.Collections.Generic;
using System.Linq;
using FenvaLin.Player;
using Selrolor.Belvinia.Entities;
using Selrolor.FenvaLin;
using Selrolor.Social.Clans;
using Selrolor.Tests.Sdk;
using UnityEngine;
using Xunit;
using static TeamScene;

// The menu scene's hub: the top HUD's burger menu and buttons, the way back with the Escape key, the options'
// Facebook account, and the modals the hub opens, each through its handler against the server stand-in.
[Collection("Sdk")]
public class MenuHudTests
{
    readonly SdkFixture server;

    public MenuHudTests(SdkFixture server)
    {
        this.server = server;
    }

    static T Screen<T>(string name) where T : AbstractScreen
    {
        var screen = Make<T>(name);
        screen.gameObject.AddComponent<Canvas>();
        screen.gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        return screen;
    }

    // The menu scene as the last scene asked for the hub: its screens, the HUD above them.
    static FENVALINScreenManager Hub(params System.Type[] modals)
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
        FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.MAIN;
        menu.gameObject.SetActive(true);
        menu.topUI.gameObject.SetActive(true);
        Engine.RunFrames(60);
        return menu;
    }

    [Fact]
    public void TheBurgerMenuAndTheBottomButtonsLeadToTheirScreensAndTheHudFollowsLevelAndCurrency()
    {
        NewPlayer(server, StartingInventory(), soft: 900, hard: 67);
        GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey = GameDataManager.Instance.JerseysStaticDataList[0];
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
}
