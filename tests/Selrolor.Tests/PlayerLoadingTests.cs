using System;
using System.Collections.Generic;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using Selrolor.Tests.Sdk;
using Xunit;
using static Selrolor.Tests.Sdk.SdkFixture;

// The player's data on the game server: the account's profile (made from the template on a first launch, found again
// on the next), the relations keeping the cyclists' data, the team-name check; run through the player loop against
// the server stand-in.
[Collection("Sdk")]
public class PlayerLoadingTests
{
    readonly SdkFixture server;

    public PlayerLoadingTests(SdkFixture server)
    {
        this.server = server;
        UnityEngine.Engine.Reset();
        server.Configure();
    }

    // A new guest account logged in, as the account loading leaves it.
    static void LogInNewAccount()
    {
        var creator = new TemporaryAccountCreator(Registry.AccountRequestFactory);
        Run(creator.CreateAccount());
        Registry.SessionProvider.LoginData = new EmailPasswordLoginData(Registry.ApplicationId, creator.EmailAddress, creator.Password);
        Run(Registry.SessionProvider.CreateSession());
    }

    static T Await<T>(Action<Action<T>> call)
    {
        bool done = false;
        T result = default(T);
        call(r => { result = r; done = true; });
        Assert.True(UnityEngine.Engine.RunUntil(() => done, 20000), "no answer");
        return result;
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
    public void RelationMadeOnFirstUseKeepsEachCyclistsEntryAcrossUpdates()
    {
        LogInNewAccount();
        var properties = new Dictionary<string, object> { { "CyclistTraining_3", new Dictionary<string, object> { { "targetLevel", 2 } } } };
        Relation created = Await<Relation>(done => BelviniaRelationRequests.CreateRelation("profile", "element-0", "CyclistsTraining", done, null, properties));

        var update = new Dictionary<string, object> { { "CyclistTraining_5", new Dictionary<string, object> { { "targetLevel", 1 } } } };
        Assert.True(Await<bool>(done => BelviniaRelationRequests.UpdateRelationElement(created.RelationId, created.ElementId, update, done)));

        Relation element = Assert.Single(Await<List<Relation>>(done => BelviniaRelationRequests.GetRelationElements(created.RelationId, done, null)));
        Assert.Equal("element-0", element.ElementId);
        Assert.Equal(2L, Convert.ToInt64(((IDictionary<string, object>)element.Properties["CyclistTraining_3"])["targetLevel"]));
        Assert.Equal(1L, Convert.ToInt64(((IDictionary<string, object>)element.Properties["CyclistTraining_5"])["targetLevel"]));
    }

    [Fact]
    public void ServerErrorOnProfileLoadGoesToTheFailCallback()
    {
        LogInNewAccount();
        server.Fault("{\"path\":\"/profiles\",\"status\":500,\"count\":20}");

        Exception error = null;
        bool succeeded = false;
        Run(new BelviniaProfileRequests().GetProfileCoroutine(p => succeeded = true, ex => error = ex));
        Assert.False(succeeded);
        Assert.NotNull(error);
    }
}
