using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using Belvinia;
using FenvaLin.Player;
using Selrolor.Belvinia.Services;
using Selrolor.Tests.Sdk;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Selrolor.Tests
{
    // The start-up job: the start scene as host/ makes it, run against the server stand-in until it asks for the next scene.
    [Collection("Sdk")]
    public class StartupTests : System.IDisposable
    {
        readonly SdkFixture server;
        readonly string device = Path.Combine(Path.GetTempPath(), "startup-" + System.Guid.NewGuid().ToString("N"));

        public StartupTests(SdkFixture server)
        {
            this.server = server;
            server.Http.DeleteAsync(server.Url + "/_test/faults").Wait();
            StubsNet.HostMap.Set("platform.example", server.Url); // other fixtures point it at their servers
        }

        public void Dispose() => EndLaunch();

        // Work a launch left running ends (the server time's synchronization), then its objects go
        static void EndLaunch()
        {
            Engine.RunUntil(() => ServerTime.IsUpdated, 300);
            Engine.Reset();
            // the store connection is kept for the process's life; the next test is another process
            foreach (string store in new[] { "m_StoreController", "m_StoreExtensionProvider" })
                typeof(global::FenvaLin.Shop.IAPManager).GetField(store, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        // A request to the server with a session of a new account
        void Send(HttpRequestMessage request)
        {
            var account = JsonNode.Parse(server.Http.PostAsync(server.Url + "/accounts/tmp", null).Result.Content.ReadAsStringAsync().Result);
            var login = new StringContent(new JsonObject { ["email"] = (string)account["email"], ["password"] = (string)account["password"] }.ToJsonString(), Encoding.UTF8, "application/json");
            var session = JsonNode.Parse(server.Http.PostAsync(server.Url + "/sessions", login).Result.Content.ReadAsStringAsync().Result);
            request.Headers.TryAddWithoutValidation("Authorization", (string)session["id"]);
            server.Http.SendAsync(request).Result.EnsureSuccessStatusCode();
        }

        // A launch of the app on a device: a new process's statics, the device's folder
        internal static void NewProcess(string device)
        {
            EndLaunch();
            Engine.SetRoot(device);
            typeof(BelviniaControllerAttacher).GetField("belviniaControllerInstantiated", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            global::Belvinia.Services.SessionsService.Instance.CurrentSession = null;
            global::FenvaLin.ResourcesManagement.DownloadedSpreadsheetData.SpreadsheetsLoaded = false;
            global::FenvaLin.ResourcesManagement.DownloadedEncogData.NeuralNetworksLoaded = false;
            BelviniaManager.ResourcesInitializer = null;
            typeof(ServerTime).GetField("offset", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, System.TimeSpan.Zero); // no server clock offset known yet
            ServerTime.InvalidateServerTime();
            typeof(FENVALINScreenManager).GetField("GAME_LAUNCH_CHECKED", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }

        StartScene Start(int frames)
        {
            NewProcess(device);
            StartScene scene = StartScene.Create();
            Engine.RunUntil(() => SceneManager.LoadedScenes.Count > 0 || Application.QuitRequested, frames);
            return scene;
        }

        [Fact]
        public void FirstLaunchLoadsEverythingAndAsksForTheMainMenuTheNextReusesTheAccount()
        {
            NewProcess(device);
            Assert.Equal("MainMenu", Program.Run(0));
            string account = Registry.SessionProvider.Session.AccountId;
            string profile = PlayerProfile.Instance.GetProfile().Id;
            Assert.Equal(account, PlayerProfile.Instance.GetProfile().AccountId);
            Assert.NotNull(PlayerInventory.Instance.GetInventory());
            Assert.NotEmpty(GameDataManager.Instance.CyclistsStaticDataList);
            Assert.True(BelviniaManager.ResourcesInitializer.IsSuccessful); // items and settings came through GAME_INITIALIZATION

            // the template's first team: his riders in team 1, saved after its first stage, in the menu scene
            Engine.Frame();
            int[] team = GameDataManager.Instance.PlayerStateData.TeamDataList[0].GetCyclistIdsArray();
            Assert.Equal(6, PlayerInventory.Instance.BoughtCyclistsIds.Count);
            Assert.Equal(5, team.Intersect(PlayerInventory.Instance.BoughtCyclistsIds).Count());
            TeamScene.Wait((ok, fail) => PlayerProfile.Instance.SavePlayerStateData(ok, true, () => fail(new Exception("not saved"))));

            // the next launch logs in to the same account and finds the same profile and team
            NewProcess(device);
            StartScene.Create();
            Assert.True(Engine.RunUntil(() => PlayerProfile.Instance.GetProfile() != null, 36000));
            Assert.Equal(account, Registry.SessionProvider.Session.AccountId);
            Assert.Equal(profile, PlayerProfile.Instance.GetProfile().Id);
            Assert.True(Engine.RunUntil(() => SceneManager.LoadedScenes.Count > 0, 36000));
            Assert.Equal(new[] { "MainMenu" }, SceneManager.LoadedScenes);
            Assert.Equal(team, GameDataManager.Instance.PlayerStateData.TeamDataList[0].GetCyclistIdsArray());
        }

        [Fact]
        public void TheMenuLoadEndsTheStartSceneButWhatItsCodeKeepsAndFiveMinutesLaterNothingIsDeletedOrReloaded()
        {
            StartScene scene = Start(36000);
            var login = scene.Loader.loginSceneLoader;
            var menu = scene.Loader.mainMenuSceneLoader;
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 30));
            Assert.True(scene.Loader == null && scene.Attacher == null && scene.Modals == null && login == null);
            Assert.True(menu != null && UnityEngine.Object.FindObjectOfType<BelviniaSDK>() != null && UnityEngine.Object.FindObjectOfType<Controller>() != null);

            Engine.RunFrames(9000);
            Assert.Equal(new[] { "MainMenu" }, SceneManager.LoadedScenes);
            Assert.True(global::FenvaLin.FileManagement.FileManager.Instance.FileExists("fenvalin2016_static_teams"));
        }

        // the first file is refused: the loading stops, and 40 s later its watchdog asks for the start scene again
        [Fact]
        public void ARefusedStartFileRestartsTheLoadingAndTheHostReachesTheMainMenu()
        {
            server.Fault("{\"path\":\"/files/fenvalin2017_static_start_files\",\"count\":1}");
            NewProcess(device);
            Assert.Equal("MainMenu", Program.Run(1));
            Assert.True(Time.time >= 40);
        }

        // the connection lost once in the downloads: the start scene the watchdog loads anew retries them to the end
        [Fact]
        public void AConnectionLostOnceInTheDownloadsIsOverInOneRestartOfTheStartScene()
        {
            server.Fault("{\"path\":\"/files/fenvalin2016_static_jerseys\",\"status\":0,\"count\":1}");
            NewProcess(device);
            Assert.Equal("MainMenu", Program.Run(1));
            Assert.InRange(Time.time, 40, 60);
        }

        [Fact]
        public void ALostConnectionAtLoginIsRetriedUntilTheAccountIsMade()
        {
            server.Fault("{\"path\":\"/accounts/tmp\",\"status\":0,\"count\":6}");
            Start(36000);
            Assert.Equal(new[] { "MainMenu" }, SceneManager.LoadedScenes);
            Assert.NotNull(Registry.SessionProvider.Session);
        }

        // GAME_MAINTENANCE_INFO as the server hands it out, changed for one test
        void Maintenance(string start, string end, string android)
        {
            var data = new JsonObject { ["maintenance_start"] = start, ["maintenance_end"] = end, ["android"] = android, ["ios"] = android };
            var resource = new JsonObject { ["id"] = "GAME_MAINTENANCE_INFO", ["content"] = new JsonObject { ["type"] = "JSON", ["data"] = data } };
            Send(new HttpRequestMessage(HttpMethod.Put, server.Url + "/resources") { Content = new StringContent(resource.ToJsonString(), Encoding.UTF8, "application/json") });
        }

        [Fact]
        public void AMaintenanceWindowOrARequiredUpdateShowsItsPopupWithItsMinutesInsteadOfTheGame()
        {
            try
            {
                Maintenance(System.DateTime.UtcNow.AddMinutes(-10).ToString("o"), System.DateTime.UtcNow.AddMinutes(20).ToString("o"), "2.3.3");
                StartScene scene = Start(300);
                var maintenance = scene.Modals.GetModal<AbstractModalController>("MaintenancePopupModal");
                Assert.True(Engine.RunUntil(() => maintenance.gameObject.activeSelf, 3000));
                Assert.False(scene.Loader.gameObject.activeSelf);
                Engine.Frame(); // the modal shows the body text set for it as it starts
                Assert.Matches(@"^The game is under maintenance\. It will be back in 2[01] minutes\.$", maintenance.bodyTextMesh.text);

                Maintenance("2020-01-01T00:00:00Z", "2020-01-01T02:00:00Z", "2.4.0");
                scene = Start(300);
                var update = scene.Modals.GetModal<AbstractModalController>("UpdateRequiredPopupModal");
                Assert.True(Engine.RunUntil(() => update.gameObject.activeSelf, 3000));
                Assert.False(scene.Loader.gameObject.activeSelf);
                update.onConfirm();
                Assert.Equal(new[] { Globals.RATE_APP_LINK }, Application.OpenedURLs);
                Assert.True(Application.QuitRequested);
            }
            finally
            {
                Maintenance("2020-01-01T00:00:00Z", "2020-01-01T02:00:00Z", "2.3.3");
            }
        }

        [Fact]
        public void ALostConnectionInTheDownloadsShowsItsPopupAndFortySecondsWithoutProgressRestartWithClearedCache()
        {
            server.Fault("{\"path\":\"/files/fenvalin2016_static_jerseys\",\"status\":0,\"count\":6}");
            StartScene scene = Start(36000);
            Assert.True(scene.Loader.NoInternetPopup.activeSelf);
            Assert.Equal(new[] { "StartScene" }, SceneManager.LoadedScenes);
            Assert.True(Time.time >= 40);
            Assert.False(global::FenvaLin.FileManagement.FileManager.Instance.FileExists("fenvalin2017_static_start_files"));
        }
    }
}
