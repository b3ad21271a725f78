/*
 * Drives the group ranking panel. Update refreshes the season countdown labels about once per
 * second from the time remaining reported by the game manager. Refresh sets the group title and
 * the first reward configuration's soft and hard amounts. It resets the player's highlighted
 * summary to "-" placeholders and then rebuilds the pooled ranking rows in the same way as the
 * global ranking. When a score row belongs to the local player, it overwrites the highlight with
 * that row's rank, name and points. With no league, the panel shows a "not assigned" title and the
 * placement timer, and hides the rewards.
 */
using UnityEngine;
using Selrolor.Belvinia.Entities;
using System.Collections.Generic;
using TMPro;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.Localization;
using UnityEngine.UI;

public class LeaguesScreenGroupRanking : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI titleLabel;

    [SerializeField] private GameObject rewardsParent;
    [SerializeField] private TextMeshProUGUI rewardsMainLabel;
    [SerializeField] private TextMeshProUGUI rewardsSoftCurrencyLabel;
    [SerializeField] private TextMeshProUGUI rewardsHardCurrencyLabel;
    [SerializeField] private TextMeshProUGUI rewardsTimeLabel;

    [SerializeField] private TextMeshProUGUI playerHighlightedRank;
    [SerializeField] private Image playerHighlightedAvatar;
    [SerializeField] private TextMeshProUGUI playerHighlightedTeamName;
    [SerializeField] private TextMeshProUGUI playerHighlightedPoints;
    [SerializeField] private Image playerHighlightedNationality;
    [SerializeField] private Image playerHighlightedJersey;

    [SerializeField] private TextMeshProUGUI toBeAssignedInLeagueTimerLabel;

    [SerializeField] private GameObject rankingRowsParent;
    [SerializeField] private GameObject rankingRowPrefab;

    /// <summary>
    /// Pooled row components reused across Refresh calls, trimmed to the score count at the end.
    /// </summary>
    private List<RankingDetailContainer> rows = new List<RankingDetailContainer>();

    /// <summary>
    /// Starts at 0.2 seconds so the first label update comes shortly after enabling; after that it
    /// resets to 1 second.
    /// </summary>
    private float timeUpdateTimer = 0.2f;

    private void Update()
    {
        timeUpdateTimer -= Time.deltaTime;
        if(timeUpdateTimer <= 0)
        {
            timeUpdateTimer = 1.0f;

            // Time remaining until the league season ends; a negative value means the end time has
            // passed.
            System.TimeSpan diff = Singleton<BelviniaManager>.Instance.GetLeagueSeasonEndTime();

            string timeString = Helpers.GetTimeLeftString(diff);

            // While time remains, both labels show the countdown; otherwise both show the loading
            // text.
            if (diff.TotalSeconds >= 0)
            {
                rewardsTimeLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_GROUP_TOP_REWARDS_TIMER") + " " + timeString;
                toBeAssignedInLeagueTimerLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_TO_BE_PLACED_IN_GROUP").Replace("{1}", timeString);
            }
            else
            {
                rewardsTimeLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LOADING");
                toBeAssignedInLeagueTimerLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LOADING");
            }
        }
    }

    public void Refresh(List<Score> groupScores, League playerLeague)
    {
        int softCurrencyReward = 0;
        int hardCurrencyReward = 0;
        if (playerLeague != null)
        {
            // The league's own reward list is preferred. When it is null or empty, the list of the
            // LeagueInfoList entry with the same Name is used instead.
            IList<RewardConfiguration> rewards = playerLeague.Rewards;
            if (rewards == null || rewards.Count <= 0)
            {
                var leagueInfo = Singleton<GameDataManager>.Instance.LeagueInfoList.Find(l => l.Name.Equals(playerLeague.Name));
                rewards = leagueInfo != null ? leagueInfo.Rewards : null;
            }

            // Only the first reward configuration is read for the displayed soft and hard amounts;
            // both stay 0 if no rewards are found.
            if (rewards != null && rewards.Count > 0)
            {
                softCurrencyReward = BelviniaLeaguesManager.GetCurrencyReward(rewards[0], "C_SOFT");
                hardCurrencyReward = BelviniaLeaguesManager.GetCurrencyReward(rewards[0], "C_HARD");
            }

            titleLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_GROUP_TYPE").Replace("{1}", BelviniaLeaguesManager.GetLeagueLocalizedName(playerLeague.Name));
            toBeAssignedInLeagueTimerLabel.gameObject.SetActive(false);
            rewardsParent.SetActive(true);
        }
        else
        {
            titleLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_GROUP_TYPE_NOT_ASSIGNED");
            toBeAssignedInLeagueTimerLabel.gameObject.SetActive(true);

            rewardsParent.SetActive(false);
        }

        // Set even when the rewards container is hidden, in which case both amounts are 0.
        rewardsMainLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_GROUP_TOP_REWARDS_LABEL");
        rewardsSoftCurrencyLabel.text = softCurrencyReward.ToString();
        rewardsHardCurrencyLabel.text = hardCurrencyReward.ToString();
        // Placeholders stay "-" unless the loop below finds the local player's score.
        playerHighlightedRank.text = "-";
        playerHighlightedTeamName.text = Singleton<FenvaLin.Player.PlayerProfile>.Instance.UniqueTeamName;

        // The avatar is replaced only when the profile picture is a Texture2D; otherwise the
        // previous sprite is kept.
        Texture2D facebookPic = Singleton<FacebookManager>.Instance.GetProfilePicture() as Texture2D;
        if (facebookPic != null)
        {
            playerHighlightedAvatar.sprite = Sprite.Create(facebookPic, new Rect(0, 0, facebookPic.width, facebookPic.height), new Vector2(facebookPic.width, facebookPic.height));
        }

        playerHighlightedPoints.text = "-";
        // The flag and jersey come from locally stored player state, not from the score list.
        SpriteLoader.LoadSprite(playerHighlightedNationality, "flagssmall-gfx", Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality, false, false);
        SpriteLoader.LoadSprite(playerHighlightedJersey, "teamjerseys-gfx", Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamJersey.JerseyDataId.ToString(), false, false);

        if (groupScores != null)
        {
            for (int i = 0; i < groupScores.Count; i++)
            {
                int rank = groupScores[i].Rank != null ? (int)groupScores[i].Rank : i + 1;
                // int.MinValue marks a missing score value; the highlight turns it back into "-"
                // below.
                int points = groupScores[i].Value != null ? (int)groupScores[i].Value : int.MinValue;

                Profile profile = groupScores[i].Profile;
                // Scores with no profile or no properties are skipped entirely.
                if (profile == null || profile.Properties == null)
                {
                    continue;
                }

                // The team name falls back to "NoName" when the property is absent or null. A
                // missing jersey becomes -1; a missing Facebook id or nationality becomes null.
                string uniqueTeamName = profile.Properties.ContainsKey("UniqueTeamName") ? (profile.Properties["UniqueTeamName"] != null ? profile.Properties["UniqueTeamName"].ToString() : "NoName") : "NoName";
                string teamFacebookId = profile.Properties.ContainsKey("FacebookId") ? (profile.Properties["FacebookId"] != null ? profile.Properties["FacebookId"].ToString() : null) : null;
                string nationality = profile.Properties.ContainsKey("Nationality") ? (profile.Properties["Nationality"] != null ? profile.Properties["Nationality"].ToString() : null) : null;
                int jerseyId = profile.Properties.ContainsKey("Jersey") ? (profile.Properties["Jersey"] != null ? int.Parse(profile.Properties["Jersey"].ToString()) : -1) : -1;
                bool isPlayerRow = groupScores[i].ProfileId.Equals(Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().Id);

                if (rows.Count > i)
                {
                    rows[i].Build(i, rank, uniqueTeamName, points, jerseyId, nationality, teamFacebookId, (isPlayerRow) ? null : new HeadToHeadRivalData(profile));
                }
                else
                {
                    GameObject row = GameObject.Instantiate(rankingRowPrefab, Vector3.zero, Quaternion.identity);
                    row.transform.SetParent(rankingRowsParent.transform);
                    row.transform.localScale = Vector3.one;
                    row.transform.localPosition = Vector3.zero;

                    RankingDetailContainer detailContainer = row.GetComponent<RankingDetailContainer>();
                    detailContainer.Build(i, rank, uniqueTeamName, points, jerseyId, nationality, teamFacebookId, (isPlayerRow) ? null : new HeadToHeadRivalData(profile));
                    rows.Add(detailContainer);
                }

                // The server's rank, team name and points replace the placeholders and the locally
                // stored team name.
                if (isPlayerRow)
                { 
                    playerHighlightedRank.text = rank.ToString();
                    playerHighlightedTeamName.text = uniqueTeamName;
                    playerHighlightedPoints.text = points <= int.MinValue ? "-" : points.ToString();
                }
            }

            // Rows beyond the score count are destroyed and nulled, then RemoveAll compacts the
            // pool.
            if (rows.Count > groupScores.Count)
            {
                for (int i = groupScores.Count; i < rows.Count; i++)
                {
                    DestroyImmediate(rows[i].gameObject);
                    rows[i] = null;
                }
            }
            rows.RemoveAll(r => r == null);
        }
    }
}
