using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using UnityEngine;
using Xunit;

// The player's data on the game server: the account's profile (made from the template on a first launch, found again
// on the next), the relations keeping the cyclists' data, the team-name check; run through the player loop against
// the server stand-in.
public class PlayerLoadingTests : IClassFixture<PlayerLoadingTests.Server>
{
    public class Server : IDisposable
    {
        readonly Process process;
        public readonly string Url;

        public Server()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Selrolor.sln"))) root = Path.GetDirectoryName(root);
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (string arg in new[] { Path.Combine(root, "stubs/BelviniaServer/bin/Debug/net10.0/BelviniaServer.dll"),
                "--urls", "http://127.0.0.1:0", "--data", Path.Combine(root, "data") })
                start.ArgumentList.Add(arg);
            process = Process.Start(start);
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("BelviniaServer ready on ")) { }
            Url = line.Substring("BelviniaServer ready on ".Length).Split(' ')[0];
            StubsNet.HostMap.Set("platform.example", Url);
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    readonly Server server;

    public PlayerLoadingTests(Server server)
    {
        this.server = server;
        using (var http = new HttpClient()) http.DeleteAsync(server.Url + "/_test/faults").Wait();
        Engine.Reset();
        Engine.SetRoot(Path.Combine(Path.GetTempPath(), "player-tests-" + Guid.NewGuid().ToString("N")));
        new GameObject("BelviniaSDK").AddComponent<BelviniaSDK>();
    }

    // A new guest account logged in, as the account loading leaves it.
    static void LogInNewAccount()
    {
        var creator = new TemporaryAccountCreator(Registry.AccountRequestFactory);
        Run(creator.CreateAccount());
        Assert.Null(creator.Error);
        ((SessionProvider)Registry.SessionProvider).LoginData = new EmailPasswordLoginData(Registry.ApplicationId, creator.EmailAddress, creator.Password);
        Run(Registry.SessionProvider.CreateSession());
    }

    static void Run(IEnumerator coroutine)
    {
        bool done = false;
        Coroutiner.StartCoroutine(Then(coroutine, () => done = true));
        RunFrames(() => done);
    }

    static IEnumerator Then(IEnumerator coroutine, Action after)
    {
        yield return coroutine;
        after();
    }

    static T Await<T>(Action<Action<T>> call)
    {
        bool done = false;
        T result = default(T);
        call(r => { result = r; done = true; });
        RunFrames(() => done);
        return result;
    }

    // Frames until done; the HTTP stand-in answers on other threads, so frames wait a little real time.
    static void RunFrames(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < 20)
        {
            Engine.Frame();
            System.Threading.Thread.Sleep(2);
        }
        Assert.True(done(), "not done in 20 s");
    }

    [Fact]
    public void FirstLaunchCreatesTheProfileFromTheTemplateAndTheNextFindsIt()
    {
        LogInNewAccount();
        var requests = new BelviniaProfileRequests();
        Exception error = null;

        Profile found = new Profile();
        Run(requests.GetProfileCoroutine(p => found = p, ex => error = ex));
        Assert.Null(found);
        Profile created = null;
        Run(requests.CreateProfileCoroutine(p => created = p, ex => error = ex));
        Assert.Null(error);
        Assert.Equal(Registry.SessionProvider.Session.AccountId, created.AccountId);
        Assert.Equal(1L, Convert.ToInt64(created.Properties["TUTORIAL_STEP"]));

        Run(requests.GetProfileCoroutine(p => found = p, ex => error = ex));
        Assert.Equal(created.Id, found.Id);
    }

    [Fact]
    public void TeamNameIsUniqueUntilAProfileTakesIt()
    {
        LogInNewAccount();
        var requests = new BelviniaProfileRequests();
        Profile profile = null;
        Run(requests.CreateProfileCoroutine(p => profile = p, null));
        string name = "TEAM " + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();

        bool unique = false;
        Run(requests.CheckTeamNameCoroutine(name, u => unique = u, null));
        Assert.True(unique);

        profile.Properties = new Dictionary<string, object> { { "UniqueTeamName", name } };
        Run(requests.UpdateProfileCoroutine(new Profile { Id = profile.Id, Name = name, Properties = profile.Properties }, () => { }, null));
        Run(requests.CheckTeamNameCoroutine(name, u => unique = u, null));
        Assert.False(unique);
    }

    [Fact]
    public void RelationMadeOnFirstUseIsReadBackWithItsOneElement()
    {
        LogInNewAccount();
        var properties = new Dictionary<string, object> { { "CyclistTraining_3", new Dictionary<string, object> { { "targetLevel", 2 } } } };
        Relation created = Await<Relation>(done => BelviniaRelationRequests.CreateRelation("profile", "element-0", "CyclistsTraining", done, null, properties));

        List<Relation> elements = Await<List<Relation>>(done => BelviniaRelationRequests.GetRelationElements(created.RelationId, done, null));
        Relation element = Assert.Single(elements);
        Assert.Equal("element-0", element.ElementId);
        Assert.Equal(2L, Convert.ToInt64(((IDictionary<string, object>)element.Properties["CyclistTraining_3"])["targetLevel"]));
    }

    [Fact]
    public void ServerErrorOnProfileLoadGoesToTheFailCallback()
    {
        LogInNewAccount();
        using (var http = new HttpClient())
        {
            http.PostAsync(server.Url + "/_test/faults", new StringContent("{\"path\":\"/profiles\",\"status\":500,\"count\":20}", Encoding.UTF8, "application/json")).Wait();
        }

        Exception error = null;
        bool succeeded = false;
        Run(new BelviniaProfileRequests().GetProfileCoroutine(p => succeeded = true, ex => error = ex));
        Assert.False(succeeded);
        Assert.NotNull(error);
    }
}
