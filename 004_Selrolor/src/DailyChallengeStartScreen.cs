/*
 * Drives the daily-challenge start panel from Update. Every frame it refreshes the countdown; for
 * 15 minutes after the challenge ends it switches to a rewards-pending state, and after that it
 * asks to move to the rewards screen. Reward tiers are rebuilt once per challenge ID, and the name
 * and participation count are set once per instance. All of this waits until server time is
 * synced.
 */
using System;
using Selrolor.FenvaLin;
using FenvaLin.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class DailyChallengeStartScreen : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI eventNameLabel;
    [SerializeField] private TextMeshProUGUI eventDescriptionLabel;
    [SerializeField] private TextMeshProUGUI timeLeftLabel;
    [SerializeField] private TextMeshProUGUI participationsLabel;
    [SerializeField] private System.Collections.Generic.List<TextMeshProUGUI> rewardsRanks;
    [SerializeField] private System.Collections.Generic.List<TextMeshProUGUI> rewardsQuantitySoft;
    [SerializeField] private System.Collections.Generic.List<TextMeshProUGUI> rewardsQuantityHard;
    [SerializeField] private System.Collections.Generic.List<RectTransform> bikePartsRewardsIconsParent;
    [SerializeField] private UnityEvent changeToRewardsScreenDelegate;
    [SerializeField] GameObject bikePartsRewardPrefab;
    [SerializeField] GameObject goButton;

    /// <summary>
    /// Set once the name and participation labels are filled; nothing in this class clears it after
    /// Start.
    /// </summary>
    private bool nameInitialized;
    /// <summary>
    /// ID of the challenge whose reward tiers are on screen; a different ChallengeID makes Update
    /// rebuild them.
    /// </summary>
    private string rewardsInitializedForEventId = "0";

    System.Collections.Generic.List<BikePartRewardUI> bikePartsRewardsImagesList = new System.Collections.Generic.List<BikePartRewardUI>();

    private void Start()
    {
        nameInitialized = false;
    }

    private void Update()
    {
        MultiplayerStateData multiplayerData = GameDataManager.Instance.MultiplayerStateData;

        // Shown by default on every frame and hidden again below only during the grace period.
        goButton.SetActive(true);
        if (ServerTime.IsUpdated)
        {
            TimeSpan libraryTimeLeft = multiplayerData.DailyChallengeTimeLeft();
            if (libraryTimeLeft >= TimeSpan.Zero)
            {
                timeLeftLabel.text = Helpers.GetTimeLeftString(libraryTimeLeft);
            }
            else
            {
                DateTime lLibraryEndDate = multiplayerData.DailyChallengeEndDate();
                // The grace period runs 15 minutes past the end date: with an end at 12:00 and the
                // time now 12:05, 10 minutes are left.
                TimeSpan gracePeriod = new TimeSpan(0, 15, 0) - (ServerTime.Now - lLibraryEndDate);

                if (gracePeriod >= TimeSpan.Zero)
                {
                    timeLeftLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_REWARDS_TITLE") + " " +
                        LocalizationManager.Instance.GetLocalizedString("ID_LEAGUE_GROUP_TOP_REWARDS_TIMER") + " " +
                        Helpers.GetTimeLeftString(gracePeriod);
                    goButton.SetActive(false);
                }
                else
                {
                    // Once the grace period is over, this is invoked on every frame the screen
                    // stays active.
                    if (changeToRewardsScreenDelegate != null)
                        changeToRewardsScreenDelegate.Invoke();
                }
            }

            DailyChallengeStaticData data = multiplayerData.CurrentDailyChallengeData?.StaticData;
            // The rewritten amounts replace those in the shared static data: every key becomes
            // rewardMultiplierByXPLevel times the player level. DailyChallengeMyRankScreen applies
            // the same rewrite, so the result does not depend on which screen runs first.
            if (data != null && !rewardsInitializedForEventId.Equals(data.ChallengeID))
            {
                for (int i = 0; i < data.Rewards.Length; i++)
                {
                    Selrolor.Belvinia.Entities.ItemsCollection reward = new Selrolor.Belvinia.Entities.ItemsCollection();
                    foreach (System.Collections.Generic.KeyValuePair<string, uint> pair in data.Rewards[i].reward)
                        reward.Add(pair.Key, (uint)(data.Rewards[i].rewardMultiplierByXPLevel * GameDataManager.Instance.PlayerStateData.Level));

                    data.Rewards[i].reward = reward;
                }

                // The display needs at least three rewards and three entries in each label list
                // and parent list.
                rewardsRanks[0].text = WeeklyEventMyRanksScreen.GetRanksString(data.Rewards[0].HighThreshold, data.Rewards[0].LowThreshold);
                rewardsRanks[1].text = WeeklyEventMyRanksScreen.GetRanksString(data.Rewards[1].HighThreshold, data.Rewards[1].LowThreshold);
                rewardsRanks[2].text = WeeklyEventMyRanksScreen.GetRanksString(data.Rewards[2].HighThreshold, data.Rewards[2].LowThreshold);

                // Old icons are destroyed at once so that only the new ones remain under the
                // parents.
                for (int i = 0; i < bikePartsRewardsImagesList.Count; ++i)
                    DestroyImmediate(bikePartsRewardsImagesList[i].gameObject);
                bikePartsRewardsImagesList.Clear();

                for (int j = 0; j < 3; j++)
                {
                    // Amounts are read from the rewritten collection, so they show the
                    // level-scaled values.
                    int quantitySoft = (int)MultiEventData.GetMyJerseyCurrencyReward(data.Rewards[j].reward, "C_SOFT");
                    int quantityHard = (int)MultiEventData.GetMyJerseyCurrencyReward(data.Rewards[j].reward, "C_HARD");
                    rewardsQuantitySoft[j].text = quantitySoft.ToString();
                    rewardsQuantityHard[j].text = quantityHard.ToString();

                    var bikeRewards = Selrolor.FenvaLin.BikeManager.GetAllPossibleRewards(data.Rewards[j].bikeRewardsDataReference, data.Rewards[j].bikeRewardsCountOverride);
                    for (int i = 0; i < bikeRewards.Count; ++i)
                    {
                        GameObject bikePartRewardObj = Instantiate(bikePartsRewardPrefab, bikePartsRewardsIconsParent[j].transform, false);
                        BikePartRewardUI bikePartRewardUI = bikePartRewardObj.GetComponent<BikePartRewardUI>();
                        bikePartRewardUI.Setup(bikeRewards[i]);
                        bikePartsRewardsImagesList.Add(bikePartRewardUI);
                    }
                }

                rewardsInitializedForEventId = data.ChallengeID;
            }

            // The participation count is read only once, so this label keeps its first value for
            // the life of the instance.
            if (!nameInitialized && multiplayerData.CurrentDailyChallengeData != null && multiplayerData.CurrentDailyChallengeData.StaticData != null)
            {
                nameInitialized = true;

                eventNameLabel.text = LocalizationManager.Instance.GetLocalizedString(multiplayerData.CurrentDailyChallengeData.StaticData.ChallengeName);
                participationsLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_YOUR_PARTICIPATION") + ": " + multiplayerData.CurrentDailyChallengeData.Participations + "/" + multiplayerData.CurrentDailyChallengeData.StaticData.MaxParticipations;
            }
        }
        else
        {
            // Until server time is synced, only a loading text is shown, and the rewards and name
            // wait as well.
            timeLeftLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LOADING");
        }
    }

    public void Setup()
    {
    }
}
