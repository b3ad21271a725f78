/*
 * Wraps Unity's Social API in a singleton. Start asks for a silent sign-in, and
 * ProcessAuthentication, given a successful result, caches Social.localUser in User. From then on,
 * a non-null User is the only test of being signed in: IsLoggedIn and both reporting methods rely
 * on it. Ids come from SocialLeaderboardsAndAchievementsIDs, and a null id means nothing is sent
 * to the platform. OnGameCenterButtonClick sends a UI press to sign-in, the achievements screen or
 * a leaderboard.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;


public class SocialManager : Singleton<SocialManager>
{
    // Local account status to accommodate optional sign-in
    ILocalUser User;

	void Start()
	{
		Auth(true);
	}

    public void Init()
    {
    }

    public void Auth(bool silent = false)
    {
    }

    /// <summary>
    /// On failure, User keeps its earlier value and an assertion error is raised through Helpers.
    /// On success, caching the local user is what makes later reports go through.
    /// </summary>
    private void ProcessAuthentication(bool success)
    {
        if (success)
        {
            User = Social.localUser;
            Debug.Log("User logged in - id: " + User.id);
            Debug.Log("User logged in - state: " + User.state);
            Debug.Log("User logged in - userName: " + User.userName);
            // The null check stops this log line from throwing when the user has no image.
            Debug.Log("User logged in - image format: " + (User.image != null ? User.image.format.ToString() : "NULL"));
        }
        else
        {
            Helpers.AssertError(false, "SocialManager --- Failed to authenticate social platform.");
        }
    }

    public void ShowLeaderboard(JerseyType type = JerseyType.UNKNOWN_JERSEY, int stageId = -1)
    {
        string leaderboardId = SocialLeaderboardsAndAchievementsIDs.GetLeaderboardId(type, stageId);
        // Only a null id opens the platform's general leaderboard screen, for example with the
        // defaults or with ADDITIONAL_RANKING_JERSEY.
        if (leaderboardId == null)
        {
            // Show a compound leaderboard.
            Social.ShowLeaderboardUI();
        }
    }

    public void ReportLeaderboardScore(long score, JerseyType type = JerseyType.UNKNOWN_JERSEY, int stageId = -1)
    {
        // Without a cached user the report is skipped with no message. A signed-in user with no
        // matching id gets an assertion error instead.
        if (User != null)
        {
			string leaderboardId = SocialLeaderboardsAndAchievementsIDs.GetLeaderboardId(type, stageId);
			if (leaderboardId != null)
			{
				Social.ReportScore(score, leaderboardId, ReportLeaderboardScoreCallback);
			}
			else
			{
                Helpers.AssertError(false, "SocialManager::ReportLeaderboardScore - Couldnt report leaderboard score because leaderboardId is NULL - JerseyType: " + type.ToString() + ", stageId: " + stageId.ToString());
			}
		}
    }

    private void ReportLeaderboardScoreCallback(bool result)
    {
    }

    void SubmitScoreSucceeded(string leaderboardId)
    {
    }

    void SubmitScoreFailed(string leaderboardId, string error)
    {
    }

    public void ShowAchievements()
    {
        Social.ShowAchievementsUI();
    }

    public void ReportAchievement(ChallengeType challengeType)
    {
        if (User != null)
        {
			string achievementId = SocialLeaderboardsAndAchievementsIDs.GetAchievementId(challengeType);
			if (achievementId != null)
			{
				// Social.ReportProgress takes a percentage, so 100 marks the achievement as fully
				// completed.
				Social.ReportProgress(achievementId, 100, ReportAchievementCallback);
			}
		}
    }

    private void ReportAchievementCallback(bool result)
    {
    }

    void UpdateAchievementSucceeded(string achievementId)
    {
    }

    void UpdateAchievementFailed(string achievementId, string error)
    {
    }

    /// <summary>
    /// Examples: with no user, any call starts a non-silent Auth. When signed in, the defaults show
    /// achievements, and stageId 5 shows stage 5's board. UNKNOWN_JERSEY with stageId 0 passes the
    /// achievements test, reaches ShowLeaderboard with a null id, and opens the general board.
    /// </summary>
    public void OnGameCenterButtonClick(JerseyType type = JerseyType.UNKNOWN_JERSEY, int stageId = -1)
    {
        bool userLoggedIn = IsLoggedIn();
        if (!userLoggedIn)
        {
            Auth();
        }
        // show achievements
        else if (type == JerseyType.UNKNOWN_JERSEY && stageId == -1)
        {
            ShowAchievements();
        }
        // show leaderboard
        else
        {
            ShowLeaderboard(type, stageId);
        }
    }

    /// <summary>
    /// Static so UI code can call it without a reference; it reads User through the singleton
    /// Instance.
    /// </summary>
    public static bool IsLoggedIn()
    {
        bool isLoggedIn = Singleton<SocialManager>.Instance.User != null;
        return isLoggedIn;
    }
}
