/*
 * Shows the player's daily-challenge standing: a header with the challenge name and countdown, the
 * player's own rank and score, three reward tiers with the player's tier highlighted, and a paged
 * leaderboard in an infinite vertical scroll. Update keeps calling Refresh until challenge data
 * exists. Refresh fetches leaderboards and ranks, then ShowRanking loads the first page through
 * BuildRanking. As the scroll creates rows, OnCreateNewRow asks ShowRanking for the previous or
 * next page of 30, and AddRanking splices it into rankInfoList, a window capped at 90 entries.
 * waitingBelvinia is set for each request and cleared when its scores arrive, which stops
 * OnCreateNewRow from asking for another page meanwhile.
 */
using System;
using System.Collections.Generic;
using Selrolor.FenvaLin;
using FenvaLin.Common.Libraries.Analytics;
using FenvaLin.Localization;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Selrolor.UI;

public class DailyChallengeMyRankScreen : MonoBehaviour
{
    [SerializeField] private Image rankingJerseyImage;
    [SerializeField] private TextMeshProUGUI rankLabel;
    [SerializeField] private TextMeshProUGUI firstTierPosLabel;
    [SerializeField] private TextMeshProUGUI firstTierRewardLabel;
    [SerializeField] private RectTransform firstTierBikePartsRewardsIconsParent;
    [SerializeField] private Image firstTierRewardIcon;
    [SerializeField] private RawImage firstTierRewardBackground;
    [SerializeField] private TextMeshProUGUI secondTierPosLabel;
    [SerializeField] private TextMeshProUGUI secondTierRewardLabel;
    [SerializeField] private RectTransform secondTierBikePartsRewardsIconsParent;
    [SerializeField] private Image secondTierRewardIcon;
    [SerializeField] private RawImage secondTierRewardBackground;
    [SerializeField] private TextMeshProUGUI thirdTierPosLabel;
    [SerializeField] private TextMeshProUGUI thirdTierRewardLabel;
    [SerializeField] private RectTransform thirdTierBikePartsRewardsIconsParent;
    [SerializeField] private Image thirdTierRewardIcon;
    [SerializeField] private RawImage thirdTierRewardBackground;
    [SerializeField] private Sprite softCurrencyIcon;
    [SerializeField] private Sprite hardCurrencyIcon;
    [SerializeField] private GameObject bikePartsRewardPrefab;
    [SerializeField] private TextMeshProUGUI headerVictoriesOrPoints;
    [SerializeField] private TextMeshProUGUI competitionName;
    [SerializeField] private RankingDetailContainer playerRank;
    [SerializeField] private InfiniteVerticalScroll rowContainer;

    private const int PAGE_SIZE = 30;
    private const int RANKINGS_ROWS_MAX = 90;

    /// <summary>
    /// Set once the jersey sprite load has been started; ForceRefresh clears it so the next Refresh
    /// loads the sprite again.
    /// </summary>
    private bool jerseySpritesLoadInitialized;
    /// <summary>
    /// False until Refresh finds challenge data; while it is false, Update calls Refresh every
    /// frame.
    /// </summary>
    private bool refreshed;
    /// <summary>
    /// True after the first rowContainer.Init; later builds Restart the container before calling
    /// Init again.
    /// </summary>
    private bool rowContainerInit;
    /// <summary>
    /// True while a ShowRanking score request is pending; OnCreateNewRow requests no page while it
    /// is set.
    /// </summary>
    private bool waitingBelvinia;

    private MultiplayerStateData multiplayerData;
    private string challengeName;
    /// <summary>
    /// Loaded window of leaderboard rows, ordered by the row number the scroll asks for, with 1 at
    /// the top. AddRanking keeps the numbers contiguous and the list at most RANKINGS_ROWS_MAX
    /// long.
    /// </summary>
    private List<WeeklyEventMultiplayerRanking.RankInfo> rankInfoList = new List<WeeklyEventMultiplayerRanking.RankInfo>();
    /// <summary>
    /// Bound that OnCreateNewRow uses to decide whether a next page may exist; int.MaxValue means
    /// no end of the leaderboard has been seen yet.
    /// </summary>
    private int lastLeaderboardRanking = int.MaxValue;

    /// <summary>
    /// Row numbers at the two ends of the loaded window; both read 0 while the list is empty, so
    /// UpdateMaxRowValue then gives the scroll the range (0, 0).
    /// </summary>
    private int firstNumber { get { return rankInfoList.Count > 0 ? rankInfoList[0].number : 0; } }
    private int lastNumber { get { return rankInfoList.Count > 0 ? rankInfoList[rankInfoList.Count - 1].number : 0; } }

    /// <summary>
    /// Bike-part icons spawned by SetRewardLabel, kept so FillJerseyLabels can destroy them before
    /// it builds new ones.
    /// </summary>
    private List<BikePartRewardUI> bikePartsRewardsImagesList = new List<BikePartRewardUI>();

    private void Awake()
    {
        multiplayerData = GameDataManager.Instance.MultiplayerStateData;

        // Stretches the screen across the parent's full width and the middle 90 percent of its
        // height.
        RectTransform thisRectTransform = GetComponent<RectTransform>();
        thisRectTransform.anchorMin = new Vector2(0.0f, 0.05f);
        thisRectTransform.anchorMax = new Vector2(1.0f, 0.95f);

        // Every row the scroll creates is filled by OnCreateNewRow, which may also start page
        // loads; the lambda passes on only the row's RectTransform and its number.
        this.rowContainer.onCreateCallback = (row, n, atTheEnd) => OnCreateNewRow(row.GetComponent<RectTransform>(), n);
        this.rowContainer.maxItem = RANKINGS_ROWS_MAX;
    }

    private void OnEnable()
    {
        // Forces a new Refresh on the first Update after the screen is shown again.
        refreshed = false;
    }

    private void Update()
    {
        if (!refreshed)
            Refresh();

        // Placeholder shown until server time is synced and challenge data exists, and again once
        // the time left goes negative.
        string timeLeft = "[--:--:--]";
        
        if (ServerTime.IsUpdated && GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData != null && 
            GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData.StaticData != null)
        {
            TimeSpan tl = GameDataManager.Instance.MultiplayerStateData.DailyChallengeTimeLeft();
            if (tl >= TimeSpan.Zero)
            {
                timeLeft = "[" + Helpers.GetTimeLeftString(tl) + "]";
            }
        }

        // The name is looked up only while none is cached, and Refresh overwrites it on each
        // successful run. If the data never arrives, the header begins with " - ".
        if (challengeName == null && multiplayerData != null && multiplayerData.CurrentDailyChallengeData != null && multiplayerData.CurrentDailyChallengeData.StaticData != null)
            challengeName = LocalizationManager.Instance.GetLocalizedString(multiplayerData.CurrentDailyChallengeData.StaticData.ChallengeName);
        competitionName.text = challengeName + " - " + timeLeft;
    }

    /// <summary>
    /// Makes the next Update refetch everything and reload the jersey sprite;
    /// DailyChallengeScreen.Setup calls it.
    /// </summary>
    public void ForceRefresh()
    {
        refreshed = false;
        jerseySpritesLoadInitialized = false;
    }

    private void Refresh()
    {
        // Read again on each attempt, so the refresh uses the current MultiplayerStateData rather
        // than the reference cached in Awake.
        multiplayerData = GameDataManager.Instance.MultiplayerStateData;

        // The jersey sprite is requested at most once between ForceRefresh calls, even though
        // Refresh can run on many frames.
        if (multiplayerData != null && multiplayerData.CurrentDailyChallengeData != null && multiplayerData.CurrentDailyChallengeData.StaticData != null && !jerseySpritesLoadInitialized)
        {
            jerseySpritesLoadInitialized = true;

            if (rankingJerseyImage != null)
                SpriteLoader.LoadSprite(rankingJerseyImage, "weekly-event-jerseys-fenvalin-gfx", Helpers.GetMultiJerseyImageName(multiplayerData.CurrentDailyChallengeData.StaticData.JerseyType), false);
        }

        // Without challenge data, refreshed stays false and Update retries on the next frame. With
        // it, refreshed is set before the fetch so Update does not start the fetch again, and the
        // full ranking is built only when the fetch completes.
        if (multiplayerData != null && multiplayerData.CurrentDailyChallengeData != null && multiplayerData.CurrentDailyChallengeData.StaticData != null)
        {
            refreshed = true;
            challengeName = LocalizationManager.Instance.GetLocalizedString(multiplayerData.CurrentDailyChallengeData.StaticData.ChallengeName);
            FillJerseyLabels();
            multiplayerData.CurrentDailyChallengeData.FetchCurrentLeaderboardsAndRanks(() => { ShowRanking(false, false, false); });
        }
    }

    /// <summary>
    /// With onlyAdd false, the list is rebuilt from the top page. With onlyAdd true, one page
    /// before the loaded window (atTheEnd false) or after it (atTheEnd true) is fetched and spliced
    /// in by AddRanking. The player's own row is refilled on every call.
    /// </summary>
    public void ShowRanking(bool onlyAdd, bool atTheEnd, bool withSound)
    {
        // Stops OnCreateNewRow from queueing more pages until BuildRanking or AddRanking clears
        // the flag.
        waitingBelvinia = true;
        if (withSound)
            SoundManager.Instance.PlaySound("MENU_SELECT");

        headerVictoriesOrPoints.text = LocalizationManager.Instance.GetLocalizedString("ID_RANK_VICTORIES");
        playerRank.labelRanking.text = multiplayerData.CurrentDailyChallengeData.Rank.ToString();
        playerRank.labelRider.text = PlayerProfile.Instance.UniqueTeamName;
        playerRank.labelTime.text = multiplayerData.CurrentDailyChallengeData.Score.ToString();

        SpriteLoader.LoadSprite(playerRank.flagImage, "flagssmall-gfx", GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality, false);
        SpriteLoader.LoadSprite(playerRank.jerseyImage, "teamjerseys-gfx", GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey.JerseyDataId.ToString(), false);

        if (onlyAdd)
        {
            // GetScores takes a zero-based offset, so row n is at offset n-1. Next page:
            // lastNumber 30 gives offset 30, which is rows 31-60. Previous page: firstNumber 41
            // gives offset max(0, 40-30) = 10 and count min(40, 30) = 30, which is rows 11-40.
            // firstNumber 11 gives offset 0 and count 10, which is rows 1-10, so a request never
            // reaches past row 1.
            int start = atTheEnd ? lastNumber : Mathf.Max(0, (firstNumber - 1) - PAGE_SIZE);
            int count = atTheEnd ? PAGE_SIZE : Mathf.Min((firstNumber - 1), PAGE_SIZE);

            multiplayerData.CurrentDailyChallengeData.GetScores(count, start, (scores) =>
            {
                AddRanking(scores, atTheEnd);
            });
        }
        else
        {
            multiplayerData.CurrentDailyChallengeData.GetScores(PAGE_SIZE, 0, (scores) =>
            {
                BuildRanking(scores);
            });
        }
    }

    /// <summary>
    /// Replaces the whole window with a fresh first page, numbering rows 1..n in the order the
    /// scores arrive. It then sizes the scroll to that range and starts or restarts it.
    /// </summary>
    private void BuildRanking(List<Selrolor.Belvinia.Entities.Score> rankings)
    {
        this.rowContainer.Pause();
        // A short first page means the leaderboard has ended. With 20 scores the bound is 19, so
        // in OnCreateNewRow (lastNumber - 1) = 19 is not below it and no next page is requested. A
        // full page leaves the end unknown.
        if (rankings.Count < PAGE_SIZE) lastLeaderboardRanking = rankings.Count - 1;
        else lastLeaderboardRanking = int.MaxValue;

        // Row views bound to the old entries are hidden and destroyed before the list is cleared.
        for (int i = 0; i < rankInfoList.Count; ++i)
        {
            if (rankInfoList[i].detail != null)
            {
                rankInfoList[i].detail.gameObject.SetActive(false);
                Destroy(rankInfoList[i].detail.gameObject);
            }
        }

        rankInfoList.Clear();
        for (int i = 0; i < rankings.Count; i++)
        {
            string nationality = null;
            string teamName = string.Empty;
            int jerseyId = -1;

            Selrolor.Belvinia.Entities.Profile profile = rankings[i].Profile;
            // A profile without properties keeps the defaults: no nationality, an empty team name
            // and jersey -1. A Jersey value that is not an integer makes int.Parse throw.
            if (profile != null && profile.Properties != null)
            {
                nationality = profile.Properties.ContainsKey("Nationality") ? profile.Properties["Nationality"].ToString() : null;
                jerseyId = profile.Properties.ContainsKey("Jersey") ? int.Parse(profile.Properties["Jersey"].ToString()) : -1;
                teamName = profile.Properties.ContainsKey("UniqueTeamName") ? profile.Properties["UniqueTeamName"].ToString() : string.Empty;
            }

            // The row number i + 1 is the position in the scroll and is kept separately from the
            // server's rank.
            rankInfoList.Add(new WeeklyEventMultiplayerRanking.RankInfo(i + 1, rankings[i].Rank.Value, teamName, rankings[i].Value.Value, jerseyId, nationality, null));
        }

        UpdateMaxRowValue();

        // The container is initialised only while it is active in the hierarchy. If it is not,
        // rowContainerInit stays false and the next build tries again.
        if (!rowContainerInit)
        {
            if (rowContainer.gameObject.activeInHierarchy)
            {
                rowContainer.Init();
                rowContainerInit = true;
            }
        }
        else { rowContainer.Restart(); rowContainer.Init(); }

        waitingBelvinia = false;
    }

    /// <summary>
    /// Splices one page into the window at its end or its start, numbering on from the current
    /// edge. It then trims the opposite side to RANKINGS_ROWS_MAX and updates the scroll range.
    /// </summary>
    private void AddRanking(List<Selrolor.Belvinia.Entities.Score> rankings, bool atTheEnd)
    {
        if (atTheEnd)
        {
            // Computed before the rows are appended: with lastNumber 60 and 10 scores, the bound
            // becomes 70.
            if (rankings.Count < PAGE_SIZE) lastLeaderboardRanking = lastNumber + rankings.Count;
            for (int i = 0; i < rankings.Count; i++)
            {
                string nationality = null;
                string teamName = string.Empty;
                int jerseyId = -1;

                Selrolor.Belvinia.Entities.Profile profile = rankings[i].Profile;
                if (profile != null && profile.Properties != null)
                {
                    nationality = profile.Properties.ContainsKey("Nationality") ? profile.Properties["Nationality"].ToString() : null;
                    jerseyId = profile.Properties.ContainsKey("Jersey") ? int.Parse(profile.Properties["Jersey"].ToString()) : -1;
                    teamName = profile.Properties.ContainsKey("UniqueTeamName") ? profile.Properties["UniqueTeamName"].ToString() : string.Empty;
                }

                // lastNumber is read again after each Add, so the numbers run on one by one: after
                // row 30, a page of 30 gets 31..60.
                rankInfoList.Add(new WeeklyEventMultiplayerRanking.RankInfo(lastNumber + 1, rankings[i].Rank.Value, teamName, rankings[i].Value.Value, jerseyId, nationality, null));
            }

            // Appending drops the oldest rows from the front: 90 rows plus 30 keeps rows 31..120.
            if (rankInfoList.Count > RANKINGS_ROWS_MAX)
                rankInfoList.RemoveRange(0, rankInfoList.Count - RANKINGS_ROWS_MAX);
        }
        else
        {
            // Walking backwards and inserting at index 0 keeps the page in server order.
            // firstNumber is read again after each insert, so with firstNumber 41 the last score
            // gets 40 and the first gets 11.
            for (int i = rankings.Count - 1; i >= 0; i--)
            {
                string nationality = null;
                string teamName = string.Empty;
                int jerseyId = -1;

                Selrolor.Belvinia.Entities.Profile profile = rankings[i].Profile;
                if (profile != null && profile.Properties != null)
                {
                    nationality = profile.Properties.ContainsKey("Nationality") ? profile.Properties["Nationality"].ToString() : null;
                    jerseyId = profile.Properties.ContainsKey("Jersey") ? int.Parse(profile.Properties["Jersey"].ToString()) : -1;
                    teamName = profile.Properties.ContainsKey("UniqueTeamName") ? profile.Properties["UniqueTeamName"].ToString() : string.Empty;
                }

                rankInfoList.Insert(0, new WeeklyEventMultiplayerRanking.RankInfo(firstNumber - 1, rankings[i].Rank.Value, teamName, rankings[i].Value.Value, jerseyId, nationality, null));
            }

            // Prepending drops rows from the back, so the window again holds at most 90 rows.
            if (rankInfoList.Count > RANKINGS_ROWS_MAX)
                rankInfoList.RemoveRange(RANKINGS_ROWS_MAX, rankInfoList.Count - RANKINGS_ROWS_MAX);
        }

        UpdateMaxRowValue();
        waitingBelvinia = false;
    }

    /// <summary>
    /// The scroll calls this for each row it creates. Near the top of the loaded window it asks for
    /// the previous page, and near the bottom for the next one, unless a request is pending. It
    /// then binds the row to its loaded entry.
    /// </summary>
    private void OnCreateNewRow(RectTransform rect, int elementNumber)
    {
        // With rows 31..120 loaded, creating row 50 (below 31 + 30) loads rows 1..30. The top
        // check comes first, so when both checks hold only the previous page is requested.
        if (firstNumber > 1 && elementNumber < (firstNumber + PAGE_SIZE) && !waitingBelvinia)
        {
            // Load previous page
            ShowRanking(true, false, false);
        }
        else if (((lastNumber - 1) < lastLeaderboardRanking) && elementNumber > (lastNumber - PAGE_SIZE) && !waitingBelvinia)
        {
            // Load next page
            ShowRanking(true, true, false);
        }

        // Linear search by row number; if that row is not loaded yet, the view is left as it was.
        WeeklyEventMultiplayerRanking.RankInfo rankInfo = null;
        for (int i = 0; i < rankInfoList.Count; ++i)
        {
            if (rankInfoList[i].number == elementNumber)
            {
                rankInfo = rankInfoList[i];
                break;
            }
        }

        if (rankInfo != null)
        {
            // The entry keeps a reference to its view so BuildRanking can destroy it on the next
            // rebuild.
            rankInfo.detail = rect.GetComponent<RankingDetailContainer>();
            rankInfo.detail.Build(elementNumber, rankInfo.rank, rankInfo.team, rankInfo.value, rankInfo.jerseyId, rankInfo.nationality, null, null);
        }
    }

    /// <summary>
    /// Limits the scroll to the row numbers that are currently loaded.
    /// </summary>
    private void UpdateMaxRowValue()
    {
        rowContainer.SetElementRange(firstNumber, lastNumber);
    }

    /// <summary>
    /// Fills the big rank label and the three reward tiers. A rank below 1 starts another fetch
    /// whose callback clears refreshed, so Update runs Refresh again once ranks arrive; until then
    /// the tiers stay as they were.
    /// </summary>
    private void FillJerseyLabels()
    {
        int rank = multiplayerData.CurrentDailyChallengeData.Rank;
        if (rank < 1)
        {
            multiplayerData.CurrentDailyChallengeData.FetchCurrentLeaderboardsAndRanks(() => { refreshed = false; });
            return;
        }

        // DestroyImmediate removes the old icons at once, before this call spawns new ones under
        // the same parents.
        for (int i = 0; i < bikePartsRewardsImagesList.Count; ++i)
            DestroyImmediate(bikePartsRewardsImagesList[i].gameObject);

        bikePartsRewardsImagesList.Clear();

        PrizeReward[] ranges = multiplayerData.CurrentDailyChallengeData.StaticData.Rewards;

        // Each reward's amounts are replaced in the shared static data: every key gets
        // rewardMultiplierByXPLevel times the player level, cast to uint, so a multiplier of 3 at
        // level 7 gives 21. The new value does not depend on the old one, so repeated calls give
        // the same result for the same level. This includes the same rewrite done in
        // DailyChallengeStartScreen.
        for (int j = 0; j < ranges.Length; ++j)
        {
            Selrolor.Belvinia.Entities.ItemsCollection reward = new Selrolor.Belvinia.Entities.ItemsCollection();
            foreach (KeyValuePair<string, uint> pair in ranges[j].reward)
                reward.Add(pair.Key, (uint)(ranges[j].rewardMultiplierByXPLevel * GameDataManager.Instance.PlayerStateData.Level));

            ranges[j].reward = reward;
        }

        string suffix = Helpers.GetRankSuffix(rank);

        rankLabel.text = string.Format("{0}<size=60><color=#EAB625FF>{1}</color></size>", rank, suffix);

        // Only the first three ranges are shown, and these fixed indexes need at least three.
        SetRankPosTextToLabel(firstTierPosLabel, firstTierRewardBackground, ranges[0].HighThreshold, ranges[0].LowThreshold, rank);
        SetRankPosTextToLabel(secondTierPosLabel, secondTierRewardBackground, ranges[1].HighThreshold, ranges[1].LowThreshold, rank);
        SetRankPosTextToLabel(thirdTierPosLabel, thirdTierRewardBackground, ranges[2].HighThreshold, ranges[2].LowThreshold, rank);

        SetRewardLabel(firstTierRewardLabel, firstTierRewardIcon, ranges[0].reward, BikeManager.GetAllPossibleRewards(multiplayerData.CurrentDailyChallengeData.StaticData.Rewards[0].bikeRewardsDataReference, multiplayerData.CurrentDailyChallengeData.StaticData.Rewards[0].bikeRewardsCountOverride), firstTierBikePartsRewardsIconsParent);
        SetRewardLabel(secondTierRewardLabel, secondTierRewardIcon, ranges[1].reward, BikeManager.GetAllPossibleRewards(multiplayerData.CurrentDailyChallengeData.StaticData.Rewards[1].bikeRewardsDataReference, multiplayerData.CurrentDailyChallengeData.StaticData.Rewards[1].bikeRewardsCountOverride), secondTierBikePartsRewardsIconsParent);
        SetRewardLabel(thirdTierRewardLabel, thirdTierRewardIcon, ranges[2].reward, BikeManager.GetAllPossibleRewards(multiplayerData.CurrentDailyChallengeData.StaticData.Rewards[2].bikeRewardsDataReference, multiplayerData.CurrentDailyChallengeData.StaticData.Rewards[2].bikeRewardsCountOverride), thirdTierBikePartsRewardsIconsParent);
    }

    /// <summary>
    /// The tier is highlighted in blue when highPos &lt;= rank &lt;= lowPos. With positions 1 to 3,
    /// rank 2 is highlighted and rank 4 gets the dim background.
    /// </summary>
    private void SetRankPosTextToLabel(TextMeshProUGUI label, RawImage background, int highPos, int lowPos, int rank)
    {
        label.text = WeeklyEventMyRanksScreen.GetRanksString(highPos, lowPos);
        background.color = rank >= highPos && rank <= lowPos ? new Color(0f, 0.3f, 0.71f, 1f) : new Color(0f, 0f, 0f, 0.43f);
    }

    /// <summary>
    /// Shows the currency amount for the tier and one icon for each possible bike-part reward. If
    /// both currencies are positive, the one visited later wins. If neither is, the label reads 0
    /// and the icon keeps its previous sprite.
    /// </summary>
    private void SetRewardLabel(TextMeshProUGUI label, Image icon, Selrolor.Belvinia.Entities.ItemsCollection reward, List<BikePartItemReward> possibleBikeRewards, RectTransform bikePartsIconsParent)
    {
        uint quantity = 0;
        if (reward != null)
        {
            foreach (KeyValuePair<string, uint> pair in reward)
            {
                if (pair.Key == "C_SOFT" && pair.Value > 0)
                {
                    icon.sprite = softCurrencyIcon;
                    quantity = pair.Value;
                }
                else if (pair.Key == "C_HARD" && pair.Value > 0)
                {
                    icon.sprite = hardCurrencyIcon;
                    quantity = pair.Value;
                }
            }
        }

        label.text = quantity.ToString();

        // New icons are recorded in bikePartsRewardsImagesList so the next FillJerseyLabels can
        // destroy them.
        for (int i = 0; i < possibleBikeRewards.Count; ++i)
        {
            GameObject bikePartRewardObj = Instantiate(bikePartsRewardPrefab, bikePartsIconsParent.transform, false);
            BikePartRewardUI bikePartRewardUI = bikePartRewardObj.GetComponent<BikePartRewardUI>();
            bikePartRewardUI.Setup(possibleBikeRewards[i]);
            bikePartsRewardsImagesList.Add(bikePartRewardUI);
        }
    }
}
