/*
 * Shows the outcome of a head-to-head match in a modal popup and hands out its rewards. Setup
 * fills both sides' names, avatars, params and round indicators, then calls SetupRewards, which
 * works out the amounts, records the current balances and may offer a rewarded-ad bonus. When the
 * player clicks continue, CustomClose starts StartGivingRewards. That coroutine starts the counter
 * animation, which Update then advances, and calls GiveResultRewards, which starts the inventory,
 * league-score and XP saves. Each save callback sets its own flag and calls
 * CheckIfAllRewardsWereGiven, which closes the popup once all three saves and the animation are
 * done. TransitionOut advances the one-on-one tutorial when the popup leaves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Selrolor.FenvaLin;
using FenvaLin.Player;
using Selrolor.Belvinia.Entities;
using FenvaLin.ResourcesManagement.Loading;

public class ResultPopup : AbstractModalController
{
    [SerializeField]
    TextMeshProUGUI titleLabel;
    [SerializeField]
    TextMeshProUGUI descriptionLabel;

    [SerializeField]
    TextMeshProUGUI resultPlayerLabel;
    [SerializeField]
    TextMeshProUGUI resultRivalLabel;
    [SerializeField]
    Color resultLabelWinColor;
    [SerializeField]
    Color resultLabelLoseColor;

    [SerializeField]
    Image playerAvatar;
    [SerializeField]
    Image rivalAvatar;
    [SerializeField]
    Sprite noAvatarIcon;
    [SerializeField]
    TextMeshProUGUI playerNameLabel;
    [SerializeField]
    TextMeshProUGUI rivalNameLabel;
    [SerializeField]
    TextMeshProUGUI playerParamsLabel;
    [SerializeField]
    TextMeshProUGUI rivalParamsLabel;

    [SerializeField]
    Image resultBackgroundPlayer;
    [SerializeField]
    Image resultBackgroundRival;
    [SerializeField]
    Color resultBackgroundWinColor;
    [SerializeField]
    Color resultBackgroundLoseColor;

    [SerializeField]
    List<Image> stateIndicatorsPlayer;

    [SerializeField]
    List<Image> stateIndicatorsRival;

    [SerializeField]
    TextMeshProUGUI fansLabel;
    [SerializeField]
    TextMeshProUGUI fansRewardLabel;
    [SerializeField]
    TextMeshProUGUI softLabel;
    [SerializeField]
    TextMeshProUGUI softRewardLabel;
    [SerializeField]
    TextMeshProUGUI xpLabel;
    [SerializeField]
    TextMeshProUGUI xpRewardLabel;
    [SerializeField]
    TextMeshProUGUI bikePartsLabel;
    [SerializeField]
    TextMeshProUGUI bikePartsRewardLabel;

    [SerializeField]
    GameObject fansRewardParent;
    [SerializeField]
    GameObject softRewardParent;
    [SerializeField]
    GameObject xpRewardParent;
    [SerializeField]
    GameObject bikePartsRewardParent;
    [SerializeField]
    Image bikePartsRewardIcon;
    [SerializeField]
    Image bikePartsRewardIcon2;

    [SerializeField]
    TextMeshProUGUI buttonLabel;
    [SerializeField]
    GameObject button;
    [SerializeField]
    GameObject loadingIndicator;

    [SerializeField]
    GameObject softCurRewardedAdButton;
    [SerializeField]
    GameObject bikePartsRewardedAdButton;
    [SerializeField]
    TextMeshProUGUI softCurRewardedAdLabel;
    [SerializeField]
    TextMeshProUGUI bikePartsRewardedAdLabel;

    [SerializeField]
    TutorialTextBox tutorialTextBox;

    /// <summary>
    /// Balances recorded in SetupRewards before anything is granted; Update shows each counter as
    /// this base plus the amount already moved across, so the counters rise from the old value.
    /// </summary>
    int softAmount = -1;
    int xpAmount = -1;
    int fansAmount = -1;
    int bikePartsAmount = -1;

    bool animateRewards = false;
    float animatingRewardsTimer = 0;
    /// <summary>
    /// Length of the counter drain in seconds. Update uses it as the fraction divisor and
    /// StartGivingRewards uses it as the wait before the final completion check.
    /// </summary>
    const float REWARDS_ANIMATION_TIME = 2.2f;
    /// <summary>
    /// NonSerialized keeps Unity from saving or showing this public field in the inspector, so it
    /// only ever holds the value SetupRewards and OnRewardedVideoWatched put in it.
    /// </summary>
    [System.NonSerialized]
    public int softAmountToGive = -1;
    int xpAmountToGive = -1;
    /// <summary>
    /// Signed, unlike the other amounts: a negative value is a fan loss, and Update and the labels
    /// handle both directions.
    /// </summary>
    int fansAmountToGiveOrDecrease = -1;
    int bikePartsAmountToGive = -1;
    /// <summary>
    /// Ad bonus prepared in SetupRewards; at most one of these two is non-zero, and both go back to
    /// zero once applied so the bonus is never added twice.
    /// </summary>
    int additionalSoftCurrency = 0;
    int additionalBikeParts = 0;
    /// <summary>
    /// Remaining amounts still to drain into the totals; they start at the full reward and move
    /// toward zero, fans from either side.
    /// </summary>
    int softAmountStillToAnimate = -1;
    int xpAmountStillToAnimate = -1;
    int fansAmountStillToAnimate = -1;
    int bikePartsAmountStillToAnimate = -1;

    /// <summary>
    /// Completion flags, one per save path. Each is set to true by its callback (also on failure)
    /// or at once when there is nothing to save.
    /// </summary>
    bool resultRewardSoftAndMoraleAndBikeSaved = false;
    bool resultRewardFansSaved = false;
    bool resultRewardXpSaved = false;
    List<BikePartItemReward> bikePartsToGive = new List<BikePartItemReward>();

    HeadToHeadRivalData rivalReference;
    /// <summary>
    /// Makes CustomClose act only once per Setup, so rewards are granted once.
    /// </summary>
    bool continueClicked = false;

    TutorialData currentTutorialData;

    /// <summary>
    /// Tint for reward labels that include the rewarded-ad bonus.
    /// </summary>
    static readonly Color GOLD_COLOR = new Color(242/ 255f, 208/ 255f, 55/ 255f);

    BikePartType bikePartTypeBeingGiven;

    /// <summary>
    /// False only while StartGivingRewards waits for the animation, which keeps
    /// CheckIfAllRewardsWereGiven from closing the popup mid-animation.
    /// </summary>
    bool animationFinished = false;

    public void Setup(HeadToHeadMatchResultsData resultsData, int matchId)
    {
        rivalReference = resultsData.RivalReference;

        continueClicked = false;
        loadingIndicator.SetActive(false);
        button.SetActive(true);

        titleLabel.text = resultsData.Title;
        descriptionLabel.text = resultsData.Description;

        SetResultLabelAndBackground(resultPlayerLabel, resultBackgroundPlayer, resultsData.MatchResults.PlayerWon, resultsData.IsExpired);
        SetResultLabelAndBackground(resultRivalLabel, resultBackgroundRival, !resultsData.MatchResults.PlayerWon, resultsData.IsExpired);

        // Integer division: a rematch count of 5 gives 2 indicators. The loop is also bounded by
        // both indicator lists, so a larger configured count never indexes past them.
        int betsCount = Singleton<GameDataManager>.Instance.HeadToHeadStaticData.RemachesCount / 2;
        for (int i = 0; i < betsCount && i < stateIndicatorsPlayer.Count && i < stateIndicatorsRival.Count; i++)
        {
            // Indicator i (zero-based) is lit when the match number is at least i+1; a match
            // number of 2 lights indicators 0 and 1.
            SetMatchStateIndicator(stateIndicatorsPlayer[i], resultsData.PlayerMatchNumber >= i + 1);
            SetMatchStateIndicator(stateIndicatorsRival[i], resultsData.RivalMatchNumber >= i + 1);
        }

        // Placeholder first: the avatar shows noAvatarIcon until the asynchronous picture load
        // replaces it in the callback.
        playerAvatar.sprite = noAvatarIcon;
        rivalAvatar.sprite = noAvatarIcon;

        Singleton<FacebookManager>.Instance.LoadProfilePictureWithoutFacebookAPI(PlayerProfile.Instance.GetFacebookId(),
            (t) =>
            {
                HeadToHeadLeaguesScreen.FacebookAvatarLoaded(t, playerAvatar);
            }
        );
        Singleton<FacebookManager>.Instance.LoadProfilePictureWithoutFacebookAPI(rivalReference.FacebookId,
            (t) =>
            {
                HeadToHeadLeaguesScreen.FacebookAvatarLoaded(t, rivalAvatar);
            }
        );

        playerNameLabel.text = Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamName;
        rivalNameLabel.text = rivalReference.Name;
        // The player side uses the selected multiplayer team, or the first team in the list when
        // none is selected; the same expression feeds both the value and the average bike level.
        HeadToHeadLeaguesScreen.SetParamsText(playerParamsLabel, (Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeam != null ? Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeam : Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[0]).GetValueAsInteger(),
            BikeManager.GetAverageBikeLevelOfTeam(Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeam != null ? Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeam : Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[0]),
            PlayerProfile.Instance.GetLeagueInternalName(), PlayerProfile.Instance.GetLeagueScore(), false);
        HeadToHeadLeaguesScreen.SetParamsText(rivalParamsLabel, rivalReference.Team.GetValueAsInteger(), BikeManager.GetAverageBikeLevelOfTeam(rivalReference.Team),
            rivalReference.LeagueInternalName, rivalReference.FansCount, false);

        SetupRewards(resultsData, matchId);

        buttonLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_CONTINUE");

        // Cleared so Update does not keep running a counter animation from an earlier showing of
        // this popup.
        animateRewards = false;

        Open();

        // Tutorial data is kept only while the one-on-one tutorial is unfinished and needed on
        // this screen. The text box is shown at steps 8, 30 and 31; otherwise the field is nulled
        // so TransitionOut skips the tutorial logic.
        currentTutorialData = Singleton<GameDataManager>.Instance.TutorialState.GetTutorialOfType(TutorialType.ONE_ON_ONE);
        if (currentTutorialData != null && !currentTutorialData.IsFinished() && currentTutorialData.IsNeededNowForScreen("one_on_one_results"))
        {
            if (currentTutorialData.CurrentStep == 8 || currentTutorialData.CurrentStep == 30 || currentTutorialData.CurrentStep == 31)
            {
                tutorialTextBox.Setup(currentTutorialData);
            }
        }
        else
        {
            currentTutorialData = null;
        }
    }

    void Update()
    {
        // Spins the loading indicator at 200 degrees per second of unscaled time, so it still
        // turns when the time scale is zero.
        loadingIndicator.transform.localEulerAngles = loadingIndicator.transform.localEulerAngles + new Vector3(0, 0, Time.unscaledDeltaTime * 200);

        if (animateRewards)
        {
            float delta = Time.unscaledDeltaTime;

            animatingRewardsTimer -= delta;
            if (animatingRewardsTimer >=0)
            {
                // Share of the whole animation covered by this frame, clamped to 0..1. For
                // example, a 0.022 s frame gives 0.01, so 500 soft currency drops by 5 per frame.
                float deltaPercent = Mathf.Max(0, Mathf.Min(1, delta / REWARDS_ANIMATION_TIME));

                softAmountStillToAnimate -= Mathf.CeilToInt(softAmountToGive * deltaPercent);
                xpAmountStillToAnimate -= Mathf.CeilToInt(xpAmountToGive * deltaPercent);
                // Ceil for positive fans and Floor for negative both round away from zero, so
                // every frame moves at least one unit. For -30 fans at 0.01, Floor(-0.3) is -1,
                // and subtracting it raises the remainder toward zero.
                fansAmountStillToAnimate -= fansAmountToGiveOrDecrease > 0 ? Mathf.CeilToInt(fansAmountToGiveOrDecrease * deltaPercent) : Mathf.FloorToInt(fansAmountToGiveOrDecrease * deltaPercent);
                bikePartsAmountStillToAnimate -= Mathf.CeilToInt(bikePartsAmountToGive * deltaPercent);

                if (softAmountStillToAnimate < 0)
                {
                    softAmountStillToAnimate = 0;
                }
                if (xpAmountStillToAnimate < 0)
                {
                    xpAmountStillToAnimate = 0;
                }
                // Zero is the stopping point from whichever side the fans remainder approaches, so
                // it is clamped according to the sign of the original amount.
                if (fansAmountStillToAnimate < 0 && fansAmountToGiveOrDecrease >= 0)
                {
                    fansAmountStillToAnimate = 0;
                }
                else if(fansAmountStillToAnimate > 0 && fansAmountToGiveOrDecrease < 0)
                {
                    fansAmountStillToAnimate = 0;
                }
                if (bikePartsAmountStillToAnimate<0)
                {
                    bikePartsAmountStillToAnimate = 0;
                }
                // Stops the animation only when all four remainders reach zero. Counter updates
                // also stop once the timer runs below zero.
                if (softAmountStillToAnimate == 0 && xpAmountStillToAnimate == 0 && fansAmountStillToAnimate == 0 && bikePartsAmountStillToAnimate == 0)
                {
                    animateRewards = false;
                }

                // Displayed total equals base plus the part already moved; for example, base 1000,
                // reward 500 and 300 still to go show 1200.
                softLabel.text = (softAmount + softAmountToGive - softAmountStillToAnimate).ToString();
                xpLabel.text = (xpAmount + xpAmountToGive - xpAmountStillToAnimate).ToString();
                fansLabel.text = (fansAmount + fansAmountToGiveOrDecrease - fansAmountStillToAnimate).ToString();
                bikePartsLabel.text = (bikePartsAmount + bikePartsAmountToGive - bikePartsAmountStillToAnimate).ToString();

                softRewardLabel.text = "+" + softAmountStillToAnimate.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_SHOP_SOFT_CURRENCY").ToLower();
                xpRewardLabel.text = "+" + xpAmountStillToAnimate.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_XP_POINTS").ToLower();
                // A plus sign is added only for non-negative fans; negative values carry their own
                // minus.
                fansRewardLabel.text = (fansAmountStillToAnimate >= 0 ? "+" : "") + fansAmountStillToAnimate.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_FANS").ToLower();
                // The localization key is the part type name, with the "_SINGULAR" suffix added
                // when exactly one part is left.
                bikePartsRewardLabel.text = "+" + bikePartsAmountStillToAnimate.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(bikePartTypeBeingGiven.ToString() + (bikePartsAmountStillToAnimate==1 ? "_SINGULAR" : "")).ToLower();

            }
        }
    }

    /// <summary>
    /// Runs once per Setup. It starts the reward coroutine through Coroutiner and swaps the button
    /// for the spinner. The ad buttons are hidden so no bonus can be added after the grants are
    /// under way.
    /// </summary>
    public void CustomClose()
    {
        if(!continueClicked)
        {
            continueClicked = true;
            Coroutiner.StartCoroutine(StartGivingRewards());
            loadingIndicator.SetActive(true);
            button.SetActive(false);
            softCurRewardedAdButton.SetActive(false);
            bikePartsRewardedAdButton.SetActive(false);
        }
    }

    /// <summary>
    /// Both ad buttons are hidden as soon as the ad is requested, so it cannot be started twice.
    /// The bonus itself is applied only in OnRewardedVideoWatched.
    /// </summary>
    public void OnWatchRewardedVideo()
    {
        AdsManager.Instance.ShowRewardedAdvertisement(AdsManager.TypeOfRewardedAdvertisement.INCREASE_REWARD, OnRewardedVideoWatched);
        softCurRewardedAdButton.SetActive(false);
        bikePartsRewardedAdButton.SetActive(false);
    }

    /// <summary>
    /// Adds the bonus prepared in SetupRewards. The first bike-part reward's quantity is raised
    /// too, so the inventory grant built from bikePartsToGive matches the displayed amount. The
    /// bonus fields are then zeroed.
    /// </summary>
    void OnRewardedVideoWatched()
    {
        softAmountToGive += additionalSoftCurrency;
        bikePartsAmountToGive += additionalBikeParts;
        if (bikePartsToGive != null && bikePartsToGive.Count > 0)
        {
            bikePartsToGive[0].Quantity += additionalBikeParts;
        }

        // Gold marks whichever reward the ad actually increased; the other label is reset to
        // white.
        softRewardLabel.color = additionalSoftCurrency > 0 ? GOLD_COLOR : Color.white;
        softRewardLabel.text = "+" + softAmountToGive.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_SHOP_SOFT_CURRENCY").ToLower();
        xpRewardLabel.text = "+" + xpAmountToGive.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_XP_POINTS").ToLower();
        bikePartsRewardLabel.color = additionalBikeParts > 0 ? GOLD_COLOR : Color.white;
        bikePartsRewardLabel.text = "+" + bikePartsAmountToGive.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(bikePartTypeBeingGiven.ToString() + (bikePartsAmountToGive == 1 ? "_SINGULAR" : "")).ToLower();

        additionalSoftCurrency = 0;
        additionalBikeParts = 0;
    }

    /// <summary>
    /// Step 30 plays a finished match against a randomly chosen fake player. Step 31 advances the
    /// tutorial twice, and steps 8, 30 and 32 once. Disable runs in every case.
    /// </summary>
    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<System.Action> callbacks = null)
    {
        if(currentTutorialData != null && currentTutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE)
        {
            if(currentTutorialData.CurrentStep == 30)
            {
                HeadToHeadRivalData fakeRivalData = new HeadToHeadRivalData(Singleton<GameDataManager>.Instance.TournamentsFakePlayerList[UnityEngine.Random.Range(0, Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.Count)], null, true, true);
                Singleton<BelviniaManager>.Instance.PlayRivalFinished(fakeRivalData, false);
            }
            if (currentTutorialData.CurrentStep == 8 || currentTutorialData.CurrentStep == 30 || currentTutorialData.CurrentStep == 31 || currentTutorialData.CurrentStep == 32)
            {
                if (currentTutorialData.CurrentStep == 31)
                {
                    currentTutorialData.NextStep();
                }
                currentTutorialData.NextStep();
            }
        }

        Disable();
    }

    /// <summary>
    /// Builds the reward display and the amounts, records the base balances, and decides whether an
    /// ad bonus is offered.
    /// </summary>
    void SetupRewards(HeadToHeadMatchResultsData resultsData, int matchId)
    {
        List<BikePartItemReward> bikeRewards = BikeManager.GetAllPossibleRewards(Singleton<GameDataManager>.Instance.HeadToHeadStaticData.RewardBikeConf, Singleton<GameDataManager>.Instance.HeadToHeadStaticData.RewardBikeCount);

        // Picks one reward deterministically from the match id; with 7 possible rewards, match 23
        // gives index 2. The list must not be empty, because the index is taken modulo its count.
        int bikeRewardIndex = matchId % bikeRewards.Count;

        bikePartsToGive = new List<BikePartItemReward>();
        bikePartsToGive.Add(bikeRewards[bikeRewardIndex]);
        // The part type is read before the list may be cleared, so the labels below still have a
        // valid localization key after a loss.
        bikePartTypeBeingGiven = bikePartsToGive[0].Item.Type;

        // Lost or expired matches give no bike parts.
        if (!resultsData.MatchResults.PlayerWon || resultsData.IsExpired)
        {
            bikePartsToGive.Clear();
        }

        if (bikePartsToGive != null && bikePartsToGive.Count > 0)
        {
            SpriteLoader.LoadSprite(bikePartsRewardIcon, bikePartsToGive[0].Item.BundleName, bikePartsToGive[0].Item.ImageName);
            SpriteLoader.LoadSprite(bikePartsRewardIcon2, bikePartsToGive[0].Item.BundleName, bikePartsToGive[0].Item.ImageName);
        }

        softAmountToGive = resultsData.RewardSoftCurrency;
        xpAmountToGive = resultsData.RewardXp;
        fansAmountToGiveOrDecrease = resultsData.RewardFans;
        // Only the first reward's quantity is used, and only after a win with a part still in the
        // list.
        bikePartsAmountToGive = resultsData.MatchResults.PlayerWon && bikePartsToGive.Count > 0 ? bikePartsToGive[0].Quantity : 0;

        // Labels default to "+0" in white; the win branch below overwrites them.
        softRewardLabel.text = "+0 " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_SHOP_SOFT_CURRENCY").ToLower();
        xpRewardLabel.text = "+0 " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_XP_POINTS").ToLower();
        fansRewardLabel.text = "+0 " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_FANS").ToLower();
        bikePartsRewardLabel.text = "+0 " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(bikePartTypeBeingGiven.ToString() + "_SINGULAR").ToLower();
        
        softRewardLabel.color = Color.white;
        xpRewardLabel.color = Color.white;
        fansRewardLabel.color = Color.white;
        bikePartsRewardLabel.color = Color.white;

        // The fans row stays visible for an unclaimed match even when the change is zero.
        fansRewardParent.SetActive(fansAmountToGiveOrDecrease != 0 || !resultsData.RivalReference.MatchData.SeenAndClaimedByPlayer);
        softRewardParent.SetActive(softAmountToGive > 0);
        xpRewardParent.SetActive(xpAmountToGive > 0);
        bikePartsRewardParent.SetActive(bikePartsAmountToGive > 0);

        // A win shows all four amounts with a plus sign in the win colour. A loss rewrites only
        // the fans label, without a forced plus, in the lose colour.
        if (resultsData.MatchResults.PlayerWon)
        {
            softRewardLabel.text = "+" + softAmountToGive.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_SHOP_SOFT_CURRENCY").ToLower();
            xpRewardLabel.text = "+" + xpAmountToGive.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_XP_POINTS").ToLower();
            fansRewardLabel.text = "+" + fansAmountToGiveOrDecrease.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_FANS").ToLower();
            bikePartsRewardLabel.text = "+" + bikePartsAmountToGive.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(bikePartTypeBeingGiven.ToString() + (bikePartsAmountToGive==1 ? "_SINGULAR" : "")).ToLower();

            softRewardLabel.color = resultLabelWinColor;
            xpRewardLabel.color = resultLabelWinColor;
            fansRewardLabel.color = resultLabelWinColor;
            bikePartsRewardLabel.color = resultLabelWinColor;
        }
        else
        {
            fansRewardLabel.text = fansAmountToGiveOrDecrease.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_FANS").ToLower();

            fansRewardLabel.color = resultLabelLoseColor;
        }

        // Base values are read here, before any grant, and the counters animate up from them.
        softAmount = PlayerInventory.Instance.SoftCurrencyAmount;
        xpAmount = Singleton<GameDataManager>.Instance.PlayerStateData.XP;
        fansAmount = PlayerProfile.Instance.GetLeagueScore();
        // The bike-part base counts only items of the chosen reward, and is 0 when no part is
        // given.
        bikePartsAmount = bikePartsToGive.Count > 0 ? PlayerInventory.Instance.GetAmountOfItemsPlayerHas(bikePartsToGive[0].Item.belviniaItem) : 0;

        softLabel.text = softAmount.ToString();
        xpLabel.text = xpAmount.ToString();
        fansLabel.text = fansAmount.ToString();
        bikePartsLabel.text = bikePartsAmount.ToString();

        // Ad offers and bonuses are reset on every setup so an earlier popup's offer does not
        // carry over.
        softCurRewardedAdButton.SetActive(false);
        bikePartsRewardedAdButton.SetActive(false);
        additionalSoftCurrency = 0;
        additionalBikeParts = 0;
        if (resultsData.MatchResults.PlayerWon && AdsManager.Instance.CheckIfRewardedAdsAvailable(AdsManager.TypeOfRewardedAdvertisement.INCREASE_REWARD) && AdsManager.Instance.ConditionsForRewardFulfilled(AdsManager.TypeOfRewardedAdvertisement.INCREASE_REWARD))
        {
            // A roll of 50 or less offers the soft bonus when there is soft currency; any other
            // case offers bike parts if there are any. With a multiplier of 1.5 and 200 soft, the
            // bonus is 100 and the label reads "+50%".
            float rand = Random.Range(0f, 100f);
            if (rand <= 50 && softAmountToGive > 0)
            {
                additionalSoftCurrency = Mathf.RoundToInt(softAmountToGive * (AdsManager.Instance.rewardsConfiguration.softCurrencyMultiplier - 1));
                softCurRewardedAdButton.SetActive(true);
                softCurRewardedAdLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_BONUS") + "\n+" + (AdsManager.Instance.rewardsConfiguration.softCurrencyMultiplier - 1) * 100 + "%";
            }
            else if (bikePartsAmountToGive > 0)
            {
                additionalBikeParts = AdsManager.Instance.rewardsConfiguration.additionalBikeParts;
                bikePartsRewardedAdButton.SetActive(true);
                bikePartsRewardedAdLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_BONUS") + "\n+" + AdsManager.Instance.rewardsConfiguration.additionalBikeParts;
            }
        }
    }

    /// <summary>
    /// The remainders are loaded before the grants start so Update begins draining at once.
    /// WaitForSeconds follows scaled time, while Update drains by unscaled time. After the wait,
    /// animationFinished is restored and the completion check runs again.
    /// </summary>
    IEnumerator StartGivingRewards()
    {
        if (softAmountToGive > 0 || xpAmountToGive > 0 || fansAmountToGiveOrDecrease != 0 || bikePartsAmountToGive > 0)
        {
            animateRewards = true;
            softAmountStillToAnimate = softAmountToGive;
            xpAmountStillToAnimate = xpAmountToGive;
            fansAmountStillToAnimate = fansAmountToGiveOrDecrease;
            bikePartsAmountStillToAnimate = bikePartsAmountToGive;
            animatingRewardsTimer = REWARDS_ANIMATION_TIME;
        }

        // True while GiveResultRewards runs, so with nothing to animate the saves alone decide
        // when the popup closes.
        animationFinished = true;

        GiveResultRewards();

        if (softAmountToGive > 0 || xpAmountToGive > 0 || fansAmountToGiveOrDecrease != 0 || bikePartsAmountToGive > 0)
        {
            // Held false during the wait so save callbacks that arrive meanwhile cannot close the
            // popup before the animation ends.
            animationFinished = false;
            yield return new WaitForSeconds(REWARDS_ANIMATION_TIME);
            animationFinished = true;
            CheckIfAllRewardsWereGiven();
        }

        yield return null;
    }

    /// <summary>
    /// Starts three independent saves: soft currency and bike parts together through the inventory,
    /// the fans value as a league score, and XP. Each flag goes false while its save is pending.
    /// Failure paths also set the flag so the popup can still close.
    /// </summary>
    void GiveResultRewards()
    {
        ItemsCollection itemsCollection = new ItemsCollection();
        if (softAmountToGive > 0)
        {
            // Guarded by > 0, so the uint cast never receives a negative value.
            itemsCollection.Add("C_SOFT", (uint)softAmountToGive);
        }
        if (bikePartsAmountToGive>0 && bikePartsToGive.Count>0)
        {
            // The parser returns the collection used from here on, which is why the count check
            // below also tests for null.
            itemsCollection = BikeManager.ParseBikeRewardsToItemsCollection(bikePartsToGive, itemsCollection);
        }
        if (itemsCollection != null && itemsCollection.Count > 0)
        {
            resultRewardSoftAndMoraleAndBikeSaved = false;

            PlayerInventory.Instance.AddItems(itemsCollection, delegate(bool success)
            {
                if (success)
                {
                    resultRewardSoftAndMoraleAndBikeSaved = true;
                    if(softAmountToGive>0)
                    {
                        // Removing the underscore sends the analytics resource name as "CSOFT".
                        GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "C_SOFT".Replace("_",""), softAmountToGive, "Reward", "HeadToHead");
                    }
                    if(bikePartsToGive != null)
                    {
                        for(int i = 0; i < bikePartsToGive.Count; ++i)
                        {
                            int bikeLevel = bikePartsToGive[i].Item.Level;
                            // Reports the player's total parts of this type and level after the
                            // grant succeeds.
                            int amountOfPlayerBikeParts = PlayerInventory.Instance.GetAmountOfBikeParts(bikePartsToGive[i].Item.Type, bikeLevel);
                            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeParts:Quantity:" + bikePartsToGive[i].Item.Type.ToString() + bikeLevel.ToString(), amountOfPlayerBikeParts);
                        }
                    }

                    CheckIfAllRewardsWereGiven();
                }
                else
	            {
                    Debug.LogError("ResultPopup::StartGivingRewards - giving rewards unknown error!");
                    resultRewardSoftAndMoraleAndBikeSaved = true;
                    CheckIfAllRewardsWereGiven();
	            }
            },
            delegate(System.Exception ex)
            {
                Debug.LogError("ResultPopup::StartGivingRewards - giving rewards error: " + ex);
                resultRewardSoftAndMoraleAndBikeSaved = true;
                CheckIfAllRewardsWereGiven();
            });
        }
        else
        {
            resultRewardSoftAndMoraleAndBikeSaved = true;
        }
        if (fansAmountToGiveOrDecrease != 0)
        {
            resultRewardFansSaved = false;
            // Submits the signed fans value; the flag is set in the score callback.
            Singleton<BelviniaManager>.Instance.SubmitLeagueScore(fansAmountToGiveOrDecrease, delegate(Score score)
            {
                resultRewardFansSaved = true;

                CheckIfAllRewardsWereGiven();
            });
        }
        else
        {
            resultRewardFansSaved = true;
        }
        if(xpAmountToGive > 0)
        {
            resultRewardXpSaved = false;
            Singleton<GameDataManager>.Instance.PlayerStateData.GrantXP(xpAmountToGive,delegate()
            {
                resultRewardXpSaved = true;

                CheckIfAllRewardsWereGiven();
            });
            // The XP analytics event is sent when the grant is requested, not when it completes.
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "XP", xpAmountToGive, "Reward", "HeadToHead");

        }
        else
        {
            resultRewardXpSaved = true;
        }

        // Covers the case where every flag was already set, for example when there was nothing to
        // save.
        CheckIfAllRewardsWereGiven();
    }

    /// <summary>
    /// Runs after each save callback and after the animation wait, but acts only when all four
    /// flags are true. It marks the match as claimed (and, if expired, as shown), saves the
    /// profile, refreshes the screen, rebuilds league and head-to-head state, then closes the
    /// popup.
    /// </summary>
    void CheckIfAllRewardsWereGiven()
    {
        if (resultRewardSoftAndMoraleAndBikeSaved && resultRewardXpSaved && resultRewardFansSaved && animationFinished)
        {
            rivalReference.MatchData.SeenAndClaimedByPlayer = true;
            if (rivalReference.MatchData.IsExpired())
            {
                rivalReference.MatchData.ExpirationShown = true;
            }

            PlayerProfile.Instance.UpdateProfile(delegate()
            {
            });

            (global::ScreenManager.Instance as FENVALINScreenManager).refreshUI();

            Singleton<BelviniaManager>.Instance.SetupLeagues();
            Singleton<BelviniaManager>.Instance.SetupHeadToHead();

            ClosePopup();
        }
    }

    void ClosePopup()
    {
        Close();
    }

    /// <summary>
    /// An expired match shows no text, a white label and a white background at 40% alpha.
    /// </summary>
    void SetResultLabelAndBackground(TextMeshProUGUI label, Image background, bool won, bool isExpired)
    {
        if (isExpired)
        {
            label.text = string.Empty;
            label.color = Color.white;
            background.color = new Color(1,1,1,0.4f);
        }
        else
        {
            label.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(won ? "ID_HEAD_TO_HEAD_RESULT_POPUP_WIN" : "ID_HEAD_TO_HEAD_RESULT_POPUP_LOSE");
            label.color = won ? resultLabelWinColor : resultLabelLoseColor;
            background.color = won ? resultBackgroundWinColor : resultBackgroundLoseColor;
        }
    }

    void SetMatchStateIndicator(Image image, bool matchDone)
    {
        // Color.clear hides an unplayed indicator while keeping its place in the layout.
        image.color = matchDone ? Color.white : Color.clear;
    }
}
