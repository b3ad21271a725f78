using System.Collections.Generic;
using System.Reflection;
using FenvaLin.Player;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using Selrolor.Tests.Sdk;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Selrolor.Tests
{
    // The team-name scene through its handlers, with the player loaded from the server stand-in.
    [Collection("Sdk")]
    public class MenuJobTests
    {
        readonly SdkFixture server;

        public MenuJobTests(SdkFixture fixture)
        {
            server = fixture;
            Engine.Reset();
            fixture.Configure();
            var creator = new TemporaryAccountCreator(Registry.AccountRequestFactory);
            SdkFixture.Run(creator.CreateAccount());
            Registry.SessionProvider.LoginData = new EmailPasswordLoginData(Registry.ApplicationId, creator.EmailAddress, creator.Password);
            SdkFixture.Run(Registry.SessionProvider.CreateSession());
            SdkFixture.Send(Registry.ProfileRequestFactory.PrepareCreateProfileRequest(new Profile { Name = "Me" }));
            bool loaded = false;
            PlayerProfile.Instance.LoadPlayerProfile(() => loaded = true, null);
            Assert.True(Engine.RunUntil(() => loaded, 2000));
        }

        static GameObject Child(string name) => new GameObject(name);

        static LoginScreen Login()
        {
            var root = new GameObject("login");
            root.SetActive(false);
            var login = root.AddComponent<LoginScreen>();
            foreach (var name in new[] { "TeamNameScreen", "FacebookScreen", "Loading", "MergePopup", "NoAccountPopup", "FacebookAnchor", "TypeNameLabel", "GreenTick", "RedTick" })
                typeof(LoginScreen).GetField(name).SetValue(login, Child(name));
            login.ConfirmButton = Child("confirm").AddComponent<Button>();
            login.ConfirmButton.image = login.ConfirmButton.gameObject.AddComponent<Image>();
            login.InputField = Child("input").AddComponent<InputField>();
            login.InputField.image = login.InputField.gameObject.AddComponent<Image>();
            login.InputFieldText = Child("text").AddComponent<Text>();
            root.SetActive(true);
            return login;
        }

        void Type(LoginScreen login, string name)
        {
            login.InputField.text = name;
            login.ValidateTeamName();
            Assert.True(Engine.RunUntil(() => !login.Loading.activeSelf, 2000));
        }

        [Fact]
        public void TheDefaultTeamNameIsReadableAndANameIsCheckedForUniquenessAndConfirmingSavesItAndReloadsTheStartScene()
        {
            SdkFixture.Send(Registry.ProfileRequestFactory.PrepareCreateProfileRequest(new Profile { Name = "TAKEN", AccountId = "other",
                Properties = new Dictionary<string, object> { { "UniqueTeamName", "TAKEN" } } }));
            TeamScene.LoadSpreadsheets();
            global::FenvaLin.Localization.LocalizationManager.Instance.LoadLanguages();
            LoginScreen login = Login();
            Assert.True(Engine.RunUntil(() => !login.Loading.activeSelf, 2000));
            Assert.True(login.GreenTick.activeSelf);   // the default name is free
            Assert.Equal("TEAM " + PlayerProfile.Instance.GetProfile().Id.Substring(8).ToUpper(), login.InputField.text);

            Type(login, "");
            Assert.False(login.GreenTick.activeSelf || login.RedTick.activeSelf || login.ConfirmButton.interactable);
            Type(login, "taken");
            Assert.True(login.RedTick.activeSelf);
            Assert.False(login.ConfirmButton.interactable);
            Type(login, "free riders");
            Assert.True(login.GreenTick.activeSelf && login.ConfirmButton.interactable);
            Assert.Equal("FREE RIDERS", login.InputField.text);

            SceneManager.LoadedScenes.Clear();
            login.ContinueWithoutFacebookScreen();
            Assert.True(Engine.RunUntil(() => SceneManager.LoadedScenes.Contains("StartScene"), 2000));
            Assert.Equal(FENVALINScreenManager.ScreenToRedirectType.MAIN, FENVALINScreenManager.SCREEN_TO_REDIRECT);
            string id = PlayerProfile.Instance.GetProfile().Id;
            Engine.Frame();   // the reload clears the scene
            server.Configure();
            var saved = SdkFixture.Send(Registry.ProfileRequestFactory.PrepareGetProfileRequest(id));
            Assert.Equal("FREE RIDERS", saved.Properties["UniqueTeamName"]);
            Assert.Equal("FREE RIDERS", saved.Name);
        }
    

        [Fact]
        public void TheMenuOpensOnTheScreenTheLastSceneAskedFor()
        {
            new GameObject("modals").AddComponent<ModalManager>();
            var root = new GameObject("menu");
            root.SetActive(false);
            var menu = root.AddComponent<FENVALINScreenManager>();
            menu.MainScreen = new GameObject("main_screen").AddComponent<MainScreen>();
            menu.LeaguesScreen = new GameObject("leagues").AddComponent<AbstractScreen>();
            menu.screenList = new AbstractScreen[] { menu.MainScreen, menu.LeaguesScreen };
            menu.TutorialController = new GameObject("tutorial").AddComponent<TutorialController>();
            menu.TutorialController.ListTutorial = new List<AbstractOutgameTutorialScenario>();
            menu.TutorialController.TutorialResultsPopup = new GameObject("results").AddComponent<TutorialResultsPopup>();
            Singleton<GameDataManager>.Instance.TicketsStaticData = new List<TicketsStaticData> { new TicketsStaticData { MaxTickets = 5 } };
            PlayerProfile.Instance.PlayerStateData = new PlayerStateData();
            FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.HEAD_TO_HEAD;

            root.SetActive(true);
            Assert.Same(menu.LeaguesScreen, menu.currentScreen);
        }
    

        static SliderButton Slider(string name)
        {
            var slider = new GameObject(name).AddComponent<SliderButton>();
            slider.button = slider.gameObject.AddComponent<Button>();
            slider.button.image = slider.gameObject.AddComponent<Image>();
            return slider;
        }

        [Fact]
        public void OptionsTogglesKeepSoundAndMusicInPlayerPrefs()
        {
            Singleton<GameDataManager>.Instance.TicketsStaticData = new List<TicketsStaticData> { new TicketsStaticData { MaxTickets = 5 } };
            PlayerProfile.Instance.PlayerStateData = new PlayerStateData();
            PlayerPrefs.SetInt("SOUND_ON", 1);
            PlayerPrefs.SetInt("MUSIC_ON", 1);
            var root = new GameObject("options");
            root.SetActive(false);
            var options = root.AddComponent<OptionsScreen>();
            options.ButtonSFX = Slider("sfx");
            options.ButtonMusic = Slider("music");
            options.ButtonNotifications = Slider("notifications");
            options.ButtonLogin = new GameObject("login").AddComponent<Button>();
            options.ButtonLogOut = new GameObject("logout").AddComponent<Button>();
            typeof(OptionsScreen).GetField("teamName", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(options, new GameObject("name").AddComponent<TMPro.TextMeshProUGUI>());
            typeof(OptionsScreen).GetField("changeTeamNameDisabledState", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(options, new GameObject("disabled"));
            root.SetActive(true);

            options.ButtonSFX.button.onClick.Invoke();
            Assert.Equal(0, PlayerPrefs.GetInt("SOUND_ON"));
            Assert.Equal(1, PlayerPrefs.GetInt("MUSIC_ON"));
            options.ButtonMusic.button.onClick.Invoke();
            Assert.Equal(0, PlayerPrefs.GetInt("MUSIC_ON"));
            options.ButtonSFX.button.onClick.Invoke();
            Assert.Equal(1, PlayerPrefs.GetInt("SOUND_ON"));
        }
    }
}
