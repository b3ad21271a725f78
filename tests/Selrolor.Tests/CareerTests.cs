using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using Selrolor.Belvinia;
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
        Run(new BelviniaProfileRequests().CreateProfileCoroutine(p => { }, null));
        return LoadGame();
    }

    // The start-up's loading: the static data from the spreadsheets, the profile, then the player's saved data.
    internal static PlayerProfile LoadGame()
    {
        string dir = Path.Combine(Root(), "data", "files");
        foreach (string file in Directory.GetFiles(dir, "*.json"))
            DownloadedSpreadsheetData.SaveSpreadsheet(Path.GetFileNameWithoutExtension(file), Helpers.JSONUtility.DeserializeMany(Encoding.Unicode.GetString(File.ReadAllBytes(file))).ToList());
        DownloadedSpreadsheetData.SpreadsheetsLoaded = true;
        Singleton<GameDataManager>.Instance.Load();
        bool loaded = false;
        Exception error = null;
        Singleton<PlayerProfile>.Instance.LoadPlayerProfile(() => loaded = true, e => error = e);
        Engine.RunUntil(() => loaded || error != null, 2000);
        Assert.Null(error);
        Assert.True(Engine.RunUntil(() => loaded, 2000));
        Singleton<GameDataManager>.Instance.LoadDynamicData();
        return Singleton<PlayerProfile>.Instance;
    }

    // A modal of the menu scene, its serialized texts, panels and images made, known to the ModalManager by name.
    internal static T Modal<T>(string name) where T : AbstractModalController
    {
        ModalManager manager = ModalManager.Instance ?? new GameObject("ModalManager").AddComponent<ModalManager>();
        T modal = new GameObject(name).AddComponent<T>();
        Wire(modal);
        manager.modalNames.Add(name);
        manager.modals.Add(modal);
        return modal;
    }

    static void Wire(object target)
    {
        for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.GetValue(target) != null || field.FieldType.IsAbstract) continue;
                if (field.FieldType == typeof(GameObject)) field.SetValue(target, new GameObject(field.Name));
                else if (typeof(Component).IsAssignableFrom(field.FieldType) && field.FieldType.Namespace != null)
                {
                    var holder = new GameObject(field.Name);
                    holder.transform.SetParent(new GameObject("parent").transform);
                    holder.transform.parent.SetParent(new GameObject("grandparent").transform);
                    field.SetValue(target, holder.AddComponent(field.FieldType));
                }
                else if (field.FieldType.IsSerializable && field.FieldType.IsClass && field.FieldType.Namespace == null)
                {
                    object inner = Activator.CreateInstance(field.FieldType);
                    Wire(inner);
                    field.SetValue(target, inner);
                }
            }
    }

    static string Root()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Selrolor.sln"))) dir = dir.Parent;
        return dir.FullName;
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
        var screens = new GameObject("MenuScene");
        screens.SetActive(false);
        ScreenManager.Instance = screens.AddComponent<FENVALINScreenManager>();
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
}
