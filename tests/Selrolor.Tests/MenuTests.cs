using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using FenvaLin.FileManagement;
using FenvaLin.Localization;
using FenvaLin.Localization.Enums;
using FenvaLin.ResourcesManagement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TeamScene;

// The menu: texts translated from the downloaded localization sheet, and the screen manager's way between screens and back.
public class MenuTests
{
    public MenuTests()
    {
        Engine.Reset();
        Engine.SetRoot(Path.Combine(Path.GetTempPath(), "menu-tests-" + Guid.NewGuid().ToString("N")));
    }

    static Text LocalizedLabel(string key)
    {
        var label = new GameObject(key).AddComponent<Text>();
        var localized = label.gameObject.AddComponent<LocalizedText>();
        Set(localized, "stringKey", key);
        Set(localized, "label", label);
        return label;
    }

    [Fact]
    public void ChangingTheLanguageRetranslatesTheTextsAndAMissingKeyShowsTheKey()
    {
        // the localization sheet as the start files leave it: cached on disk, one column per language
        string sheet = "[{\"id\":\"ID_HOME\",\"ENGLISH\":\"Home\",\"FRENCH\":\"Accueil\"}]";
        FileManager.Instance.SaveFile("fenvalin2016_localization", DateTime.UtcNow, Encoding.Unicode.GetBytes(sheet), 1);
        DownloadedSpreadsheetData.SpreadsheetsLoaded = true;
        var localization = Singleton<LocalizationManager>.Instance;
        localization.LoadLanguages();

        Text home = LocalizedLabel("ID_HOME");
        Text missing = LocalizedLabel("ID_NOT_IN_THE_SHEET");
        Engine.Frame();
        Assert.Equal("Home", home.text);
        Assert.Equal("ID_NOT_IN_THE_SHEET", missing.text);

        localization.ChangeLanguage(Language.FRENCH);
        DownloadedSpreadsheetData.SpreadsheetsLoaded = false;
        Assert.Equal("Accueil", home.text);
        Assert.Equal("ID_NOT_IN_THE_SHEET", missing.text);
    }

    [Fact]
    public void ScreensChangeAndGoBackToTheirCustomPreviousScreen()
    {
        AbstractScreen hub = Screen<AbstractScreen>("main_screen");
        AbstractScreen team = Screen<AbstractScreen>("team_managment");
        AbstractScreen rider = Screen<AbstractScreen>("cyclist_detail");
        rider.customPrevScreen = team;
        var manager = new GameObject("screens").AddComponent<ScreenManager>();
        manager.screenList = new[] { hub, team, rider };
        manager.interactiveElementsList = new InteractiveElement[0];
        manager.currentScreen = hub;
        // no promotion starts on leaving a screen
        Singleton<GameDataManager>.Instance.PromotionsStaticDataList = new List<Selrolor.FenvaLin.PromotionStaticData>();
        Singleton<GameDataManager>.Instance.TicketsStaticData = new List<TicketsStaticData> { new TicketsStaticData { MaxTickets = 5 } };
        Singleton<FenvaLin.Player.PlayerProfile>.Instance.PlayerStateData = new FenvaLin.Player.PlayerStateData();
        Engine.Frame();

        manager.Change(team);
        Assert.True(Engine.RunUntil(() => team.gameObject.activeSelf && !hub.gameObject.activeSelf, 300));
        manager.Change(rider);
        Assert.True(Engine.RunUntil(() => rider.gameObject.activeSelf && !team.gameObject.activeSelf, 300));
        Assert.Same(rider, manager.currentScreen);

        manager.CustomPrevScreen();
        Assert.True(Engine.RunUntil(() => team.gameObject.activeSelf && !rider.gameObject.activeSelf, 300));
        Assert.Same(team, manager.currentScreen);

        // a screen without a way back stays
        manager.CustomPrevScreen();
        Assert.Same(team, manager.currentScreen);
    }
}
