using System.Collections;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Services;
using UnityEngine;
using Xunit;

namespace Selrolor.Tests.Sdk
{
    // Starts the server stand-in (stubs/BelviniaServer) on a free loopback port for the SDK tests, and points the
    // SDK's own address (https://platform.example) at it through the host map.
    public sealed class SdkFixture : System.IDisposable
    {
        readonly Process server;
        public readonly string Url;
        public readonly HttpClient Http = new HttpClient();
        string email, password;
        // the run's device: PlayerPrefs and saved files of an earlier run (or of a run beside it) are not read
        readonly string device = Path.Combine(Path.GetTempPath(), "sdk-tests", System.Guid.NewGuid().ToString("N"));

        public SdkFixture()
        {
            string root = Root();
            server = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Path.Combine(root, "stubs/BelviniaServer/bin/Debug/net10.0/BelviniaServer.dll"),
                    "--urls", "http://127.0.0.1:0", "--data", Path.Combine(root, "data"), "--public-url", "https://platform.example" },
                RedirectStandardOutput = true,
                UseShellExecute = false,
            });
            string line;
            while ((line = server.StandardOutput.ReadLine()) != null && !line.StartsWith("BelviniaServer ready on ")) { }
            Url = line.Substring("BelviniaServer ready on ".Length).Split(' ', ',')[0];
            server.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
            StubsNet.HostMap.Set("platform.example", Url);
        }

        internal static string Root()
        {
            var dir = new DirectoryInfo(System.AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Selrolor.sln"))) dir = dir.Parent;
            return dir.FullName;
        }

        // Registry set up as the game's BelviniaSDK prefab does it, logged in with a temporary account.
        public void Configure()
        {
            Engine.SetRoot(device);
            // a launch: no spreadsheets read yet (the start's files loading reads them; an earlier test's stay in memory)
            global::FenvaLin.ResourcesManagement.DownloadedSpreadsheetData.SpreadsheetsLoaded = false;
            // nor the progress callbacks an earlier test's menu set (InitializePopups) on its now destroyed modals
            global::FenvaLin.Player.PlayerProgress.OnSynchronizingCallback = null;
            global::FenvaLin.Player.PlayerProgress.SynchronizationCompleteCallback = null;
            // nor the player state the profile singleton kept from an earlier test (its auto-save would write it into this player's profile)
            global::FenvaLin.Player.PlayerProfile.Instance.PlayerStateData = null;
            new GameObject("BelviniaSDK").AddComponent<BelviniaSDK>();
            Http.DeleteAsync(Url + "/_test/faults").Wait();
            if (email == null)
            {
                var creator = new TemporaryAccountCreator(Registry.AccountRequestFactory);
                Run(creator.CreateAccount());
                email = creator.EmailAddress;
                password = creator.Password;
            }
            Registry.SessionProvider.LoginData = new EmailPasswordLoginData(Registry.ApplicationId, email, password);
        }

        public void Fault(string json) =>
            Http.PostAsync(Url + "/_test/faults", new StringContent(json, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();

        public void Post(string path) => Http.PostAsync(Url + path, null).Result.EnsureSuccessStatusCode();

        public class Runner : MonoBehaviour { }

        // Runs a coroutine through the engine's player loop until it ends.
        public static void Run(IEnumerator routine)
        {
            bool done = false;
            new GameObject("runner").AddComponent<Runner>().StartCoroutine(Then(routine, () => done = true));
            Assert.True(Engine.RunUntil(() => done, 20000), "coroutine did not end");
        }

        static IEnumerator Then(IEnumerator routine, System.Action after)
        {
            yield return routine;
            after();
        }

        public static T Send<T>(IRequest<T> request)
        {
            Run(request.Send());
            return request.Result;
        }

        public void Dispose()
        {
            if (!server.HasExited) server.Kill();
            server.Dispose();
        }
    }

    [CollectionDefinition("Sdk")]
    public class SdkCollection : ICollectionFixture<SdkFixture> { }
}
