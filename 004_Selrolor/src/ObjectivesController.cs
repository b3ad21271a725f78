/*
 * Fills a competition details screen from the CompetitionStateData given to setStateData. The
 * screen shows the map image, recommended bike and team levels coloured by how far the player's
 * best levels fall short, stage-type thumbnails, allowed rider leagues, the first current
 * objective, performance stars and the next rewards. updateState draws all of this and wires the
 * claim button, whose handler calls Objectives.Claim with updateState as its callback. The
 * tutorial methods swap in fixed objectives, reward labels and a claim handler that grants XP
 * directly. blockClaimOnTutorial is shared by both claim paths so taps are ignored while a claim
 * is pending.
 */
using System;
using System.Collections.Generic;
using Selrolor.Authentication;
using Selrolor.FenvaLin;
using FenvaLin;
using FenvaLin.Localization;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Vectrosity;

public class ObjectivesController : MonoBehaviour {

	[SerializeField]
	private TextMeshProUGUI teamLevelRecomended;

    [SerializeField]
	private TextMeshProUGUI bikeLevelRecomended;

	[SerializeField]
	private List<Color> recommendedColors;

	[SerializeField]
	private GameObject acceptedGoldRiders;

	[SerializeField]
	private GameObject acceptedSilverRiders;

	[SerializeField]
	private GameObject acceptedBronzeRiders;

	[SerializeField]
	private List<StarView> starsPerformance;

	[SerializeField]
	private Image competitionMap;

	[SerializeField]
	private TextMeshProUGUI etapesCountLabel;

	[SerializeField]
	private GameObject typeOfStageListingPrefab;

	[SerializeField]
	private RectTransform typeOfStagesListingElementsParent;

	[SerializeField]
	private GameObject allObjectivesDoneContainer;

	[SerializeField]
	private GameObject standardPerformanceContainer;

	[SerializeField]
	private GameObject standardObjectivesContainer;

	[SerializeField]
	private GameObject standardRewardsContainer;

	[SerializeField]
	private TextMeshProUGUI objectiveLabel;

	[SerializeField]
	private SingleObjectiveController objective;

	[SerializeField]
	private TextMeshProUGUI rewardsLabel;

	[SerializeField]
	private TextMeshProUGUI rewardSoftCurrency;

	[SerializeField]
	private TextMeshProUGUI rewardXp;

	[SerializeField]
	private RectTransform bikePartsRewardsIconsParent;

	[SerializeField]
	private GameObject bikePartsRewardPrefab;

	[SerializeField]
	private Button claimButton;

	[SerializeField]
	private GameObject continueToNextCompetitionButton;

	[SerializeField]
	private GameObject backButton;

    /// <summary>
    /// Advanced by afterClaim once the tutorial XP grant completes; may be left null.
    /// </summary>
    public AbstractOutgameTutorialScenario ClaimTutorial;

    /// <summary>
    /// While true, SetContinueButton keeps the continue button hidden.
    /// </summary>
    public bool TutorialEnabled = false;
    private CompetitionStateData competitionStateData;
    /// <summary>
    /// Set while a claim is pending so further taps on the claim button do nothing; cleared when
    /// updateState runs again or afterClaim is called.
    /// </summary>
    private bool blockClaimOnTutorial = false;

    /// <summary>
    /// Thumbnails built for the competition whose id is stored in the next field; they are rebuilt
    /// only when a different competition is shown.
    /// </summary>
    private List<CompetitionThumbView> typeOfStagesListingElements = new List<CompetitionThumbView>();
    private int etapeTypeListingInstantiatedForCompetitionId;
    /// <summary>
    /// Reward icons from the last SetRewards call, destroyed before each rebuild.
    /// </summary>
    private List<BikePartRewardUI> bikePartsRewardsImagesList = new List<BikePartRewardUI>();

    /// <summary>
    /// Polls the profile flag every frame and clears it right after opening the season-over modal,
    /// so the modal opens once each time the flag is raised.
    /// </summary>
    void LateUpdate()
    {
        if (Singleton<PlayerProfile>.Instance.ShowSeasonEndPopup == true)
        {
            ScreenManager.Instance.SeasonOverModal.Setup(null);
            Singleton<PlayerProfile>.Instance.ShowSeasonEndPopup = false;
        }
    }

    /// <summary>
    /// The claim button is hidden before updateState, which shows it again only when something can
    /// be claimed.
    /// </summary>
    internal void setStateData(CompetitionStateData _competitionStateData)
    {
        competitionStateData = _competitionStateData;
        claimButton.gameObject.SetActive(false);
        updateState();
    }

    private void updateState()
	{
        SpriteLoader.LoadSprite(competitionMap, competitionStateData.StaticData.ImageBundleName, competitionStateData.StaticData.ImageName);

        SetRecommendedTeamAndBikeLevels();
        InstantiateStagesTypeListing();

        SetAcceptedRiderTypes(competitionStateData.StaticData.AllowedRiders);

		// With all objectives done, only the summary container is shown and stars are filled;
		// otherwise the objectives and rewards panels are shown. The standard performance
		// container stays hidden in both branches.
		if (competitionStateData.Objectives.AllDone) 
		{
			allObjectivesDoneContainer.SetActive (true);
			standardPerformanceContainer.SetActive (false);
			standardObjectivesContainer.SetActive (false);
			standardRewardsContainer.SetActive (false);

			for (int i = 0; i < competitionStateData.Objectives.Performance; i++) 
			{
				starsPerformance[i].fill ();
			}
		} 
		else 
		{
			allObjectivesDoneContainer.SetActive (false);
			standardPerformanceContainer.SetActive (false);
			standardObjectivesContainer.SetActive (true);
			standardRewardsContainer.SetActive (true);
		}

        objectiveLabel.text = competitionStateData.StaticData.Name;
        rewardsLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_REWARDS_TITLE");

        SetObjectives();
        SetPerformanceStars();
        SetRewards();
        // updateState is also the callback passed to Objectives.Claim, so reaching this line
        // releases the block set by the click handler.
        blockClaimOnTutorial = false;
        if (competitionStateData.Objectives.IsThereAnythingToClaim ()) 
		{
			// Listeners are removed first because updateState runs again after every claim;
			// without this each redraw would stack another handler on the same button.
			claimButton.onClick.RemoveAllListeners();
            claimButton.gameObject.SetActive(true);
            claimButton.onClick.AddListener(() =>
            {
                if (blockClaimOnTutorial)
                    return;

                SoundManager.Instance.PlaySound("CLAIM_REWARD");
                // Checked again at click time because the state may have changed since the handler
                // was wired; the button is hidden either way.
                if (competitionStateData.Objectives.IsThereAnythingToClaim())
                {
                    blockClaimOnTutorial = true;
                    competitionStateData.Objectives.Claim(updateState);
                }
                claimButton.gameObject.SetActive(false);
            });
        } 
		else {
            claimButton.gameObject.SetActive(false);
        }
        (ScreenManager.Instance as FENVALINScreenManager).updateUI();
        // Must run after the claim button's visibility is settled, because SetContinueButton reads
        // it.
        SetContinueButton();
    }

	public void LeaveCompetition()
	{
		CompetitionStateData.SkipToNextCompetition(3);
	}

	public void ContinueToNextCompetitionClicked()
	{
		// The focus flag is set before GoToUILevel is called; the player's current season
		// competition is then selected and the top bar title set to the ID_CAREER key.
		ScreenManager.Instance.FocusOnCurrentCareerStep = true;
		ScreenManager.Instance.GoToUILevel (3, 1, null);
		GameDataManager.Instance.CareerStateData.SetSelectedCompetition (Singleton<PlayerProfile>.Instance.GetSeasonCurrentCompetitionId());
        (ScreenManager.Instance as FENVALINScreenManager).topUI.ChangeCurrentScreenName("ID_CAREER", true, false);
    }

    private void SetContinueButton()
	{
		// The button shows only when the tutorial is off, the claim button is not active in the
		// hierarchy, and this competition is not the season's current one: viewing competition 5
		// while the current one is 6, with nothing to claim, shows it.
		CompetitionStateData nextCompetitionData = GameDataManager.Instance.CareerStateData.FindCompetition(Singleton<PlayerProfile>.Instance.GetSeasonCurrentCompetitionId());
		continueToNextCompetitionButton.SetActive (!TutorialEnabled && claimButton.gameObject.activeInHierarchy == false && competitionStateData.StaticData.CompetitionId != nextCompetitionData.StaticData.CompetitionId);
	}

	private void SetAcceptedRiderTypes(List<LeagueCategory> list)
	{
		// All three badges are hidden first so badges from a previously shown competition do not
		// remain; ANY and unlisted values turn none on, and duplicates only re-enable the same
		// badge.
		acceptedBronzeRiders.SetActive (false);
		acceptedSilverRiders.SetActive (false);
		acceptedGoldRiders.SetActive (false);

		foreach (var riderType in list) 
		{
			switch (riderType) 
			{
			case LeagueCategory.ANY:
				break;
			case LeagueCategory.BRONZE:
				acceptedBronzeRiders.SetActive (true);
				break;
			case LeagueCategory.SILVER:
				acceptedSilverRiders.SetActive (true);
				break;
			case LeagueCategory.GOLD:
				acceptedGoldRiders.SetActive (true);
				break;
			default:
				break;
			}
		}
	}

	private void InstantiateStagesTypeListing()
	{
		// Rebuilt only when the competition id differs from the one the listing was built for, so
		// redraws after a claim keep the existing thumbnails.
		if (etapeTypeListingInstantiatedForCompetitionId != competitionStateData.StaticData.CompetitionId) 
		{
			etapeTypeListingInstantiatedForCompetitionId = competitionStateData.StaticData.CompetitionId;

			if (typeOfStagesListingElements != null && typeOfStagesListingElements.Count > 0) 
			{
				for (int i = 0; i < typeOfStagesListingElements.Count; i++) 
				{
					// DestroyImmediate removes the old thumbnails at once, before new ones are
					// added to the same parent in this frame.
					DestroyImmediate (typeOfStagesListingElements [i].gameObject);
				}
				typeOfStagesListingElements.Clear ();
			}

			// Thumbnails appear in the order of these calls, and a type with a count of zero gets
			// none: 2 flat stages and 0 mountain stages yield only a flat thumbnail.
			InstantiateStageTypeListingElementIfNeeded (EtapeSubType.TIME_TRIAL, competitionStateData.StaticData.NumberOfSoloTimeTrials);
			InstantiateStageTypeListingElementIfNeeded (EtapeSubType.TEAM_TIME_TRIAL, competitionStateData.StaticData.NumberOfTeamTimeTrials);
			InstantiateStageTypeListingElementIfNeeded (EtapeSubType.NORMAL_FLAT, competitionStateData.StaticData.NumberOfFlatStages);
			InstantiateStageTypeListingElementIfNeeded (EtapeSubType.CLOBBERSTONE, competitionStateData.StaticData.NumberOfClobberstoneStages);
			InstantiateStageTypeListingElementIfNeeded (EtapeSubType.NORMAL_BUMPY, competitionStateData.StaticData.NumberOfAccidentalStages);
			InstantiateStageTypeListingElementIfNeeded (EtapeSubType.NORMAL_MOUNTAIN, competitionStateData.StaticData.NumberOfMountainStages);

			// The total is taken from the etape list itself, not summed from the per-type counts
			// above.
			etapesCountLabel.text = competitionStateData.StaticData.EtapeStaticDataList.Count.ToString ();
		}
	}

    private void InstantiateStageTypeListingElementIfNeeded(EtapeSubType type, int numberOfStages)
	{
		if (numberOfStages > 0) 
		{
			GameObject goo = Instantiate (typeOfStageListingPrefab, default(Vector2), Quaternion.identity);
			// worldPositionStays false keeps the prefab's local layout under the new parent.
			goo.transform.SetParent (typeOfStagesListingElementsParent, false);

			CompetitionThumbView comView = goo.GetComponent<CompetitionThumbView> ();
			comView.SetNumberOfEtapes(type, numberOfStages);
			typeOfStagesListingElements.Add (comView);
		}
	}

	private void SetRecommendedTeamAndBikeLevels()
	{
		int playerBikeLevel = GameDataManager.Instance.PlayerStateData.GetBestTeamBikeLevel();
		int playerTeamLevel = GameDataManager.Instance.PlayerStateData.GetBestTeamLevel();

        int playerSeasonNumber = Singleton<PlayerProfile>.Instance.GetSeasonNumber();
        // Recommended values grow geometrically with the season: base 10, multiplier 1.1 and
        // season 3 give 10 × 1.1² = 12.1, rounded up to 13. In season 1 the exponent is 0 and the
        // base is shown unchanged.
        int recL = Mathf.CeilToInt(competitionStateData.StaticData.RecommendedBikeLevel * Mathf.Pow(competitionStateData.StaticData.RecommendedBikeLevelSeasonMultiplier, (playerSeasonNumber - 1)));
        int recR = Mathf.CeilToInt(competitionStateData.StaticData.RecommendedTeamRating * Mathf.Pow(competitionStateData.StaticData.RecommendedTeamLevelSeasonMultiplier, (playerSeasonNumber - 1)));

        // These hold colour tiers, not levels; only recL and recR are displayed as text.
        int recBikeLevel = GetRecommentedValueColor(playerBikeLevel, recL);
        int recTeamLevel = GetRecommentedValueColor(playerTeamLevel, recR);

        bikeLevelRecomended.color = GetRecommentedValueColor(recBikeLevel, recommendedColors);
        teamLevelRecomended.color = GetRecommentedValueColor(recTeamLevel, recommendedColors);


        bikeLevelRecomended.text = recL.ToString();
        teamLevelRecomended.text = recR.ToString();
    }

    /// <summary>
    /// Returns tier 2 when the recommendation exceeds the current value by more than 8, tier 1 when
    /// it exceeds it by more than 4, else 0. With current 10, a recommendation of 19 gives 2, 15
    /// gives 1 and 14 gives 0.
    /// </summary>
    public static int GetRecommentedValueColor(int current, int recommended)
    {
        if (recommended > current + 8)
            return 2;
        if (recommended > current + 4)
            return 1;
        return 0;
    }

    /// <summary>
    /// Maps a tier to its colour, using white for any index outside the list, including when the
    /// list is empty.
    /// </summary>
    public static Color GetRecommentedValueColor(int index, List<Color> colors)
    {
        if (index >= 0 && index < colors.Count)
            return colors[index];

        return Color.white;
    }

    private void SetObjectives()
    {
        List<CompetitionObjectivesSingleData> objectivesCurrent = competitionStateData.Objectives.GetCurrentObjectives();

        // Only the first current objective is drawn; with none, the previously drawn objective
        // stays on screen.
        if (objectivesCurrent.Count > 0)
            objective.drawObjective(objectivesCurrent[0], competitionStateData.StaticData.Type);
    }

    private void SetPerformanceStars() {
		for (int i = 0; i < starsPerformance.Count; i++) 
		{
			// All stars are cleared first so a lower performance after a redraw does not leave
			// extra stars filled.
			starsPerformance [i].unfill ();
		}
		for (int i = 0; i < competitionStateData.Objectives.Performance; i++) 
		{
			starsPerformance [i].fill ();
		}
	}

	private void SetRewards() {
        rewardXp.text = competitionStateData.Objectives.GetNextLevelRewardExperience().ToString();
        rewardSoftCurrency.text = competitionStateData.Objectives.GetNextLevelRewardSoftCurrency().ToString();

        // Previous icons are destroyed before new ones are created so repeated redraws do not
        // stack them.
        for (int i = 0; i < bikePartsRewardsImagesList.Count; i++) {
            DestroyImmediate(bikePartsRewardsImagesList[i].gameObject);
		}
        bikePartsRewardsImagesList.Clear();

        // While something can be claimed, the icons show the rewards already selected for that
        // claim; otherwise they preview every part possible from the reward config and count at
        // index 4.
        List<BikePartItemReward> possibleBikeParts = competitionStateData.Objectives.IsThereAnythingToClaim() ? competitionStateData.Objectives.SelectedBikeRewards : BikeManager.GetAllPossibleRewards(competitionStateData.StaticData.ObjectivesStaticData.RewardBikeConfig[4], competitionStateData.StaticData.ObjectivesStaticData.RewardBikeCount[4]);
        for (int i = 0; i < possibleBikeParts.Count; i++) {
            GameObject goo = Instantiate(bikePartsRewardPrefab, bikePartsRewardsIconsParent.transform, false);
            BikePartRewardUI view = goo.GetComponent<BikePartRewardUI>();
            view.Setup(possibleBikeParts[i]);
            bikePartsRewardsImagesList.Add(view);
        }
	}
    public void ShowBackButton(bool show = true)
    {
        backButton.gameObject.SetActive(show);
    }
   
    /// <summary>
    /// Overrides the reward labels with tutorial values: XP shows 20 and soft currency shows the
    /// C_SOFT amount from the first level's rewards. Each label is changed only when the real next
    /// reward is above zero, and soft stays 0 if no entry has that key. The first star is then
    /// filled.
    /// </summary>
    internal void TutorialRewards()
    {
        uint soft = 0;

        foreach (KeyValuePair<string, uint> item in  GameDataManager.Instance.LevelStaticData.RewardsForLevels[0])
        {
            if (item.Key == "C_SOFT")
            {
                soft = item.Value;
            }
        }

        if (competitionStateData.Objectives.GetNextLevelRewardExperience() > 0)
        {
            rewardXp.text = "20";
        }
        if (competitionStateData.Objectives.GetNextLevelRewardSoftCurrency() > 0)
        {
            rewardSoftCurrency.text = soft.ToString();
        }

        for (int i = 0; i < 1; i++)
        {
            starsPerformance[i].fill();
        }
    }
    
    /// <summary>
    /// Puts the screen in the tutorial's finished state, showing all three tutorial objectives
    /// complete. The claim button is rewired to grant tutorial XP and open the level-up popup
    /// instead of calling Objectives.Claim.
    /// </summary>
    internal void TutorialMode()
    {
        List<CompetitionObjectivesSingleData> list = getTutorialCompleteObjectives();
        if (list.Count > 0)
            objective.drawObjective(list[0], competitionStateData.StaticData.Type);

        // Replaces any handler added earlier by updateState.
        claimButton.onClick.RemoveAllListeners();
        claimButton.gameObject.SetActive(true);
        claimButton.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlaySound("CLAIM_REWARD");
            TutorialClaim();
            (ScreenManager.Instance as FENVALINScreenManager).updateUI();
            (ScreenManager.Instance as FENVALINScreenManager).openTutorialLevelUp();
        });
        
        TutorialRewards();
        SetContinueButton();
    }
    /// <summary>
    /// Shows the tutorial objectives at zero progress and leaves the claim button as it is; of the
    /// three objectives built, only the first is drawn.
    /// </summary>
    internal void TutorialModeFirst()
    {
        List<CompetitionObjectivesSingleData> list = getTutorialObjectives();
        if (list.Count > 0)
            objective.drawObjective(list[0], competitionStateData.StaticData.Type);
        SetContinueButton();
    }
    /// <summary>
    /// Grants the XP needed to pass level index 0 and keeps the shared block set until afterClaim
    /// runs, so a second tap before the callback does nothing.
    /// </summary>
    internal void TutorialClaim()
    {
        if(blockClaimOnTutorial)
            return;
        blockClaimOnTutorial = true;
        GameDataManager.Instance.PlayerStateData.GrantXP(GameDataManager.Instance.LevelStaticData.ExpRequiredForNextLevel[0], afterClaim, true);
    }
    /// <summary>
    /// Callback of the XP grant: advances the tutorial scenario if one is set, then releases the
    /// claim block.
    /// </summary>
    internal void afterClaim()
    {
        if (ClaimTutorial != null)
        {
            ClaimTutorial.Next();
        }
        blockClaimOnTutorial = false;
    }
    /// <summary>
    /// Builds the three tutorial objectives at 0 of 1; getTutorialCompleteObjectives below builds
    /// the same three at 1 of 1.
    /// </summary>
    private List<CompetitionObjectivesSingleData> getTutorialObjectives()
    {

        List<CompetitionObjectivesSingleData> objectivesCurrent = new List<CompetitionObjectivesSingleData>();

        CompetitionObjectivesSingleData objective1 = new CompetitionObjectivesSingleData();
        objective1.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_1;
        objective1.CurrentValue = 0;
        objective1.TargetValue = 1;

        CompetitionObjectivesSingleData objective2 = new CompetitionObjectivesSingleData();
        objective2.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_2;
        objective2.CurrentValue = 0;
        objective2.TargetValue = 1;

        CompetitionObjectivesSingleData objective3 = new CompetitionObjectivesSingleData();
        objective3.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_3;
        objective3.CurrentValue = 0;
        objective3.TargetValue = 1;

        objectivesCurrent.Add(objective1);
        objectivesCurrent.Add(objective2);
        objectivesCurrent.Add(objective3);

        return objectivesCurrent;
    }
    private List<CompetitionObjectivesSingleData> getTutorialCompleteObjectives()
    {

        List<CompetitionObjectivesSingleData> objectivesCurrent = new List<CompetitionObjectivesSingleData>();

        CompetitionObjectivesSingleData objective1 = new CompetitionObjectivesSingleData();
        objective1.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_1;
        objective1.CurrentValue = 1;
        objective1.TargetValue = 1;

        CompetitionObjectivesSingleData objective2 = new CompetitionObjectivesSingleData();
        objective2.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_2;
        objective2.CurrentValue = 1;
        objective2.TargetValue = 1;

        CompetitionObjectivesSingleData objective3 = new CompetitionObjectivesSingleData();
        objective3.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_3;
        objective3.CurrentValue = 1;
        objective3.TargetValue = 1;

        objectivesCurrent.Add(objective1);
        objectivesCurrent.Add(objective2);
        objectivesCurrent.Add(objective3);
        return objectivesCurrent;
    }
    
}
