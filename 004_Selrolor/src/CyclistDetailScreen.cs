/*
 * Drives a cyclist detail screen with three tabs on one horizontally scrolling strip. The info tab
 * shows skill gauges, the rider tab shows the profile, level stars and bike parts, and the
 * statistics tab shows one table cell per competition. Setup fills every tab from a CyclistData
 * and an optional CyclistStatisticData, then moves to the rider tab. Tab state is held in tabId,
 * scrollTween and isScrollViewTouched. The tab buttons and Setup call SetTabsButtonState, which
 * tweens the content. Dragging clears the tween, so Update can snap to the nearest tab once the
 * drag ends and scrolling slows down.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using FENVALIN.Map;


using FenvaLin;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement;
using FenvaLin.TeamManagement;
using FenvaLin.UI.Competition;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using static Helpers;

public class CyclistDetailScreen : AbstractScreen
{
    [SerializeField]
    private RectTransform ScrollViewContent;
    [SerializeField]
    private ScrollRect ScrollView;

    [SerializeField]
    private TextMeshProUGUI cyclistNameTitleLabelDetails;
    [SerializeField]
    private TextMeshProUGUI cyclistNameTitleLabel;
    [SerializeField]
    private TextMeshProUGUI cyclistNameTitleLabelStats;

    [Header("Pins")]
    [SerializeField]
    private GameObject infoButtonActive;
    [SerializeField]
    private GameObject infoButtonUnactive;
    [SerializeField]
    private GameObject riderButtonActive;
    [SerializeField]
    private GameObject riderButtonUnactive;
    [SerializeField]
    private GameObject statisticsButtonActive;
    [SerializeField]
    private GameObject statisticsButtonUnactive;

    [Header("Info content")]
    [SerializeField]
    private List<CyclistDetailsPopupSkillGauge> skillGauges;

    [Header("Rider content")]
    [SerializeField]
    private TextMeshProUGUI specialityLabel;
    [SerializeField]
    private TextMeshProUGUI rarityLabel;
    [SerializeField]
    private TextMeshProUGUI ageLabel;
    [SerializeField]
    private TextMeshProUGUI weightLabel;
    [SerializeField]
    private TextMeshProUGUI heightLabel;
    [SerializeField]
    private TextMeshProUGUI nationalityLabel;
    [SerializeField]
    private TextMeshProUGUI levelLabel;
    [SerializeField]
    private TextMeshProUGUI overallSkillsLabel;
    [SerializeField]
    private Image rarityLeft;
    [SerializeField]
    private Image rarityRight;
    [SerializeField]
    private Image flag;
    [SerializeField]
    private Image portrait;
    [SerializeField]
    private Image specialityIcon;

    [SerializeField]
    private Image starImageFill_1;
    [SerializeField]
    private Image starImageFill_2;
    [SerializeField]
    private Image starImageFill_3;
    [SerializeField]
    private Image starImageFill_4;
    [SerializeField]
    private Image starImageFill_5;

    [SerializeField]
    private TextMeshProUGUI mountValue;
    [SerializeField]
    private TextMeshProUGUI flatValue;

    [Header("Bike content")]
    [SerializeField]
    private TextMeshProUGUI bikeLevel;
    [SerializeField]
    private TextMeshProUGUI bikeFrameLevel;
    [SerializeField]
    private TextMeshProUGUI bikeHandlebarLevel;
    [SerializeField]
    private TextMeshProUGUI bikePedalsLevel;
    [SerializeField]
    private TextMeshProUGUI bikeShiftersLevel;
    [SerializeField]
    private TextMeshProUGUI bikeWheelsLevel;
    [SerializeField]
    private Image bikeFrameImage;
    [SerializeField]
    private Image bikeHandlebarImage;
    [SerializeField]
    private Image bikePedalsImage;
    [SerializeField]
    private Image bikeShiftersImage;
    [SerializeField]
    private Image bikeWheelsImage;
    [SerializeField]
    private StatsPanelView flatEffectStat;
    [SerializeField]
    private StatsPanelView mountainEffectStat;
    [SerializeField]
    private StatsPanelView finishingEffectStat;
    [SerializeField]
    private StatsPanelView aerodynamicEffectStat;
    [SerializeField]
    private List<InBikePartView> bikePartViewList;
    [SerializeField]
    private List<Image> bikePartImageBgList;
    /// <summary>
    /// Background tints for bike part slots: blue for an idle slot, yellow for the selected one.
    /// </summary>
    private static readonly Color blueBike = new Color(58f / 255f, 189f / 255f, 241f / 255f);
    private static readonly Color yellowBike = new Color(251f / 255f, 215f / 255f, 39f / 255f);

    [Header("Statictics content")]
    [SerializeField]
    private TextMeshProUGUI victoriesLabel;
    [SerializeField]
    private TextMeshProUGUI podiumsLabel;
    [SerializeField]
    private TextMeshProUGUI statisticsNoDataLabel;
    [SerializeField]
    private RectTransform table;
    [SerializeField]
    private GameObject competitionsStatsPrefab;
    /// <summary>
    /// Every cell Setup created for the current cyclist, including the transparent padding cells,
    /// so the next Setup can destroy all of them.
    /// </summary>
    private List<CyclistDetailsStatistisTableCell> cells = new List<CyclistDetailsStatistisTableCell>();

    /// <summary>
    /// Flips on each StatisticsClicked. This makes the grid cell width alternate between its base
    /// value and one unit wider.
    /// </summary>
    private bool notUpdatedScrollViewTextsWorkaroundFlag;

    [Header("Sprites")]
    [SerializeField]
    private Sprite goldSprite;
    [SerializeField]
    private Sprite silverSprite;
    [SerializeField]
    private Sprite bronzeSprite;
    /// <summary>
    /// Horizontal scroll speed below which Update stops the inertia and snaps to a tab. It is
    /// compared against the absolute velocity.
    /// </summary>
    [SerializeField]
    private float scrollEndVelocityTrigger = 1000.0f;
    [SerializeField]
    private Sprite sprinterIcon;
    [SerializeField]
    private Sprite climberIcon;
    [SerializeField]
    private Sprite roulerIcon;
    [SerializeField]
    private Sprite baroudeurIcon;

	/// <summary>
	/// Index of the highlighted bike part, or -1 when none is highlighted.
	/// </summary>
	int lastPressedBikePart = -1;

    /// <summary>
    /// True between OnDraggingBegin and OnDraggingEnd. While it is true, Update does not snap.
    /// </summary>
    private bool isScrollViewTouched;
    
    /// <summary>
    /// Snapping only happens when scrollTween is null. SetTabsButtonState always assigns a tween,
    /// so only OnDraggingBegin clears it. After a drag is released and the speed drops below
    /// scrollEndVelocityTrigger, the snap starts a new tween. That blocks further snapping until
    /// the next drag.
    /// </summary>
    private void Update()
    {
        if(!isScrollViewTouched && scrollTween == null)
        {
            if (Mathf.Abs(ScrollView.velocity.x) < scrollEndVelocityTrigger)
            {
                ScrollView.StopMovement();
                // Picks the tab nearest to the content offset, using thresholds at one sixth of
                // the width. With a width of 1200, an x above 200 gives tab 0, an x below -200
                // gives tab 2, and anything between gives tab 1. Those thresholds sit halfway
                // between the resting positions of 400, 0 and -400 that SetTabsButtonState uses.
                int newTab = ScrollViewContent.anchoredPosition.x > ScrollViewContent.sizeDelta.x / 6 ? 0 : ScrollViewContent.anchoredPosition.x < -ScrollViewContent.sizeDelta.x / 6 ? 2 : 1;
                SetTabsButtonState(newTab);
            }
        }
    }

    /// <summary>
    /// Activates the screen's GameObject before the base load runs, so the screen is active while
    /// it loads.
    /// </summary>
    public override void startLoad(Action callback = null) {
        this.gameObject.SetActive(true);
		base.startLoad (callback);
    }

    /// <summary>
    /// Before returning the team management screen, this hides the top back button and sets the
    /// static CURRENT_PAGE of TeamManagmentScreen to 2.
    /// </summary>
    public override AbstractScreen CustomPrevScreen(){
        (ScreenManager.Instance as FENVALINScreenManager).topUI.HideBackButton();
        TeamManagmentScreen.CURRENT_PAGE = 2;
        return (ScreenManager.Instance as FENVALINScreenManager).TeamManagment;
    }

    /// <summary>
    /// cyclistData must not be null. statisticData may be null: the victory and podium counts then
    /// show "0" and the no-data label is shown. The statistics table is rebuilt from scratch on
    /// every call. The bike part highlight is cleared, and the view returns to the rider tab.
    /// </summary>
    public void Setup(CyclistData cyclistData, CyclistStatisticData statisticData)
    {
        isScrollViewTouched = false;
        
        CyclistStaticData data = cyclistData.StaticData;
        cyclistNameTitleLabelDetails.text = data.Name + " "+LocalizationManager.Instance.GetLocalizedString("ID_CYCLIST_DETAILS_INFO");
        cyclistNameTitleLabel.text = data.Name;
        cyclistNameTitleLabelStats.text = data.Name + " " + LocalizationManager.Instance.GetLocalizedString("ID_CYCLIST_DETAILS_STATISTICS");

        // RIDER

        specialityLabel.text = string.Empty;
        // specialityLabel is cleared first, so a type without a case leaves it empty. Such a type
        // also keeps the previous cyclist's specialityIcon sprite.
        switch (data.Type)
        {
            case CyclistType.SPRINTER:
                specialityLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_SPRINTER");
                specialityIcon.sprite = sprinterIcon;
                break;
            case CyclistType.BAROUDEUR:
                specialityLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BAROUDEUR");
                specialityIcon.sprite = baroudeurIcon;
                break;
            case CyclistType.ROULEUR:
                specialityLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_ROULEUR");
                specialityIcon.sprite = roulerIcon;
                break;
            case CyclistType.CLIMBER:
                specialityLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_CLIMBER");
                specialityIcon.sprite = climberIcon;
                break;
        }
        ageLabel.text = data.Age.ToString("0");
        weightLabel.text = data.Weight.ToString("0");
        heightLabel.text = data.Height.ToString("0");
        nationalityLabel.text = Helpers.GetLocalizedNationality(data.Nationality);
SpriteLoader.LoadSprite(flag, "flagssmall-gfx", data.Nationality);
SpriteLoader.LoadSprite(portrait, "portraits-gfx", data.Portrait);
        rarityLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_" + data.LeagueLevel.ToString().ToUpper());
        // A league level without a case keeps the previous cyclist's rarity sprites.
        switch (data.LeagueLevel)
        {
            case LeagueCategory.BRONZE:
                rarityLeft.sprite = bronzeSprite;
                rarityRight.sprite = bronzeSprite;
                break;
            case LeagueCategory.SILVER:
                rarityLeft.sprite = silverSprite;
                rarityRight.sprite = silverSprite;
                break;
            case LeagueCategory.GOLD:
                rarityLeft.sprite = goldSprite;
                rarityRight.sprite = goldSprite;
                break;
        }

        TrainingBenefits ben = TrainingManager.Instance.GetCurrentBenefitsForCyclist(data.CyclistId);
        float avg = (ben.FlatBenefit + ben.MountainBenefit) / 2f;
        levelLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LEVEL") + ": " + ben.CardLevel.ToString();
        overallSkillsLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_OVERALL_CARD_VALUE") + ": " + ((int)cyclistData.GetOverallValue()).ToString();

        // Each star covers ten card levels. fillAmount is clamped to the range 0 to 1, so stars
        // below the level show full and stars above it show empty. For example, CardLevel 23 gives
        // 2.3, 1.3, 0.3, -0.7 and -1.7, so two stars are full, the third is 30% full and the last
        // two are empty.
        starImageFill_1.fillAmount = (float)ben.CardLevel / 10f;
        starImageFill_2.fillAmount = (float)(ben.CardLevel - 10) / 10f;
        starImageFill_3.fillAmount = (float)(ben.CardLevel - 20) / 10f;
        starImageFill_4.fillAmount = (float)(ben.CardLevel - 30) / 10f;
        starImageFill_5.fillAmount = (float)(ben.CardLevel - 40) / 10f;

        mountValue.text = LocalizationManager.Instance.GetLocalizedString("ID_CYCLIST_MOUNTAIN") + ": " + ((int)cyclistData.StatMountainEaseWithTraining).ToString();
        flatValue.text = LocalizationManager.Instance.GetLocalizedString("ID_CYCLIST_FLAT") + ": " + ((int)cyclistData.StatFlatEaseWithTraining).ToString();

        float offensiveTeachEscapeWithTraining = cyclistData.TryToEscapeSkillWithTraining.AverageMainEffectWithTraining;
        float offensiveFollowEscapeWithTraining = cyclistData.FollowEscapeSkillWithTraining.AverageMainEffectWithTraining;
        float teachEffortWithTraining = cyclistData.PuttingEffortSkillWithTraining.AverageMainEffectWithTraining;
        float sprintSticingWithOtherWithTraining = cyclistData.SprintingWithTeammateSkillWithTraining.AverageMainEffectWithTraining;
        float offensiveGiveAllYouHaveWithTraining = cyclistData.GivingAllSkillWithTraining.AverageMainEffectWithTraining;
        float groupTrainWithTraining = cyclistData.CreateTrainSkillWithTraining.AverageMainEffectWithTraining;
        float attackWithTrainWithTraining = cyclistData.AttackWithTrainSkillWithTraining.AverageMainEffectWithTraining;
        float shareTheEffortsWithTraining = cyclistData.SharingEffortSkillWithTraining.AverageMainEffectWithTraining;
        float slipstreamingWithTraining = cyclistData.SlipstreamingSkillWithTraining.AverageMainEffectWithTraining;
        float matchThePacePeletonWithTraining = cyclistData.PelotonSkillWithTraining.AverageMainEffectWithTraining;

        // Each gauge gets a fixed localization key and one skill's average main effect with
        // training applied, so skillGauges needs at least ten entries in this order.
        skillGauges[0].SetValues("ID_ACTION_NAME_OFFENSIVE_TRY_ESCAPE",          offensiveTeachEscapeWithTraining,      0);
        skillGauges[1].SetValues("ID_ACTION_NAME_OFFENSIVE_FOLLOW_ESCAPE",       offensiveFollowEscapeWithTraining,     0);
        skillGauges[2].SetValues("ID_ACTION_NAME_ALONE_GROUP_SHARE_EFFORT",      teachEffortWithTraining,    0);
        skillGauges[3].SetValues("ID_ACTION_NAME_SPRINTING_SPRINT_BEHIND_SOMEONE",       sprintSticingWithOtherWithTraining,    0);
        skillGauges[4].SetValues("ID_ACTION_NAME_ALONE_OFFENSIVE_GIVE_ALL_YOU_HAVE",   offensiveGiveAllYouHaveWithTraining,   0);
        skillGauges[5].SetValues("ID_RIDER_DETAILS_CREATE_TRAIN",                groupTrainWithTraining,                0);
        skillGauges[6].SetValues("ID_ACTION_NAME_SPRINTING_ATTACK_WITH_TRAIN",             attackWithTrainWithTraining,           0);
        skillGauges[7].SetValues("ID_ACTION_NAME_GROUP_SHARE_EFFORT",          shareTheEffortsWithTraining,           0);
        skillGauges[8].SetValues("ID_RIDER_DETAILS_SLIPSTREAMING",              slipstreamingWithTraining,             0);
        skillGauges[9].SetValues("ID_ACTION_NAME_GROUP_MATCH_PACE",              matchThePacePeletonWithTraining,       0);

        // BIKE

        bikeLevel.text = LocalizationManager.Instance.GetLocalizedString("ID_BIKE_LEVEL") + " " + cyclistData.BikeData.GetOverallUpgradesLevel();

        // Shared separator for the part labels. It puts the localized level word between the part
        // name and the number, for example "FRAME Level 3".
        string level = " " + LocalizationManager.Instance.GetLocalizedString("ID_LEVEL") + " ";

        int frameLevel = cyclistData.BikeData.GetCurrentLevel(BikePartType.FRAME);
        int handlebarLevel = cyclistData.BikeData.GetCurrentLevel(BikePartType.HANDLEBAR);
        int pedalsLevel = cyclistData.BikeData.GetCurrentLevel(BikePartType.PEDAL);
        int shiftersLevel = cyclistData.BikeData.GetCurrentLevel(BikePartType.SHIFTER);
        int wheelsLevel = cyclistData.BikeData.GetCurrentLevel(BikePartType.WHEEL);

        this.bikeFrameLevel.text = LocalizationManager.Instance.GetLocalizedString("FRAME") + level + frameLevel;
        this.bikeHandlebarLevel.text = LocalizationManager.Instance.GetLocalizedString("HANDLEBAR") + level + handlebarLevel;
        this.bikePedalsLevel.text = LocalizationManager.Instance.GetLocalizedString("PEDAL") + level + pedalsLevel;
        this.bikeShiftersLevel.text = LocalizationManager.Instance.GetLocalizedString("SHIFTER") + level + shiftersLevel;
        this.bikeWheelsLevel.text = LocalizationManager.Instance.GetLocalizedString("WHEEL") + level + wheelsLevel;

        // Part levels start at 1, while the item list is indexed from 0. Level 1 therefore maps to
        // the first item, and each level must lie between 1 and the length of its list.
        BikePartItem frame = ItemDatabase.Instance.GetBikePartList(BikePartType.FRAME)[frameLevel - 1];
        BikePartItem handlebar = ItemDatabase.Instance.GetBikePartList(BikePartType.HANDLEBAR)[handlebarLevel - 1];
        BikePartItem pedals = ItemDatabase.Instance.GetBikePartList(BikePartType.PEDAL)[pedalsLevel - 1];
        BikePartItem shifters = ItemDatabase.Instance.GetBikePartList(BikePartType.SHIFTER)[shiftersLevel - 1];
        BikePartItem wheels = ItemDatabase.Instance.GetBikePartList(BikePartType.WHEEL)[wheelsLevel - 1];
SpriteLoader.LoadSprite(bikeFrameImage, frame.BundleName, frame.ImageName);
SpriteLoader.LoadSprite(bikeHandlebarImage, handlebar.BundleName, handlebar.ImageName);
SpriteLoader.LoadSprite(bikePedalsImage, pedals.BundleName, pedals.ImageName);
SpriteLoader.LoadSprite(bikeShiftersImage, shifters.BundleName, shifters.ImageName);
SpriteLoader.LoadSprite(bikeWheelsImage, wheels.BundleName, wheels.ImageName);
        
        // Each effect is shown as a share of its maximum from BikeStaticData. For example, 30 out
        // of 120 gives 0.25. The raw value and the maximum are also passed to the stat view.
        float flatEffect = (float)cyclistData.BikeData.FlatEffect / (float)GameDataManager.Instance.BikeStaticData.MaximumFlatEffect;
        float mountainEffect = (float)cyclistData.BikeData.MountainEffect / (float)GameDataManager.Instance.BikeStaticData.MaximumMountainEffect;
        float finishingEffect = (float)cyclistData.BikeData.FinishingEffect / (float)GameDataManager.Instance.BikeStaticData.MaximumFinishingEffect;
        float aerodynamicEffect = (float)cyclistData.BikeData.AerodynamicsEffect / (float)GameDataManager.Instance.BikeStaticData.MaximumAerodynamicsEffect;

        flatEffectStat.UpdateStats(cyclistData.BikeData.FlatEffect, GameDataManager.Instance.BikeStaticData.MaximumFlatEffect, flatEffect, 0);
        mountainEffectStat.UpdateStats(cyclistData.BikeData.MountainEffect, GameDataManager.Instance.BikeStaticData.MaximumMountainEffect, mountainEffect, 0);
        finishingEffectStat.UpdateStats(cyclistData.BikeData.FinishingEffect, GameDataManager.Instance.BikeStaticData.MaximumFinishingEffect, finishingEffect, 0);
        aerodynamicEffectStat.UpdateStats(cyclistData.BikeData.AerodynamicsEffect, GameDataManager.Instance.BikeStaticData.MaximumAerodynamicsEffect, aerodynamicEffect, 0);

        // Clears the selection as well as the visuals. Otherwise the first click on the part that
        // was last pressed would count as a second press and would not highlight it.
        lastPressedBikePart = -1;
        DeactivateAllBikePartViews();

        // STATISTICS

        victoriesLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_STATISTICS_VICTORIES").Replace("{1}", statisticData != null ? statisticData.VictoriesCount.ToString() : "0");
        podiumsLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_STATISTICS_PODIUMS").Replace("{1}", statisticData != null ? statisticData.PodiumsCount.ToString() : "0");

        // DestroyImmediate removes the old cells, padding included, before new ones are added
        // under the same table.
        for (int i = 0; i < cells.Count; i++)
        {
            DestroyImmediate(cells[i].gameObject);
        }
        cells.Clear();

        bool validData = false;

        // The table is only built when at least one competition has a participation count. In that
        // case validData becomes true and the no-data label is hidden.
        if(statisticData != null && statisticData.CompetitionsParticipationCounts != null && statisticData.CompetitionsParticipationCounts.Count > 0)
        {
            int index = 0;
            foreach (KeyValuePair<int, int> entry in statisticData.CompetitionsParticipationCounts)
            {
                int competitionId = entry.Key;
                int participationCounter = entry.Value;
                // -1 is passed as the rank when the competition has no entry in
                // BestCompetitionsRanks.
                int rank = -1;

                if (statisticData.BestCompetitionsRanks != null && statisticData.BestCompetitionsRanks.ContainsKey(competitionId))
                {
                    rank = statisticData.BestCompetitionsRanks[competitionId];
                }

                GameObject statCompObj = Instantiate(competitionsStatsPrefab);
                statCompObj.transform.SetParent(table);
                statCompObj.transform.localPosition = Vector3.zero;
                statCompObj.transform.localScale = Vector3.one;
                CyclistDetailsStatistisTableCell cell = statCompObj.GetComponent<CyclistDetailsStatistisTableCell>();

                // The first argument runs in pairs: indices 0 and 1 get true, 2 and 3 get false, 4
                // and 5 get true, and so on.
                cell.Setup((index % 4) < 2, rank, participationCounter, competitionId);
                cells.Add(cell);

                validData = true;

                index++;
            }

            // Pads the table to twelve cells with invisible placeholders. For example, five
            // competitions get seven padding cells. Twelve or more competitions get none, and a
            // cyclist with no data gets no cells at all.
            for(int i = index; i < 12; ++i)
            {
                GameObject emptyStatCompObj = new GameObject();
                emptyStatCompObj.transform.SetParent(table);
                emptyStatCompObj.transform.localPosition = Vector3.zero;
                emptyStatCompObj.transform.localScale = Vector3.one;
                CyclistDetailsStatistisTableCell cell = emptyStatCompObj.AddComponent<CyclistDetailsStatistisTableCell>();

                cells.Add(cell);

                // A fully transparent Image gives the placeholder a graphic without drawing
                // anything visible.
                Image img = emptyStatCompObj.AddComponent<Image>();
                img.color = new Color(0,0,0,0);
            }
        }
        statisticsNoDataLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_STATISTICS_NO_DATA_YET").Replace("{1}", data.Name);
        (statisticsNoDataLabel.gameObject as GameObject).SetActive(!validData);

        // Setup always ends on the rider tab, which SetTabsButtonState reaches by tweening.
        SetTabsButtonState(1);
        (ScreenManager.Instance as FENVALINScreenManager).topUI.ShowBackButton();
    }
    
    /// <summary>
    /// Assumes each list has at least five entries. Every part view is deactivated and every slot
    /// background goes back to blue, but lastPressedBikePart is left as it is.
    /// </summary>
    private void DeactivateAllBikePartViews()
    {
        this.bikePartViewList[0].Deactive();
        this.bikePartViewList[1].Deactive();
        this.bikePartViewList[2].Deactive();
        this.bikePartViewList[3].Deactive();
        this.bikePartViewList[4].Deactive();
        this.bikePartImageBgList[0].color = blueBike;
		this.bikePartImageBgList[1].color = blueBike;
		this.bikePartImageBgList[2].color = blueBike;
		this.bikePartImageBgList[3].color = blueBike;
		this.bikePartImageBgList[4].color = blueBike;
    }

	/// <summary>
	/// Clicking a part that is not highlighted highlights only that part. Clicking the highlighted
	/// part again clears the highlight. An id beyond either list still clears all highlights but
	/// leaves lastPressedBikePart unchanged.
	/// </summary>
	public void OnBikePartClick(int id)
	{
        this.DeactivateAllBikePartViews();
		if (id < this.bikePartViewList.Count && id < this.bikePartImageBgList.Count) {
			if (this.lastPressedBikePart != id) {
				this.bikePartViewList [id].Active ();
				this.bikePartImageBgList [id].color = yellowBike;
				this.lastPressedBikePart = id;
			} else {
				this.lastPressedBikePart = -1;
			}
		}
	}

    public void InfoClicked()
    {
        SoundManager.Instance.PlaySound("MENU_SELECT");
        SetTabsButtonState(0);
    }

    public void RiderClicked()
    {
        SoundManager.Instance.PlaySound("MENU_SELECT");
        SetTabsButtonState(1);
    }

    /// <summary>
    /// Nudges the grid cell width by one unit in alternating directions, so the width changes on
    /// every call without drifting over time. The change in cellSize makes the GridLayoutGroup lay
    /// out its cells again.
    /// </summary>
    public void StatisticsClicked()
    {
        SoundManager.Instance.PlaySound("MENU_SELECT");
        notUpdatedScrollViewTextsWorkaroundFlag = !notUpdatedScrollViewTextsWorkaroundFlag;
        GridLayoutGroup grid = table.GetComponent<GridLayoutGroup>();
        grid.cellSize += new Vector2(notUpdatedScrollViewTextsWorkaroundFlag ? 1 : -1, 0);
        SetTabsButtonState(2);
    }

    /// <summary>
    /// While the content moves, this updates only the pin visuals, using the same one-sixth
    /// thresholds as Update. tabId and the tween are left alone.
    /// </summary>
    public void OnScrollViewChanged (Vector2 delta)
    {
        int newTab = ScrollViewContent.anchoredPosition.x > ScrollViewContent.sizeDelta.x / 6 ? 0 : ScrollViewContent.anchoredPosition.x < -ScrollViewContent.sizeDelta.x / 6 ? 2 : 1;
        infoButtonActive.SetActive(newTab == 0);
        infoButtonUnactive.SetActive(!(newTab == 0));
        riderButtonActive.SetActive(newTab == 1);
        riderButtonUnactive.SetActive(!(newTab == 1));
        statisticsButtonActive.SetActive(newTab == 2);
        statisticsButtonUnactive.SetActive(!(newTab == 2));
    }

    /// <summary>
    /// Drops the tween reference without killing the tween, which clears the null check in Update
    /// so it can snap after the drag.
    /// </summary>
    public void OnDraggingBegin()
    {
        scrollTween = null;
        isScrollViewTouched = true;
    }

    public void OnDraggingEnd()
    {
        isScrollViewTouched = false;
    }

    private int tabId;
    private DG.Tweening.Tweener scrollTween;
    /// <summary>
    /// Records the tab, shows the matching active pin and tweens the content to that tab's resting
    /// x.
    /// </summary>
    private void SetTabsButtonState(int _tabId)
    {
        tabId = _tabId;
        infoButtonActive.SetActive(tabId == 0);
        infoButtonUnactive.SetActive(!(tabId == 0));
        riderButtonActive.SetActive(tabId == 1);
        riderButtonUnactive.SetActive(!(tabId == 1));
        statisticsButtonActive.SetActive(tabId == 2);
        statisticsButtonUnactive.SetActive(!(tabId == 2));

        // Lerp from -width to +width gives width/3 for tab 0, 0 for tab 1 and -width/3 for tab 2.
        // With a width of 1200 these are 400, 0 and -400.
        float normalizedValue = tabId == 0 ? 2f / 3f : tabId == 1 ? 1f / 2f : 1f / 3f;
        float position = Mathf.Lerp(-ScrollViewContent.sizeDelta.x, ScrollViewContent.sizeDelta.x, normalizedValue);
        // Kills any running tween, so two tweens never drive the content position at the same
        // time.
        if(scrollTween != null)
        {
            scrollTween.Kill(false);
        }
        // The new tween moves the content to the tab position over 0.25 seconds. Keeping its
        // reference stops Update from snapping until a drag clears it.
        scrollTween = ScrollViewContent.DOAnchorPos(new Vector2(position, 0), 0.25f);
    }
}
