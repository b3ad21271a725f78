using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using Selrolor.Tests.Sdk;
using UnityEngine;
using Xunit;
using static Selrolor.Tests.Sdk.SdkFixture;

// Career, multi-events and the daily challenge against the server stand-in, with the static data of data/files and a
// new player's profile loaded as the start-up leaves them.
[Collection("Sdk")]
public class CareerTests
{
    readonly SdkFixture server;

    public CareerTests(SdkFixture server)
    {
        this.server = server;
        Engine.Reset();
        server.Configure();
    }

    internal static PlayerProfile NewPlayer()
    {
        var creator = new TemporaryAccountCreator(Registry.AccountRequestFactory);
        Run(creator.CreateAccount());
        Registry.SessionProvider.LoginData = new EmailPasswordLoginData(Registry.ApplicationId, creator.EmailAddress, creator.Password);
        Run(Registry.SessionProvider.CreateSession());
        Profile profile = null;
        Run(new BelviniaProfileRequests().CreateProfileCoroutine(p => profile = p, null));
        // the template's first team taken back: these tests play one of the game's teams as his, no own riders to train
        Run(Registry.InventoryRequestFactory.PrepareRemoveFromInventoryRequest(profile.Id, TeamScene.StartingInventory(), Guid.NewGuid().ToString()).Send());
        return LoadGame();
    }

    // The start-up's loading: the static data from the spreadsheets, the profile, the inventory, then the player's saved data.
    internal static PlayerProfile LoadGame()
    {
        TeamScene.LoadSpreadsheets();
        Singleton<GameDataManager>.Instance.Load();
        bool loaded = false;
        Exception error = null;
        Singleton<PlayerProfile>.Instance.LoadPlayerProfile(() => loaded = true, e => error = e);
        Engine.RunUntil(() => loaded || error != null, 2000);
        Assert.Null(error);
        Assert.True(Engine.RunUntil(() => loaded, 2000));
        bool inventory = false;
        Singleton<ItemDatabase>.Instance.LoadItemDatabase(() => Singleton<PlayerInventory>.Instance.LoadPlayerInventory(() => inventory = true, null), null);
        Wait(() => inventory);
        Singleton<GameDataManager>.Instance.LoadDynamicData();
        return Singleton<PlayerProfile>.Instance;
    }

    // The menu scene's screen manager, as far as modals are reached through it.
    internal static void MenuScene()
    {
        var scene = new GameObject("MenuScene");
        scene.SetActive(false);
        ScreenManager.Instance = scene.AddComponent<FENVALINScreenManager>();
    }

    internal static void Wait(Func<bool> done) => Assert.True(Engine.RunUntil(done, 2000));

    // A head-to-head match started, and the race it leads to: the started match's message is on the server before
    // the race ends (messages sent at once may arrive in either order, and the newest one is the match's state).
    internal static void MatchStarted(HeadToHeadRivalData rival)
    {
        Singleton<BelviniaManager>.Instance.PlayRivalStarted(rival);
        var mine = new Criteria();
        mine.SetFieldFilter(MessageFields.Destination, Singleton<PlayerProfile>.Instance.GetProfile().Id);
        Wait(() => Send(Registry.MessageRequestFactory.PrepareGetIncomingMessagesRequest(mine)).Count > 0);
    }

    // A closed modal of the menu scene, its serialized texts, panels and images made, known to the ModalManager by name.
    internal static T Modal<T>(string name) where T : AbstractModalController
    {
        ModalManager manager = ModalManager.Instance ?? new GameObject("ModalManager").AddComponent<ModalManager>();
        T modal = new GameObject(name).AddComponent<T>();
        Wire(modal, modal.transform);
        modal.gameObject.SetActive(false);
        manager.modalNames.Add(name);
        manager.modals.Add(modal);
        return modal;
    }

    internal static void Wire(object target, Transform root = null)
    {
        for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.GetValue(target) != null || field.FieldType.IsAbstract) continue;
                if (field.FieldType == typeof(GameObject))
                {
                    var child = new GameObject(field.Name);
                    child.transform.SetParent(root);
                    field.SetValue(target, child);
                }
                else if (typeof(Component).IsAssignableFrom(field.FieldType) && field.FieldType.Namespace != null)
                {
                    var holder = new GameObject(field.Name);
                    holder.transform.SetParent(new GameObject("parent").transform);
                    holder.transform.parent.SetParent(new GameObject("grandparent").transform);
                    holder.transform.parent.parent.SetParent(root);
                    field.SetValue(target, holder.AddComponent(field.FieldType));
                }
                else if (field.FieldType.IsSerializable && field.FieldType.IsClass && field.FieldType.Namespace == null)
                {
                    object inner = Activator.CreateInstance(field.FieldType);
                    Wire(inner, root);
                    field.SetValue(target, inner);
                }
            }
    }

    [Fact]
    public void AStageWonUnlocksTheNextEtapeAndTheRunComesBackFromTheProfile()
    {
        NewPlayer();
        CareerStateData career = Singleton<GameDataManager>.Instance.CareerStateData;
        career.InitInside();
        CompetitionStateData competition = career.CompetitionStateDataList[0];
        competition.InitializeWithTeam(new TeamData(Singleton<GameDataManager>.Instance.TeamsStaticDataList[0], true, false));
        EtapeData first = competition.EtapesDataList[0];
        competition.UnlockNextEtapeIfNeeded(first.StaticData.EtapeId, first.StaticData.EtapeNumber);
        bool saved = false;
        competition.SaveDynamicData(() => saved = true, true);
        Assert.True(Engine.RunUntil(() => saved, 2000));

        var login = Registry.SessionProvider.LoginData;
        Engine.Reset();
        server.Configure();
        Registry.SessionProvider.LoginData = login;
        Run(Registry.SessionProvider.CreateSession());
        LoadGame();
        Singleton<GameDataManager>.Instance.CareerStateData.InitInside();
        CompetitionStateData reloaded = Singleton<GameDataManager>.Instance.CareerStateData.CompetitionStateDataList[0];
        bool read = false;
        reloaded.LoadDynamicData(() => read = true);
        Assert.True(Engine.RunUntil(() => read, 2000));
        Assert.Equal(competition.EtapesDataList[1].StaticData.EtapeId, reloaded.CurrentEtapeId);
    }

    [Fact]
    public void AStageWonBringsTheWinnersTweetAndALostOneNone()
    {
        NewPlayer();
        MenuScene();
        CareerTweetModal modal = Modal<CareerTweetModal>("CareerTweetModal");
        Singleton<GameDataManager>.Instance.CareerStateData.InitInside();
        CompetitionStateData competition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
        competition.ClosestEnemyTeam = "RIVALS";
        competition.LastStageWasFlat = true;

        Singleton<TweetsManager>.Instance.DisplayTweetMessages();
        Assert.False(modal.IsStillOpen());

        competition.PlayerWonLastStage = true;
        Singleton<TweetsManager>.Instance.DisplayTweetMessages();
        Assert.True(modal.IsStillOpen());
    }

    [Fact]
    public void AMultiEventsScoresGoToItsJerseyLeaderboardsAndItsPastOnesAreNamedByItsDates()
    {
        string me = NewPlayer().GetProfile().Id;
        MultiEventStaticData bronze = Singleton<GameDataManager>.Instance.BronzeEventsStaticDataList[0];
        bronze.StartTime = new DateTime(2026, 12, 7);
        bronze.EndTime = ServerTime.Now.AddDays(1);
        MultiplayerStateData multiplayer = Singleton<GameDataManager>.Instance.MultiplayerStateData;
        multiplayer.StartEvent(TournamentType.BRONZE_ONLY);
        MultiEventData bronzeEvent = multiplayer.GetMultiEventData(TournamentType.BRONZE_ONLY);
        bool fetched = false;
        bronzeEvent.FetchCurrentLeaderboardsAndRanks(() => fetched = true);
        Wait(() => fetched);
        Assert.Equal(-1, bronzeEvent.GreenScore);

        bronzeEvent.SubmitZeroScores();
        Wait(() => bronzeEvent.YellowScore == 0 && bronzeEvent.GreenScore == 0 && bronzeEvent.PolkaScore == 0);
        bronzeEvent.SubmitScores(1, 5, 3);
        Wait(() => bronzeEvent.GreenScore == 5);
        List<Score> green = null;
        bronzeEvent.GetGreenScores(10, 0, scores => green = scores);
        Wait(() => green != null);
        Assert.Contains(green, score => score.ProfileId == me && score.Value == 5);

        fetched = false;
        bronzeEvent.FetchLeaderboardsFromStaticData(() => fetched = true, null);
        Wait(() => fetched);
        string log = server.Http.GetStringAsync(server.Url + "/_test/log").Result;
        Assert.Contains("/LB_BRONZE_EVENT_POLKA_2026-12-7_to_" + bronze.EndTime.Year + "-" + bronze.EndTime.Month + "-" + bronze.EndTime.Day + " ", log);
    }

    [Fact]
    public void TheDailyChallengesWinsAddUpOnItsLeaderboard()
    {
        string me = NewPlayer().GetProfile().Id;
        DailyChallengeStaticData today = Singleton<GameDataManager>.Instance.DailyChallengesStaticDataList[0];
        today.StartTime = ServerTime.Now.AddHours(-1);
        today.EndTime = ServerTime.Now.AddHours(1);
        MultiplayerStateData multiplayer = Singleton<GameDataManager>.Instance.MultiplayerStateData;
        multiplayer.StartDailyChallenge();
        DailyChallengeData challenge = multiplayer.CurrentDailyChallengeData;
        challenge.FetchCurrentLeaderboardsAndRanks(challenge.SubmitZeroScores);
        Wait(() => challenge.Score == 0);

        challenge.SubmitScores(1);
        Wait(() => challenge.Score == 1);
        challenge.SubmitScores(1);
        Wait(() => challenge.Score == 2);
        List<Score> scores = null;
        challenge.GetScores(10, 0, list => scores = list);
        Wait(() => scores != null);
        Assert.Contains(scores, score => score.ProfileId == me && score.Value == 2);
    }
}
