/*
 * Shows the end-of-stage results for a career competition and grants the stage rewards when the
 * player continues. Setup reads the last played stage objective, marks it achieved or failed, and
 * calls SetupRewards to compute soft currency, XP, morale and bike part amounts and possibly offer
 * one rewarded-ad bonus. CustomClose starts StartGivingRewards, which runs the counting animation
 * in Update while GiveResultRewards saves items and XP. Three flags (items saved, XP saved,
 * animation finished) are shared by these paths. CheckIfAllRewardsWereGiven closes the popup only
 * once all three are set, whichever finishes last.
 */
using System.Collections;
using System.Collections.Generic;
using Selrolor.FenvaLin.Static_Data;
using Selrolor.FenvaLin.Enums;
using Selrolor.FenvaLin;
using Selrolor.FenvaLin.State_Data;
using Selrolor.FenvaLin.Constants;
using FenvaLin.Managers;
using FenvaLin.Player;
using Selrolor.Belvinia.Entities;
using UnityEngine.UI;
using Selrolor.Resources;
using System;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.ResourcesManagement;
using FenvaLin.Localization;
using UnityEngine;

public class CareerResultsPopup : AbstractModalController {

	[SerializeField]
	private RankingController rankingController;

	[SerializeField]
	private TMPro.TextMeshProUGUI titleLabel;

    [SerializeField]
    private SingleObjectiveController stageObjective;

    [SerializeField]
    private GameObject stageObjectiveAchievedOverlay;

    [SerializeField]
    private GameObject stageObjectiveFailedOverlay;

    [SerializeField]
    private GameObject stageObjectiveAchievedIcon;

    [SerializeField]
    private GameObject stageObjectiveFailedIcon;

	[SerializeField]
	private TMPro.TextMeshProUGUI softLabel;

	[SerializeField]
	private TMPro.TextMeshProUGUI softRewardLabel;

	[SerializeField]
	private TMPro.TextMeshProUGUI xpLabel;

	[SerializeField]
	private TMPro.TextMeshProUGUI xpRewardLabel;

	[SerializeField]
	private TMPro.TextMeshProUGUI moraleLabel;

	[SerializeField]
	private TMPro.TextMeshProUGUI moraleRewardLabel;

    [SerializeField]
    private TMPro.TextMeshProUGUI bikePartsLabel;

    [SerializeField]
    private TMPro.TextMeshProUGUI bikePartsRewardLabel;
    [SerializeField]
    private Image bikePartsRewardIcon;
    [SerializeField]
    private Image bikePartsRewardIcon2;

    [SerializeField]
    private GameObject softRewardParent;

    [SerializeField]
    private GameObject xpRewardParent;

    [SerializeField]
    private GameObject moraleRewardParent;

    [SerializeField]
    private GameObject bikePartsRewardParent;

    /// <summary>
    /// Number of morale cards counted from MoraleItemsToGive in the last SetupRewards, duplicates
    /// included.
    /// </summary>
    private int moraleCardsCount;
    /// <summary>
    /// Public static queue of morale cards to grant; SetupRewards turns it into receivedItems and
    /// then clears it, so each queued card is granted at most once.
    /// </summary>
    public static List<MoraleItemType> MoraleItemsToGive = new List<MoraleItemType>();

	[SerializeField]
	private Button fullRankingsButton;

	[SerializeField]
	private TMPro.TextMeshProUGUI fullRankingsButtonLabel;

    [SerializeField]
    private TMPro.TextMeshProUGUI buttonLabel;

    [SerializeField]
    private GameObject button;

    [SerializeField]
    private GameObject loadingIndicator;

    [SerializeField]
    private GameObject softCurRewardedAdButton;

    [SerializeField]
    private GameObject moraleRewardedAdButton;

    [SerializeField]
    private GameObject bikePartsRewardedAdButton;

    [SerializeField]
    private TMPro.TextMeshProUGUI softCurRewardedAdLabel;

    [SerializeField]
    private TMPro.TextMeshProUGUI moraleRewardedAdLabel;

    [SerializeField]
    private TMPro.TextMeshProUGUI bikePartsRewardedAdLabel;


    /// <summary>
    /// True while Update is counting the reward labels down; set by StartGivingRewards and cleared
    /// when all four remaining amounts reach zero.
    /// </summary>
    private bool animateRewards = false;

    /// <summary>
    /// Seconds left in the counting animation; Update stops changing the labels once this drops
    /// below zero.
    /// </summary>
    private float animatingRewardsTimer = 0;

    private const float REWARDS_ANIMATION_TIME = 2.2f;

    /// <summary>
    /// Set by CustomClose so that a second tap cannot start the reward coroutine twice; Setup
    /// clears it for the next use.
    /// </summary>
    private bool continueClicked = false;

    /// <summary>
    /// Completion flags checked by CheckIfAllRewardsWereGiven; each is set to true on success and
    /// also on failure, so a failed save never leaves the popup open.
    /// </summary>
    private bool resultRewardSoftAndMoraleAndBikeSaved = false;
    private bool resultRewardXpSaved = false;

    /// <summary>
    /// Morale cards grouped by type with counts; these, not the morale point total, are what
    /// GiveResultRewards adds to the inventory.
    /// </summary>
    private List<MoraleItemData> receivedItems = new List<MoraleItemData>();

    /// <summary>
    /// Player totals read before the rewards are given; Update adds the amount animated so far to
    /// them for the big labels.
    /// </summary>
    private int softAmount = -1;
    private int xpAmount = -1;
    private int moraleAmount = -1;
    private int bikePartsAmount = -1;

    /// <summary>
    /// Amounts to grant for this stage, set in SetupRewards and possibly raised by
    /// OnRewardedVideoWatched. Morale can be negative, the others are zero or more.
    /// </summary>
    private int softAmountToGive = -1;
    private int xpAmountToGive = -1;
    private int moraleAmountToGive = -1;
    private int bikePartsAmountToGive = -1;

    /// <summary>
    /// Part of each reward not yet shown in the count animation; starts equal to the amount to give
    /// and falls towards zero.
    /// </summary>
    private int softAmountStillToAnimate = -1;
    private int xpAmountStillToAnimate = -1;
    private int moraleAmountStillToAnimate = -1;
    private int bikePartsAmountStillToAnimate = -1;

    /// <summary>
    /// Bonus offered by the rewarded ad; held here until the video is watched, then added to the
    /// amounts to give and reset to zero.
    /// </summary>
    private int additionalSoftCurrency = 0;
    private int additionalMoralePoints = 0;
    private int additionalBikeParts = 0;
    private List<MoraleItemType> additionalMoraleCards = new List<MoraleItemType>();

    /// <summary>
    /// Colour used on a reward label that has been raised by the ad bonus.
    /// </summary>
    private static readonly Color GOLD_COLOR = new Color(242f / 255f, 208f / 255f, 55f / 255f);

    /// <summary>
    /// Bike part rewards of this stage; only the first entry drives the icon, the label type and
    /// the counted amount.
    /// </summary>
    private List<BikePartItemReward> bikePartsToGive = new List<BikePartItemReward>();
    private BikePartType bikePartTypeBeingGiven = BikePartType.FRAME;
    /// <summary>
    /// Third gate for closing; false only while StartGivingRewards waits out the animation time.
    /// </summary>
    private bool animationFinished = false;

    public void Setup(EtapeData etapeData)
    {
        // Prepares the popup for one stage result: fills the title, resets the continue state and
        // spinner, draws the objective, and computes rewards before opening.
        titleLabel.text = etapeData.StaticData.Name;

        continueClicked = false;

        loadingIndicator.SetActive(false);
        button.SetActive(true);

        buttonLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_CONTINUE");

        CompetitionStateData competition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
        EtapeObjectivesData etapeData_ = competition.GetLastPlayedStageObjective();
        // The objective counts as achieved during the outgame tutorial even if it was not met; a
        // null objective counts as failed here.
        bool success = etapeData_ != null && (etapeData_.IsAchieved() || TutorialController.OUTGAME_TUTORIAL_V);
        stageObjective.drawStageObjective(etapeData.StaticData.ObjectivesStaticData, etapeData_, competition.StaticData.Type, true);
        stageObjectiveAchievedIcon.SetActive(success);
        stageObjectiveAchievedOverlay.SetActive(success);
        stageObjectiveFailedIcon.SetActive(!success);
        stageObjectiveFailedOverlay.SetActive(!success);
        // SetupRewards gets the objective fresh from the competition rather than the local copy.
        SetupRewards(etapeData.StaticData.ObjectivesStaticData, competition.GetLastPlayedStageObjective());

        animateRewards = false;

        Open();

        TweetsManager.Instance.DisplayTweetMessages();
    }

    protected override void Update ()
    {
        // The loading spinner turns at 200 degrees per second of unscaled time, so it keeps moving
        // while the game is paused.
        loadingIndicator.transform.localEulerAngles += new Vector3(0, 0, Time.unscaledDeltaTime * 200);

        if (animateRewards)
        {
            float deltaTime = Time.unscaledDeltaTime;
            animatingRewardsTimer -= deltaTime;
            if (animatingRewardsTimer >= 0)
            {
                // Fraction of the full reward to remove this frame. For example, at 0.016 s per
                // frame, factor = 0.016 / 2.2 ≈ 0.0073, so 100 soft currency drops by
                // CeilToInt(0.73) = 1 per frame; rounding up makes every nonzero reward move each
                // frame.
                float factor = Mathf.Max(0, Mathf.Min(1, deltaTime / REWARDS_ANIMATION_TIME));

                softAmountStillToAnimate -= Mathf.CeilToInt(softAmountToGive * factor);
                xpAmountStillToAnimate -= Mathf.CeilToInt(xpAmountToGive * factor);
                // A negative morale reward uses FloorToInt, so the step is also negative and the
                // remaining value climbs towards zero. For -5 with factor 0.0073,
                // FloorToInt(-0.036) = -1 and the remainder goes from -5 to -4.
                moraleAmountStillToAnimate -= moraleAmountToGive > 0 ? Mathf.CeilToInt(moraleAmountToGive * factor) : Mathf.FloorToInt(moraleAmountToGive * factor);
                bikePartsAmountStillToAnimate -= Mathf.CeilToInt(bikePartsAmountToGive * factor);

                if (softAmountStillToAnimate < 0)
                {
                    softAmountStillToAnimate = 0;
                }

                if (xpAmountStillToAnimate < 0)
                {
                    xpAmountStillToAnimate = 0;
                }

                // Clamp at zero on the side matching the sign of the morale reward, so an
                // overshoot never shows a value past zero.
                if (moraleAmountStillToAnimate < 0 && moraleAmountToGive >= 0)
                {
                    moraleAmountStillToAnimate = 0;
                }
                else if (moraleAmountStillToAnimate > 0 && moraleAmountToGive < 0)
                {
                    moraleAmountStillToAnimate = 0;
                }

                if (bikePartsAmountStillToAnimate < 0)
                {
                    bikePartsAmountStillToAnimate = 0;
                }

                // Animation ends early once every counter is zero; otherwise it freezes when the
                // timer runs out.
                if (softAmountStillToAnimate == 0 && xpAmountStillToAnimate == 0 && moraleAmountStillToAnimate == 0 && bikePartsAmountStillToAnimate == 0)
                {
                    animateRewards = false;
                }

                // The big label shows the old total plus the part already counted, so it reaches
                // old total plus reward when the remainder hits zero.
                softLabel.text = (softAmount + softAmountToGive - softAmountStillToAnimate).ToString();
                xpLabel.text = (xpAmount + xpAmountToGive - xpAmountStillToAnimate).ToString();
                moraleLabel.text = (moraleAmount + moraleAmountToGive - moraleAmountStillToAnimate).ToString();
                bikePartsLabel.text = (bikePartsAmount + bikePartsAmountToGive - bikePartsAmountStillToAnimate).ToString();

                softRewardLabel.text = "+" + softAmountStillToAnimate.ToString() + " " + LocalizationManager.Instance.GetLocalizedString("ID_SHOP_SOFT_CURRENCY").ToLower();
                xpRewardLabel.text = "+" + xpAmountStillToAnimate.ToString() + " " + LocalizationManager.Instance.GetLocalizedString("ID_XP_POINTS").ToLower();
                moraleRewardLabel.text = (moraleAmountStillToAnimate >= 0 ? "+" : "") + moraleAmountStillToAnimate.ToString() + " " + LocalizationManager.Instance.GetLocalizedString("ID_TRAINING_MENTAL").ToLower();
                // The bike part name comes from a localization key built from the enum name, with
                // the "_SINGULAR" form used when exactly one remains.
                bikePartsRewardLabel.text = "+" + bikePartsAmountStillToAnimate.ToString() + " " + LocalizationManager.Instance.GetLocalizedString(bikePartTypeBeingGiven.ToString() + (bikePartsAmountStillToAnimate == 1 ? "_SINGULAR" : "")).ToLower();
            }
        }	
	}

    public void CustomClose()
    {
        // Handler for the continue action; runs only the first time after Setup.
        if (!continueClicked)
        {
            continueClicked = true;

            // The coroutine grants the rewards and later closes the popup; the continue and ad
            // buttons are hidden so no bonus can be claimed after granting starts.
            Coroutiner.StartCoroutine(StartGivingRewards());

            loadingIndicator.SetActive(true);
            button.SetActive(false);
            softCurRewardedAdButton.SetActive(false);
            moraleRewardedAdButton.SetActive(false);
            bikePartsRewardedAdButton.SetActive(false);
        }
    }

    /// <summary>
    /// Only disables the popup; the next screen and callbacks passed in are ignored.
    /// </summary>
    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<Action> callbacks = null)
    {
        Disable();
        
    }

    public void OnWatchRewardedVideo()
    {
        // OnRewardedVideoWatched runs when the ad reports a reward; the bonus buttons are hidden
        // right away so only one ad can be started.
        AdsManager.Instance.ShowRewardedAdvertisement(AdsManager.TypeOfRewardedAdvertisement.INCREASE_REWARD, OnRewardedVideoWatched);

        softCurRewardedAdButton.SetActive(false);
        moraleRewardedAdButton.SetActive(false);
        bikePartsRewardedAdButton.SetActive(false);
    }

    private void OnRewardedVideoWatched()
    {
        // Applies the pending ad bonus to the amounts that StartGivingRewards and
        // GiveResultRewards will use.
        softAmountToGive += additionalSoftCurrency;
        bikePartsAmountToGive += additionalBikeParts;
        if (bikePartsToGive != null && bikePartsToGive.Count > 0)
        {
            // The extra bike parts are also added to the first reward entry, because
            // GiveResultRewards builds the granted items from bikePartsToGive, not from the
            // counted amount.
            bikePartsToGive[0].Quantity += additionalBikeParts;
        }
        moraleAmountToGive += additionalMoralePoints;
        // Bonus morale cards are merged into receivedItems the same way as in SetupRewards, so
        // duplicates raise a count instead of adding entries.
        for (int i = 0; i < additionalMoraleCards.Count; i++)
        {
            MoraleItemData moraleItemData = receivedItems.Find(it => it.Type == additionalMoraleCards[i]);
            if (moraleItemData != null)
            {
                moraleItemData.ChangeQuantity(moraleItemData.Quantity + 1);
            }
            else
            {
                receivedItems.Add(new MoraleItemData(additionalMoraleCards[i], 1));
            }
        }
        
        // Labels that received a bonus turn gold; the others are set back to white.
        softRewardLabel.color = additionalSoftCurrency > 0 ? GOLD_COLOR : Color.white;
        softRewardLabel.text = "+" + softAmountToGive.ToString() + " " + LocalizationManager.Instance.GetLocalizedString("ID_SHOP_SOFT_CURRENCY").ToLower();
        xpRewardLabel.text = "+" + xpAmountToGive.ToString() + " " + LocalizationManager.Instance.GetLocalizedString("ID_XP_POINTS").ToLower();
        moraleRewardLabel.color = additionalMoralePoints > 0 ? GOLD_COLOR : Color.white;
        moraleRewardLabel.text = "+" + moraleAmountToGive.ToString() + " " + LocalizationManager.Instance.GetLocalizedString("ID_TRAINING_MENTAL").ToLower();
        bikePartsRewardLabel.color = additionalBikeParts > 0 ? GOLD_COLOR : Color.white;
        bikePartsRewardLabel.text = "+" + bikePartsAmountToGive.ToString() + " " + LocalizationManager.Instance.GetLocalizedString(bikePartTypeBeingGiven.ToString() + (bikePartsAmountToGive == 1 ? "_SINGULAR" : "")).ToLower();

        // Clearing the pending bonus makes a repeated ad callback add nothing more.
        additionalSoftCurrency = 0;
        additionalMoralePoints = 0;
        additionalBikeParts = 0;
        additionalMoraleCards = new List<MoraleItemType>();
    }


	/// <summary>
	/// Works out what this stage grants and fills the reward labels, current totals and the
	/// optional ad bonus. It must run before CustomClose, since the granting code reads the fields
	/// set here.
	/// </summary>
	private void SetupRewards(EtapeObjectivesStaticData staticData, EtapeObjectivesData data) {
        int __moralePointsBeingGiven = 0;
        receivedItems = new List<MoraleItemData>();
        moraleCardsCount = 0;

        // Groups the queued cards by type and sums their morale points. For example, a queue of
        // [A, A, B] gives receivedItems A×2 and B×1, moraleCardsCount 3, and points = 2 ×
        // influence(A) + influence(B).
        for (int i = 0; i < MoraleItemsToGive.Count; i++)
        {
            MoraleItemData moraleItemData = receivedItems.Find(it => it.Type == MoraleItemsToGive[i]);
            if (moraleItemData != null)
            {
                moraleItemData.ChangeQuantity(moraleItemData.Quantity + 1);
            }
            else
            {
                receivedItems.Add(new MoraleItemData(MoraleItemsToGive[i], 1));
            }
            __moralePointsBeingGiven += GameDataManager.Instance.MoraleInfluences[MoraleInfluenceTypeHelper.GetInfluenceFromItemCard(MoraleItemsToGive[i])];
            moraleCardsCount++;
        }
        MoraleItemsToGive.Clear();

        if (!TutorialController.OUTGAME_TUTORIAL_V)
        {
            // Outside the tutorial the stage's selected bike rewards are used, and the part type
            // falls back to FRAME when there are none.
            bikePartTypeBeingGiven = (data.SelectedBikeRewards != null && data.SelectedBikeRewards.Count > 0) ? data.SelectedBikeRewards[0].Item.Type : BikePartType.FRAME;
            bikePartsToGive = (data.SelectedBikeRewards != null && data.SelectedBikeRewards.Count > 0) ? data.SelectedBikeRewards: new List<BikePartItemReward>();
        }
        else
        {
            // In the outgame tutorial a fixed reward of three frames is used, and the continue
            // button is narrowed to the middle 40–60% of the width.
            bikePartTypeBeingGiven = BikePartType.FRAME;
            bikePartsToGive = new List<BikePartItemReward>();
            bikePartsToGive.Add(new BikePartItemReward(ItemDatabase.Instance.I_Frames[1], 3));

            RectTransform buttonRectTransform = button.GetComponent<RectTransform>();
            buttonRectTransform.anchorMin = new Vector2(0.4f, buttonRectTransform.anchorMin.y);
            buttonRectTransform.anchorMax = new Vector2(0.6f, buttonRectTransform.anchorMax.y);
        }

        if (bikePartsToGive != null && bikePartsToGive.Count > 0)
        {
            SpriteLoader.LoadSprite(bikePartsRewardIcon, bikePartsToGive[0].Item.BundleName, bikePartsToGive[0].Item.ImageName);
            SpriteLoader.LoadSprite(bikePartsRewardIcon2, bikePartsToGive[0].Item.BundleName, bikePartsToGive[0].Item.ImageName);
        }

        // Soft currency, XP and bike parts are granted only when the objective is achieved or
        // during the tutorial. Morale points are granted whenever not in the tutorial, whether or
        // not the objective was met.
        softAmountToGive = (data.IsAchieved() || TutorialController.OUTGAME_TUTORIAL_V) ? staticData.RewardSoftCurrency : 0;
        xpAmountToGive = (data.IsAchieved() || TutorialController.OUTGAME_TUTORIAL_V) ? staticData.RewardPlayerExperience : 0;
        moraleAmountToGive = !TutorialController.OUTGAME_TUTORIAL_V ? __moralePointsBeingGiven : 0;
        bikePartsAmountToGive = (data.IsAchieved() || TutorialController.OUTGAME_TUTORIAL_V) ? ((bikePartsToGive != null && bikePartsToGive.Count > 0) ? bikePartsToGive[0].Quantity : 0) : 0;

        softRewardParent.SetActive(true);
        xpRewardParent.SetActive(true);
        moraleRewardParent.SetActive(!TutorialController.OUTGAME_TUTORIAL_V);
        fullRankingsButton.gameObject.SetActive(!TutorialController.OUTGAME_TUTORIAL_V);
        // The bike parts row shows whenever there is a reward entry, even if its amount is zero
        // because the objective failed.
        bikePartsRewardParent.SetActive(bikePartsToGive.Count > 0);

        softRewardLabel.color = Color.white;
        softRewardLabel.text = "+" + softAmountToGive.ToString() + " " + LocalizationManager.Instance.GetLocalizedString("ID_SHOP_SOFT_CURRENCY").ToLower();
        xpRewardLabel.text = "+" + xpAmountToGive.ToString() + " " + LocalizationManager.Instance.GetLocalizedString("ID_XP_POINTS").ToLower();
        moraleRewardLabel.color = Color.white;
        moraleRewardLabel.text = "+" + moraleAmountToGive.ToString() + " " + LocalizationManager.Instance.GetLocalizedString("ID_TRAINING_MENTAL").ToLower();
        bikePartsRewardLabel.color = Color.white;
        bikePartsRewardLabel.text = "+" + bikePartsAmountToGive.ToString() + " " + LocalizationManager.Instance.GetLocalizedString(bikePartTypeBeingGiven.ToString() + (bikePartsAmountToGive == 1 ? "_SINGULAR" : "")).ToLower();

        // Current player totals, used as the base for the counting labels in Update.
        softAmount = PlayerInventory.Instance.SoftCurrencyAmount;
        xpAmount = GameDataManager.Instance.PlayerStateData.XP;
        moraleAmount = PlayerInventory.Instance.AllMoraleItemsPointsCount;
        // Only the count of the first bike reward item is shown.
        bikePartsAmount = bikePartsToGive.Count > 0 ? PlayerInventory.Instance.GetAmountOfItemsPlayerHas(bikePartsToGive[0].Item.belviniaItem) : 0;

        softLabel.text = softAmount.ToString();
        xpLabel.text = xpAmount.ToString();
        moraleLabel.text = moraleAmount.ToString();
        bikePartsLabel.text = bikePartsAmount.ToString();

        softCurRewardedAdButton.SetActive(false);
        moraleRewardedAdButton.SetActive(false);
        bikePartsRewardedAdButton.SetActive(false);
        additionalSoftCurrency = 0;
        additionalMoralePoints = 0;
        additionalBikeParts = 0;
        additionalMoraleCards = new List<MoraleItemType>();

        // An ad bonus is offered only outside the tutorial, for an achieved objective, when a
        // rewarded ad is available and its conditions hold.
        if (!TutorialController.OUTGAME_TUTORIAL_V && data.IsAchieved() && AdsManager.Instance.CheckIfRewardedAdsAvailable(AdsManager.TypeOfRewardedAdvertisement.INCREASE_REWARD) && AdsManager.Instance.ConditionsForRewardFulfilled(AdsManager.TypeOfRewardedAdvertisement.INCREASE_REWARD))
        {
            // One roll picks at most one bonus. Up to 33 it offers soft currency if any is given;
            // otherwise up to 66 it offers morale; otherwise bike parts. A low roll with no soft
            // currency falls through to the next option that has an amount.
            float adsRoulette = UnityEngine.Random.Range(0f, 99f);

            if (adsRoulette <= 33f && softAmountToGive > 0)
            {
                // The bonus is the part of the multiplier above one. With a multiplier of 1.5 and
                // 200 soft currency, the bonus is RoundToInt(200 × 0.5) = 100 and the label reads
                // "+50%".
                additionalSoftCurrency = Mathf.RoundToInt(softAmountToGive * (AdsManager.Instance.rewardsConfiguration.softCurrencyMultiplier - 1));
                softCurRewardedAdButton.SetActive(true);
                softCurRewardedAdLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BONUS") + "\n+" + ((AdsManager.Instance.rewardsConfiguration.softCurrencyMultiplier - 1) * 100) + "%";
            }
            else if (adsRoulette <= 66f && moraleAmountToGive > 0)
            {
                moraleRewardedAdButton.SetActive(true);
                // Draws the configured number of random morale cards and sums their morale points
                // for the bonus label.
                for (int i = 0; i < AdsManager.Instance.rewardsConfiguration.additionalMoraleCards; i++)
                {
                    additionalMoraleCards.Add(MoraleItemTypeHelper.SelectRandomItem());
                    additionalMoralePoints += GameDataManager.Instance.MoraleInfluences[MoraleInfluenceTypeHelper.GetInfluenceFromItemCard(additionalMoraleCards[additionalMoraleCards.Count - 1])];
                }
                moraleRewardedAdLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BONUS") + "\n+" + additionalMoralePoints.ToString();
            }
            else if (bikePartsAmountToGive > 0)
            {
                additionalBikeParts = AdsManager.Instance.rewardsConfiguration.additionalBikeParts;
                bikePartsRewardedAdButton.SetActive(true);
                bikePartsRewardedAdLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BONUS") + "\n+" + AdsManager.Instance.rewardsConfiguration.additionalBikeParts.ToString();
            }
        }

        // For one specific stage id, the rate-app modal opens unless the "showRateApp" preference
        // has been set to zero or below; the default is 1.
        if (data.EtapeDataReference.StaticData.EtapeId == 100104 && PlayerPrefs.GetInt("showRateApp", 1) > 0)
        {
            (global::ScreenManager.Instance as FENVALINScreenManager).RateAppModal.Open();
        }
    }

    /// <summary>
    /// Shows the ranking panel and builds its content each time it is opened.
    /// </summary>
    public void FullRankingsButtonTapped()
    {
        rankingController.gameObject.SetActive(true);
		rankingController.Build(false);
	}

	public void CloseFullRankingsButtonTapped()
    {
		rankingController.gameObject.SetActive(false);
	}

    /// <summary>
    /// Starts the count animation, grants the rewards, and waits out the animation before the final
    /// close check.
    /// </summary>
    private System.Collections.IEnumerator StartGivingRewards()
    {
        // Animation runs only if there is something to count; morale uses != 0 because it can be
        // negative.
        if (softAmountToGive > 0 || xpAmountToGive > 0 || moraleAmountToGive != 0 || bikePartsAmountToGive > 0)
        {
            animateRewards = true;
            softAmountStillToAnimate = softAmountToGive;
            xpAmountStillToAnimate = xpAmountToGive;
            moraleAmountStillToAnimate = moraleAmountToGive;
            bikePartsAmountStillToAnimate = bikePartsAmountToGive;
            animatingRewardsTimer = REWARDS_ANIMATION_TIME;
        }

        // animationFinished is true during GiveResultRewards, so with nothing to animate its own
        // final check can close the popup right away.
        animationFinished = true;
        GiveResultRewards();

        // With rewards, closing is held off until the animation time has passed, and then checked
        // again in case both saves finished earlier.
        if (softAmountToGive > 0 || xpAmountToGive > 0 || moraleAmountToGive != 0 || bikePartsAmountToGive > 0)
        {
            animationFinished = false;
            yield return new WaitForSeconds(REWARDS_ANIMATION_TIME);
            animationFinished = true;

            CheckIfAllRewardsWereGiven();
        }

        yield return null;
    }

    /// <summary>
    /// Marks the stage rewards as claimed, saves the competition, then grants items and XP. Each
    /// path sets its completion flag and calls CheckIfAllRewardsWereGiven when it finishes.
    /// </summary>
    private void GiveResultRewards()
    {
        GameDataManager.Instance.CareerStateData.GetSelectedCompetition().GetLastPlayedStageObjective().RewardsClaimed = true;
        GameDataManager.Instance.CareerStateData.GetSelectedCompetition().SaveDynamicData(null, xpAmountToGive > 0);

        ItemsCollection itemsToAdd = new ItemsCollection();

        if (softAmountToGive > 0)
        {
            // Soft currency and each morale card type go into one item collection under their item
            // labels, so a single AddItems call grants them all.
            itemsToAdd.Add("C_SOFT", (uint)softAmountToGive);
        }

        int amountOfItemsGiven = 0;

        if (receivedItems.Count > 0)
        {
            for (int i = 0; i < receivedItems.Count; i++)
            {
                itemsToAdd.Add(MoraleItemTypeHelper.GetMoraleItemLabel(receivedItems[i].Type), (uint)receivedItems[i].Quantity);
                amountOfItemsGiven += receivedItems[i].Quantity;
            }
            
        }

        if (bikePartsAmountToGive > 0 && bikePartsToGive.Count > 0)
        {
            // The bike parts are added only when the counted amount is positive, so a failed
            // objective grants no parts even if the stage lists some.
            itemsToAdd = BikeManager.ParseBikeRewardsToItemsCollection(bikePartsToGive, itemsToAdd);
        }

        if (itemsToAdd != null && itemsToAdd.Count > 0)
        {
            resultRewardSoftAndMoraleAndBikeSaved = false;

            // The success callback records analytics and refreshes the morale view; the failure
            // and exception callbacks log the error. All three mark the items as saved and try to
            // close.
            PlayerInventory.Instance.AddItems(itemsToAdd, success =>
            {
                if (success)
                {
                    resultRewardSoftAndMoraleAndBikeSaved = true;
                    if (softAmountToGive > 0)
                    {
                        GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "C_SOFT".Replace("_", ""), softAmountToGive, "Reward", "StageObjective");
                    }
                    if (amountOfItemsGiven > 0)
                    {
                        // Adds the number of morale cards granted (not morale points) to the
                        // player's received total.
                        PlayerProfile.Instance.SetMoraleItemsReceived(PlayerProfile.Instance.GetMoraleItemsReceived() + amountOfItemsGiven);
                        (((global::ScreenManager.Instance as FENVALINScreenManager).TeamManagment) as TeamManagmentScreen).moraleController.Refresh();
                    }
                    if (bikePartsToGive != null)
                    {
                        for (int i = 0; i < bikePartsToGive.Count; i++)
                        {
                            int level = bikePartsToGive[i].Item.Level;
                            int amount = PlayerInventory.Instance.GetAmountOfBikeParts(bikePartsToGive[i].Item.Type, level);
                            // Reports the player's new quantity of each granted bike part type and
                            // level.
                            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeParts:Quantity:" + bikePartsToGive[i].Item.Type.ToString() + level, amount);
                        }
                    }
                    CheckIfAllRewardsWereGiven();
                }
                else
                {
                    Debug.LogError("CareerResultsPopup::GiveResultRewards - giving rewards unknown error!");
                    resultRewardSoftAndMoraleAndBikeSaved = true;
                    CheckIfAllRewardsWereGiven();
                }
            }, (ex) =>
            {
                Debug.LogError("CareerResultsPopup::GiveResultRewards - giving rewards error: " + ex);
                resultRewardSoftAndMoraleAndBikeSaved = true;
                CheckIfAllRewardsWereGiven();
            });
        }
        else
        {
            // Nothing to add, so the items step counts as done at once.
            resultRewardSoftAndMoraleAndBikeSaved = true;
        }

        if (xpAmountToGive > 0)
        {
            resultRewardXpSaved = false;
            // The callback marks XP as saved and retries the close.
            GameDataManager.Instance.PlayerStateData.GrantXP(xpAmountToGive, () =>
            {
                resultRewardXpSaved = true;
                CheckIfAllRewardsWereGiven();
            }, true);
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "XP", xpAmountToGive, "Reward", "StageObjective");
        }
        else
        {
            resultRewardXpSaved = true;
        }

        // Covers the case where both steps were already done, so the popup can close without
        // waiting for a callback.
        CheckIfAllRewardsWereGiven();
    }

    private void CheckIfAllRewardsWereGiven()
    {
        // Requires items saved, XP saved and animation finished; called from each of those paths,
        // so whichever completes last refreshes the screens and closes the popup.
        if (resultRewardSoftAndMoraleAndBikeSaved && resultRewardXpSaved && animationFinished)
        {
            (global::ScreenManager.Instance as FENVALINScreenManager).refreshUI();

            ((global::ScreenManager.Instance as FENVALINScreenManager).StageScreen as StagesScreen).RefreshStageContent();

            // In the outgame tutorial the tutorial is moved on to a fixed step before closing.
            if (TutorialController.OUTGAME_TUTORIAL_V)
            {
                PlayerProfile.Instance.SetTutorialStep(17);
            }

            Close();
        }
    }
}
