using System;
using System.Collections.Generic;
using FenvaLin.Player;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using Selrolor.Tests.Sdk;
using UnityEngine;
using Xunit;
using static Selrolor.Tests.Sdk.SdkFixture;

// Leagues and head-to-head against the server stand-in: a new player's league, its group ranking, the fans a match
// result moves, promotion and relegation when the season's league differs from the one kept, league rewards.
[Collection("Sdk")]
public class CareerLeaguesTests
{
    readonly SdkFixture server;

    public CareerLeaguesTests(SdkFixture server)
    {
        this.server = server;
        Engine.Reset();
        server.Configure();
    }

    // A new guest logged in with its profile loaded, and the league reward sheet's rows.
    static PlayerProfile NewPlayer()
    {
        var creator = new TemporaryAccountCreator(Registry.AccountRequestFactory);
        Run(creator.CreateAccount());
        Registry.SessionProvider.LoginData = new EmailPasswordLoginData(Registry.ApplicationId, creator.EmailAddress, creator.Password);
        Run(Registry.SessionProvider.CreateSession());
        Run(new BelviniaProfileRequests().CreateProfileCoroutine(p => { }, null));
        bool loaded = false;
        Singleton<PlayerProfile>.Instance.LoadPlayerProfile(() => loaded = true, null);
        Assert.True(Engine.RunUntil(() => loaded, 2000));
        Singleton<GameDataManager>.Instance.LeagueStaticDataList = new List<BelviniaLeagueStaticData>
        {
            new BelviniaLeagueStaticData("bronze", 500, 5, 50, 10, 5),
            new BelviniaLeagueStaticData("silver", 1000, 10, 100, 20, 10),
        };
        return Singleton<PlayerProfile>.Instance;
    }

    static void SetupLeagues()
    {
        Singleton<BelviniaManager>.Instance.SetupLeagues();
        Assert.True(Engine.RunUntil(() => Singleton<BelviniaManager>.Instance.AllLeaguesDataInitialized(), 2000));
    }

    [Fact]
    public void ANewPlayerIsInTheFirstLeagueAndRanksInItsGroupOnceItScores()
    {
        PlayerProfile player = NewPlayer();
        SetupLeagues();
        Assert.Equal("bronze", Singleton<BelviniaManager>.Instance.GetPlayerLeague().Name);
        Assert.Equal(200, player.GetLeagueScore());
        Assert.Equal(-1, Singleton<BelviniaManager>.Instance.GetPlayerLeagueRank());

        Score submitted = null;
        Singleton<BelviniaManager>.Instance.SubmitLeagueScore(5, s => submitted = s);
        Assert.True(Engine.RunUntil(() => submitted != null, 2000));
        SetupLeagues();
        Assert.Equal(1, Singleton<BelviniaManager>.Instance.GetPlayerLeagueRank());
        Assert.Equal(205, player.GetLeagueScore());
    }
}
