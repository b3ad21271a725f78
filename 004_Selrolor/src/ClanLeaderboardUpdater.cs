/*
 * Keeps the player's clan leaderboard entry in step with the "LeagueLevel" profile value. The
 * score is pushed when the component is enabled, when the profile raises its league-score-set
 * event, and when a new clan is joined. Each push stores the score in lbScore and starts a chain
 * of coroutines: FindMyClan asks for the profile's clans, OnClanFound starts SendLeaderboardScore,
 * and that submits lbScore for the first clan. Joining a clan also records the join date, resets
 * and saves the clan goal history, refreshes the top UI clan goal and logs an analytics event.
 */
using GameAnalyticsSDK;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Logging;
using Selrolor.Belvinia.Request;
using Selrolor.Belvinia.Services;
using Selrolor.Social.Clans;
using Selrolor.FenvaLin;
using System;
using System.Collections;
using UnityEngine;
using FenvaLin.Player;

/// <summary>
/// Responsible for sending game-specific stuff
/// to some other server.
/// </summary>
public class ClanLeaderboardUpdater : MonoBehaviour
{
    /// <summary>
    /// This value is read when the submit request is built, not when the lookup starts, so if two
    /// pushes overlap, both submissions can carry the newer score.
    /// </summary>
    private int lbScore;

    private void Start()
    {
    }

    private void UpdateLeaderboardWithCurrentScore()
    {
        // The score is taken from the "LeagueLevel" profile property, and it falls back to 0 when
        // the property is missing.
        int leagueScore = Singleton<PlayerProfile>.Instance.GetPropertyAsInt("LeagueLevel", 0);

        UpdateMyLeaderboardScore(leagueScore);
    }

    private void OnJoinedNewClan()
    {
        UpdateLeaderboardWithCurrentScore();
        Singleton<PlayerProfile>.Instance.SetClanJoinDate(ServerTime.Now);
        // When there is no goal history, the UI is refreshed at once; otherwise the refresh waits
        // for the save callback, so it reflects the reset history.
        if(Singleton<PlayerProfile>.Instance.ClanGoalHistory!=null)
        {
            Singleton<PlayerProfile>.Instance.ClanGoalHistory.Reset();
            Singleton<PlayerProfile>.Instance.ClanGoalHistory.Save(()=>{((FENVALINScreenManager)ScreenManager.Instance).topUI.RefreshClanGoal();},true);
        }
        else{
            ((FENVALINScreenManager)ScreenManager.Instance).topUI.RefreshClanGoal();
        }
        GameAnalytics.NewDesignEvent("Club:Joined");
    }

    private void OnEnable()
    {
        // Without a profile instance, the league-score events are not hooked, and only clan joins
        // and the enable push below update the score.
        if(Singleton<PlayerProfile>.Instance!=null)
        {
            Singleton<PlayerProfile>.Instance.OnLeagueScoreAdded += UpdateClanRevenueCounter;
            Singleton<PlayerProfile>.Instance.OnLeagueScoreSet += UpdateMyLeaderboardScore;
        }
        ClanDetailController.OnJoinedNewClan += OnJoinedNewClan;
        // Every enable pushes the current score, even if it has not changed.
        UpdateLeaderboardWithCurrentScore();
    }

    private void OnDisable()
    {
        if(Singleton<PlayerProfile>.Instance!=null)
        {
            Singleton<PlayerProfile>.Instance.OnLeagueScoreAdded -= UpdateClanRevenueCounter;
            Singleton<PlayerProfile>.Instance.OnLeagueScoreSet -= UpdateMyLeaderboardScore;
        }
        ClanDetailController.OnJoinedNewClan -= OnJoinedNewClan;
    }


    public void UpdateMyLeaderboardScore(int score)
    {
        lbScore = score;
        Coroutiner.StartCoroutine(FindMyClan(OnClanFound));
    }

    private IEnumerator FindMyClan(Action<string, string> onClanFound)
    {
        string clanID = null;
        string profileID = Singleton<PlayerProfile>.Instance.GetProfile().Id;
        // As a side effect, the lookup stores the profile and clan ids in static ClanSystem
        // fields.
        ClanSystem.myID = profileID;
        var getClanID = Registry.ClanRequestFactory.PrepareGetProfileClansRequest(profileID);
        yield return getClanID.Send();
        // Only the first clan returned is used. A failed or empty lookup ends silently: no
        // callback runs and no score is sent.
        if (getClanID.IsSuccessful && getClanID.Result.Count > 0)
        {
            clanID = getClanID.Result[0].Id;
            ClanSystem.myClansID = clanID;
            onClanFound(clanID, profileID);
        }
    }

    private void OnClanFound(string _clanID, string _profileID)
    {
        Coroutiner.StartCoroutine(SendLeaderboardScore(_clanID, _profileID));
    }

    private IEnumerator SendLeaderboardScore(string _clanID, string _profileID)
    {
        IRequest<Score> request = null;
        // If building the request throws, the exception goes to BelviniaManager's error handler,
        // the request stays null, and nothing is sent.
        try
        {
            request = Registry.ScoreRequestFactory.PrepareSubmitScoreRequest(_clanID, _profileID, lbScore);
        }
        catch (Exception e)
        {
            BelviniaManager.Instance.HandleErrors(e, null);
        }

        if (request != null)
        {
            yield return request.Send();
        }
    }
    
    private void UpdateClanRevenueCounter(int score)
    {
    }
}
