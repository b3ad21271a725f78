using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;

/// <summary>
/// Leaderboards by name and their scores (league's best players, daily challenges, multiplayer events' jerseys).
/// </summary>
public static class BelviniaLeaderboardsRequests
{
    public static void GetLeaderboard(string name, Action<Leaderboard> onSuccess, Action<Exception> onFail)
    {
        Coroutiner.StartCoroutine(BelviniaRelationRequests.SendCoroutine(Registry.LeaderboardRequestFactory.PrepareGetLeaderboardRequest(name), onSuccess, onFail));
    }

    public static void GetLeaderboardScores(ScoreFilteringParameters parameters, Action<List<Score>> onSuccess, Action<Exception> onFail)
    {
        Coroutiner.StartCoroutine(BelviniaRelationRequests.SendCoroutine(Registry.ScoreRequestFactory.PrepareGetScoresRequest(parameters),
            (IList<Score> scores) =>
            {
                if (onSuccess != null)
                {
                    onSuccess(scores.ToList());
                }
            }, onFail));
    }

    /// <summary>
    /// Sets the profile's score in the leaderboard; answers the score with its rank.
    /// </summary>
    public static void SubmitLeaderboardScore(Leaderboard leaderboard, int score, string profileId, Action<Score> onSuccess, Action<Exception> onFail)
    {
        Coroutiner.StartCoroutine(BelviniaRelationRequests.SendCoroutine(Registry.ScoreRequestFactory.PrepareSubmitScoreRequest(leaderboard.Id, profileId, score), onSuccess, onFail));
    }

    public static void GetScoreOfPlayer(Leaderboard leaderboard, string profileId, Action<Score> onSuccess, Action<Exception> onFail)
    {
        Coroutiner.StartCoroutine(BelviniaRelationRequests.SendCoroutine(Registry.ScoreRequestFactory.PrepareGetScoreRequest(leaderboard.Id, profileId), onSuccess, onFail));
    }
}
