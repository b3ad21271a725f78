using System.Globalization;
using System.Linq;
using FenvaLin.Player;
using Selrolor.FenvaLin;
using Selrolor.Tests.Sdk;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TeamScene;

// What the hub starts as it opens, the menu scene's objects against the server stand-in: the pack event's window (the
// event offered, launched, its race's results, its pack claimed), the new pack event popup, a played head-to-head
// match's result popup, a survey in its window.
[Collection("Sdk")]
public class MenuHubTests
{
    readonly SdkFixture server;

    public MenuHubTests(SdkFixture server)
    {
        this.server = server;
    }

    // the menu scene showing the hub: the modals its opening may show, the shop's packs page that gives a won pack, and
    // the pack event's window with its screens' prefabs and places
    static PackEventController Hub()
    {
        FENVALINScreenManager menu = CareerScreenTests.HubScene(typeof(ResultPopup), typeof(SurveyQuestionModal), typeof(NewEventStartedInfoModal), typeof(PackOpenModalController));
        ShopScreen shop = Make<ShopScreen>("ShopScreen");
        menu.ShopScreen = shop;
        var packs = new GameObject("packs");
        packs.SetActive(false);
        packs.AddComponent<PacksController>();
        shop.pageView.contentList.Add(new PageView.PageContent { label = "packs", container = packs.AddComponent<RectTransform>() });
        var window = new GameObject("PackEventWindow").AddComponent<RectTransform>();
        PackEventController pack = Make<PackEventController>("PackEventController", window.transform);
        var results = Get<PackEventResultsScreen>(pack, "resultsScreen");
        Set(results, "packsViewPrefab", Make<PackEventPacksView>("PacksView").gameObject);
        Set(results, "rankingRowPrefab", Make<PackEventResultsRankingRow>("RankingRow").gameObject);
        Set(results, "rankingRowsInstantiationParent", new GameObject("rows").transform);
        Set(Get<PackEventStartScreen>(pack, "startScreen"), "packsViewPrefab", Make<PackEventPacksView>("PacksView").gameObject);
        menu.MainScreen.DraggedPanel.contents.Add(window);
        pack.gameObject.SetActive(true);
        Engine.Frame();   // the hub opens
        return pack;
    }

    [Fact]
    public void ThePackEventIsOfferedPlayedItsResultsShownAndItsPackClaimedOnce()
    {
        NewPlayer(server, StartingInventory());
        MultiplayerStateData multiplayer = GameDataManager.Instance.MultiplayerStateData;
        PackEventController pack = Hub();
        PackEventData data = multiplayer.CurrentPackEventData;
        Assert.Equal("2", data.StaticData.EventID);   // the one running today
        Assert.True(ModalManager.Instance.GetModal<NewEventStartedInfoModal>("NewEventStartedInfoModal").IsStillOpen());
        var start = Get<PackEventStartScreen>(pack, "startScreen");
        Assert.True(start.gameObject.activeSelf && !Get<PackEventRewardsScreen>(pack, "rewardsScreen").gameObject.activeSelf);
        Assert.Equal(data.StaticData.EventNameLocalized, Get<TextMeshProUGUI>(start, "eventNameLabel").text);
        var button = Get<MainHubMultiplayerButton>(((FENVALINScreenManager)ScreenManager.Instance).MainScreen, "multiplayerButton");
        Assert.True(Engine.RunUntil(() => Get<bool>(button, "isShowingPackEventContent"), 2000));
        Assert.Equal(data.StaticData.EventNameShortLocalized, Get<TextMeshProUGUI>(button, "eventNameLabel").text);

        int tickets = GameDataManager.Instance.PlayerStateData.TourTickets;
        start.StartButtonTapped();
        SceneManager.LoadedScenes.Clear();
        start.LetsButtonTapped();
        Assert.Equal(new[] { "Gameplay" }, SceneManager.LoadedScenes);
        Assert.True(multiplayer.IsPlayingPackEvent);
        Assert.Equal(tickets - 1, GameDataManager.Instance.PlayerStateData.TourTickets);
        Engine.Frame();

        // the race's end as the multiplayer handler records it: the player's team first (50 points, 60 sprint and 40
        // mountain points worth 30 and 20 more), a rival's fourth
        string me = "PACK " + System.Guid.NewGuid().ToString("N").Substring(0, 6);
        Wait((ok, fail) => PlayerProfile.Instance.SetUniqueTeamName(false, me, unique => ok()));
        data.AchievedScore(1, 60, 40);
        data.LastRaceTeams.AddRange(new[] { me, "RIVALS" });
        data.LastRaceTeamsPositions.AddRange(new[] { 1, 4 });
        pack = Hub();
        Assert.False(ModalManager.Instance.GetModal<NewEventStartedInfoModal>("NewEventStartedInfoModal").IsStillOpen());
        var results = Get<PackEventResultsScreen>(pack, "resultsScreen");
        Assert.True(results.gameObject.activeSelf);
        var rows = Get<Transform>(results, "rankingRowsInstantiationParent").GetComponentsInChildren<PackEventResultsRankingRow>(true);
        Assert.Equal(new[] { me + " 1 50", "RIVALS 4 20" }, rows.Select(r => Get<TextMeshProUGUI>(r, "name").text + " " + Get<TextMeshProUGUI>(r, "rank").text + " " + Get<TextMeshProUGUI>(r, "points").text));
        Assert.True(Get<Image>(rows[0], "highlight").gameObject.activeSelf);
        pack.ContinueFromResultsTapped();
        Assert.False(results.gameObject.activeSelf);

        // the event ended 15 minutes ago: its 100 points won the first pack
        data.StaticData.EndTime = ServerTime.Now.AddMinutes(-15);
        SceneManager.LoadScene("MainMenu");
        Engine.Frame();
        pack = Hub();
        var rewards = Get<PackEventRewardsScreen>(pack, "rewardsScreen");
        Assert.True(rewards.gameObject.activeSelf && !Get<PackEventStartScreen>(pack, "startScreen").gameObject.activeSelf);
        int soft = PlayerInventory.Instance.SoftCurrencyAmount;
        rewards.ClaimRewards();
        rewards.ClaimRewards();
        var opened = ModalManager.Instance.GetModal<PackOpenModalController>("PackOpenModal");
        Assert.True(Engine.RunUntil(opened.IsStillOpen, 2000));
        opened.onConfirm();
        Assert.Null(multiplayer.CurrentPackEventData);
        Assert.Contains("MainMenu", SceneManager.LoadedScenes);   // no other event runs: the menu anew, with none
        Engine.Frame();
        SceneManager.LoadedScenes.Clear();
        Hub();
        Engine.RunFrames(30);
        Assert.Empty(SceneManager.LoadedScenes);   // no event to set up: the menu stays
        Wait((ok, fail) => PlayerInventory.Instance.LoadPlayerInventory(ok, fail));
        Assert.InRange(PlayerInventory.Instance.SoftCurrencyAmount - soft, 100, 300);   // the pack's coins, once
        Assert.Null(multiplayer.CurrentPackEventData);
    }

    // a rival player in the first league, then a new player who finds him and starts a match against him
    HeadToHeadRivalData MatchStartedAgainstARival()
    {
        NewPlayer(server, StartingInventory());   // the rival, in the first league
        PlayerProfile.Instance.SetLeagueInternalName("bronze");
        Wait((ok, fail) => PlayerProfile.Instance.SetUniqueTeamName(false, "RIVAL " + System.Guid.NewGuid().ToString("N").Substring(0, 6), unique => ok()));
        NewPlayer(server, StartingInventory());
        HeadToHeadRivalData rival = null;
        BelviniaManager.Instance.SelectNewRival(r => rival = r, "bronze");
        Assert.True(Engine.RunUntil(() => rival != null, 2000));
        GameDataManager.Instance.MultiplayerStateData.SetSelectedTeam(0);   // the team the match is played with
        CareerTests.MatchStarted(rival);
        return rival;
    }

    // the hub opened: the ended match's result popup opens
    static ResultPopup ResultPopupAtTheHub()
    {
        Hub();
        var popup = ModalManager.Instance.GetModal<ResultPopup>("ResultPopupModal");
        Assert.True(Engine.RunUntil(popup.IsStillOpen, 2000));
        return popup;
    }

    [Fact]
    public void APlayedHeadToHeadMatchsResultPopupGivesItsFansAndRewardOnce()
    {
        HeadToHeadRivalData rival = MatchStartedAgainstARival();
        BelviniaManager.Instance.PlayRivalFinished(rival, true);   // the race's end: won
        int soft = PlayerInventory.Instance.SoftCurrencyAmount;

        ResultPopup popup = ResultPopupAtTheHub();
        BelviniaLeagueStaticData league = HeadToHeadLeaguesScreen.GetPlayerLeagueStaticData();
        Assert.Equal(league.HeadToHeadMatchFansReward, Get<int>(popup, "fansAmountToGiveOrDecrease"));
        popup.CustomClose();
        Assert.True(Engine.RunUntil(() => !popup.IsStillOpen(), 2000));
        Assert.Equal(200 + league.HeadToHeadMatchFansReward, PlayerProfile.Instance.GetLeagueScore());
        Assert.Equal(soft + league.HeadToHeadMatchSoftReward, PlayerInventory.Instance.SoftCurrencyAmount);

        // the match's state sent as seen, the matches fetched again: no popup again
        Assert.True(Engine.RunUntil(() => BelviniaManager.Instance.AllHeadToHeadDataInitialized(), 2000));
        Engine.RunFrames(90);
        Assert.False(popup.IsStillOpen());
        Assert.Equal(200 + league.HeadToHeadMatchFansReward, PlayerProfile.Instance.GetLeagueScore());

        // the player's fans rated out of the first league, whose group the other tests' new players lead with a few
        PlayerProfile.Instance.SetLeagueScore(5000, false);
        Wait((ok, fail) => PlayerProfile.Instance.UpdateProfile(ok));
    }

    // a won match whose coins, fans and XP the server refuses to save: Continue still closes the popup, the coins not given
    [Fact]
    public void AWonHeadToHeadMatchsResultPopupClosesWhenItsRewardsCannotBeSaved()
    {
        HeadToHeadRivalData rival = MatchStartedAgainstARival();
        BelviniaManager.Instance.PlayRivalFinished(rival, true);   // the race's end: won
        int soft = PlayerInventory.Instance.SoftCurrencyAmount;

        ResultPopup popup = ResultPopupAtTheHub();
        server.Fault("{\"path\":\"/inventories/\",\"method\":\"POST\",\"status\":400,\"count\":1}");   // the add of its coins refused,
        server.Fault("{\"path\":\"/leagues/\",\"method\":\"POST\",\"status\":400,\"count\":1}");   // its fans' score,
        server.Fault("{\"path\":\"/profiles\",\"method\":\"PUT\",\"status\":400,\"count\":1}");   // and its XP's save
        popup.CustomClose();
        Assert.True(Engine.RunUntil(() => !popup.IsStillOpen(), 2000));
        Assert.Equal(soft, PlayerInventory.Instance.SoftCurrencyAmount);
        PlayerProfile.Instance.SetLeagueScore(5000, false);   // out of the first league, as above
        Wait((ok, fail) => PlayerProfile.Instance.UpdateProfile(ok));
    }

    [Fact]
    public void ALostHeadToHeadMatchsResultPopupOpensAfterALaunchAndTakesTheFansNoLowerThan200()
    {
        HeadToHeadRivalData rival = MatchStartedAgainstARival();
        int stake = BelviniaHeadToHeadManager.GetFansAtStakeInHeadToHeadMatchInLeague("bronze");
        PlayerProfile.Instance.SetLeagueScore(200 + stake / 2, false);   // less than the stake above 200
        BelviniaManager.Instance.PlayRivalFinished(rival, false);   // the race's end: lost
        PlayerProfile.Instance.LoadMultiplayerStateData(false);   // the app launched again: no team selected

        ResultPopup popup = ResultPopupAtTheHub();
        Assert.Equal(-(stake / 2), Get<int>(popup, "fansAmountToGiveOrDecrease"));
        popup.CustomClose();
        Assert.True(Engine.RunUntil(() => !popup.IsStillOpen(), 2000));
        Assert.Equal(200, PlayerProfile.Instance.GetLeagueScore());
    }

    [Fact]
    public void AHeadToHeadMatchWhoseEndCouldNotBeSentStillHasItsResultPopupAtTheHub()
    {
        HeadToHeadRivalData rival = MatchStartedAgainstARival();
        server.Fault("{\"path\":\"/messages\",\"method\":\"POST\",\"status\":400,\"count\":2}");
        BelviniaManager.Instance.PlayRivalFinished(rival, false);   // the race's end, lost, sent neither to the rival nor to the player

        ResultPopup popup = ResultPopupAtTheHub();   // the matches fetched again, the unended one counted lost
        Assert.Equal(rival.Name, Get<TextMeshProUGUI>(popup, "rivalNameLabel").text);
    }

    // the match's state written on a device in Thai (Buddhist years, day first) and read on one in US English: its
    // result popup opens with the turn and expiry dates as they were written
    [Fact]
    public void AHeadToHeadMatchWrittenInOneCultureIsReadInAnother()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            HeadToHeadRivalData rival = MatchStartedAgainstARival();
            BelviniaManager.Instance.PlayRivalFinished(rival, false);   // the race's end: lost

            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            ResultPopup popup = ResultPopupAtTheHub();
            Assert.Equal(rival.Name, Get<TextMeshProUGUI>(popup, "rivalNameLabel").text);
            HeadToHeadMatchData match = Get<HeadToHeadRivalData>(popup, "rivalReference").MatchData;
            System.DateTime now = ServerTime.Now;
            Assert.InRange(match.LastTurnDate, now.AddDays(-1), now);
            Assert.InRange(match.ExpirationDate, now, now.AddHours(GameDataManager.Instance.HeadToHeadStaticData.ExpirationTime));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void ASurveyInItsWindowIsOfferedAsTheHubOpensUntilItIsFilled()
    {
        NewPlayer(server, StartingInventory());
        Hub();
        var question = ModalManager.Instance.GetModal<SurveyQuestionModal>("SurveyQuestionModal");
        Assert.True(question.IsStillOpen());
        Assert.Same(GameDataManager.Instance.Surveys[1], Get<SurveyStaticData>(question, "surveyData"));   // not the first, whose window has passed
        question.CustomCancel();   // not to be asked again: counted as filled

        SceneManager.LoadScene("MainMenu");
        Engine.Frame();
        Hub();
        Assert.False(ModalManager.Instance.GetModal<SurveyQuestionModal>("SurveyQuestionModal").IsStillOpen());
    }
}
