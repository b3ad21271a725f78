using System;
using System.Collections.Generic;
using FenvaLin.Player;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using Selrolor.Tests.Sdk;
using UnityEngine;
using Xunit;
using static CareerTests;
using static Selrolor.Tests.Sdk.SdkFixture;

// Leagues and head-to-head against the server stand-in: a player's league and group rank, rivals picked by league
// and the match messages they exchange, promotion and relegation when the league changes, league rewards.
[Collection("Sdk")]
public class CareerLeaguesTests
{
    readonly SdkFixture server;
    static BelviniaManager Belvinia => Singleton<BelviniaManager>.Instance;

    public CareerLeaguesTests(SdkFixture server)
    {
        this.server = server;
        Engine.Reset();
        server.Configure();
    }

    static void SetupLeagues()
    {
        Belvinia.SetupLeagues();
        Wait(() => Belvinia.AllLeaguesDataInitialized());
    }

    static void SetupHeadToHead()
    {
        Wait(() => { Belvinia.UpdateHeadToHead(); return Belvinia.AllHeadToHeadDataInitialized(); });
    }

    static void Save(PlayerProfile player)
    {
        bool saved = false;
        player.UpdateProfile(() => saved = true);
        Wait(() => saved);
    }

    [Fact]
    public void ANewPlayerIsInTheFirstLeagueAndRanksInItsGroupOnceItScores()
    {
        PlayerProfile player = NewPlayer();
        SetupLeagues();
        Assert.Equal("bronze", Belvinia.GetPlayerLeague().Name);
        Assert.Equal(200, player.GetLeagueScore());
        Assert.True(Belvinia.GetPlayerLeagueRank() <= 0); // not in its group ranking before a first score

        Score submitted = null;
        Belvinia.SubmitLeagueScore(5, s => submitted = s);
        Wait(() => submitted != null);
        SetupLeagues();
        Assert.Equal(1, Belvinia.GetPlayerLeagueRank());
        Assert.Equal(205, player.GetLeagueScore());
    }

    // a head-to-head result's fans (ResultPopup submits them): a loss takes fans and season score, never below the floor of 200
    [Fact]
    public void AMatchLostTakesFansButNeverBelowTheFloor()
    {
        PlayerProfile player = NewPlayer();
        SetupLeagues();
        Score season = null;
        Belvinia.SubmitLeagueScore(20, s => season = s);
        Wait(() => season != null && season.Value == 20);
        Belvinia.SubmitLeagueScore(-5, s => season = s);
        Wait(() => season.Value == 15);
        Assert.Equal(215, player.GetLeagueScore());

        Belvinia.SubmitLeagueScore(-300, s => season = s);
        Wait(() => season.Value == 0);
        Assert.Equal(200, player.GetLeagueScore());
    }

    [Fact]
    public void ARivalIsPickedFromThePlayersLeagueAndGetsTheMatchPlayedAgainstHim()
    {
        PlayerProfile rival = NewPlayer();
        rival.SetLeagueInternalName("bronze");
        Save(rival);
        string rivalId = rival.GetProfile().Id;
        var rivalLogin = Registry.SessionProvider.LoginData;

        string me = NewPlayer().GetProfile().Id;
        HeadToHeadRivalData picked = null;
        Belvinia.SelectNewRival(r => picked = r, "bronze");
        Wait(() => picked != null);
        Assert.Equal(rivalId, picked.ProfileId);
        MatchStarted(picked);
        Belvinia.PlayRivalFinished(picked, true);
        SetupHeadToHead();
        Assert.Equal(0, Belvinia.GetHeadToHeadMatchesAwaiting());

        Engine.Reset();
        server.Configure();
        Registry.SessionProvider.LoginData = rivalLogin;
        Run(Registry.SessionProvider.CreateSession());
        LoadGame();
        SetupLeagues();
        SetupHeadToHead();
        HeadToHeadRivalData challenger = Assert.Single(Belvinia.GetCurrentRivalsData());
        Assert.Equal(me, challenger.ProfileId);
        Assert.Equal(1, Belvinia.GetHeadToHeadMatchesAwaiting());
    }

    [Fact]
    public void ARivalSearchThatFindsNoneGivesAStandInRival()
    {
        NewPlayer();
        SetupLeagues();
        server.Fault("{\"path\":\"/profiles/\",\"method\":\"GET\",\"status\":404,\"count\":10}");
        HeadToHeadRivalData picked = null;
        Belvinia.SelectNewRival(r => picked = r, "bronze");
        Wait(() => picked != null);
        Assert.EndsWith("_substitute", picked.ProfileId);
        Assert.Contains(Singleton<GameDataManager>.Instance.TournamentsFakePlayerList, fake => fake.Name == picked.Name);
    }

    // the league the server puts the player in, against the one the profile keeps: the modal that tells of the change
    static LeagueRewardsModal LeagueChange(string keptLeague, int fans)
    {
        PlayerProfile player = NewPlayer();
        MenuScene();
        LeagueRewardsModal modal = Modal<LeagueRewardsModal>("LeagueRewardsModal");
        player.SetLeagueInternalName(keptLeague);
        player.SetLeagueScore(fans, false);
        Save(player);
        SetupLeagues();
        Belvinia.CheckLeagueSeasonEnd();
        Assert.True(modal.IsStillOpen());
        return modal;
    }

    [Fact]
    public void AHigherLeagueIsConfirmedWithItsPromotionReward()
    {
        LeagueRewardsModal modal = LeagueChange("bronze", 1200);
        Assert.True(modal.transform.Find("laurels").gameObject.activeSelf);
        modal.CustomConfirm();
        Wait(() => Singleton<PlayerProfile>.Instance.GetLeagueInternalName() == "silver");
        Assert.Equal(2000, Singleton<PlayerInventory>.Instance.SoftCurrencyAmount);
        Assert.Equal("silver", Singleton<PlayerProfile>.Instance.GetHighestEverLeagueInternalName());
    }

    [Fact]
    public void ALowerLeagueIsShownAsARelegation()
    {
        LeagueRewardsModal modal = LeagueChange("silver", 500);
        Assert.False(modal.transform.Find("laurels").gameObject.activeSelf);
    }

    [Fact]
    public void ALeagueRewardIsClaimedOnce()
    {
        PlayerProfile player = NewPlayer();
        MenuScene();
        LeagueRewardsModal modal = Modal<LeagueRewardsModal>("LeagueRewardsModal");
        player.SetLeagueInternalName("bronze");
        Save(player);
        var reward = new MessageCreation
        {
            SenderProfileId = player.GetProfile().Id, Destination = player.GetProfile().Id, Body = "", DeliveryMode = MessageDeliveryModes.Message,
            Properties = new Dictionary<string, object> { { "type", "league_reward" }, { "rank", 2 }, { "attachments", new Dictionary<string, object> { { "C_SOFT", 300 } } } },
        };
        Run(Registry.MessageRequestFactory.PrepareSendMessageRequest(reward).Send());
        SetupLeagues();
        Belvinia.CheckLeagueSeasonEnd();
        Assert.True(modal.IsStillOpen());
        // a claim the server fails keeps the reward: the modal comes back and the next confirm gives it
        server.Fault("{\"path\":\"/inventories/\",\"method\":\"POST\",\"status\":500,\"count\":10}");
        modal.CustomConfirm();
        Wait(() => { Belvinia.CheckLeagueSeasonEnd(); return modal.IsStillOpen(); });
        Assert.Equal(1000, Singleton<PlayerInventory>.Instance.SoftCurrencyAmount);
        server.Http.DeleteAsync(server.Url + "/_test/faults").Wait();
        modal.CustomConfirm();
        Wait(() => Singleton<PlayerInventory>.Instance.SoftCurrencyAmount == 1300);

        SetupLeagues();
        Belvinia.CheckLeagueSeasonEnd();
        Assert.False(modal.IsStillOpen());
        Assert.Equal(1300, Singleton<PlayerInventory>.Instance.SoftCurrencyAmount);
    }
}
