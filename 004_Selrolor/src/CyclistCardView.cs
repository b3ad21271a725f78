/*
 * Drives one cyclist card in the UI. buildCard fills in the portrait, flag, speciality icon,
 * stars, colour scheme and morale gauge from a CyclistData, then updateState picks which action
 * button or label is visible. When the card is flagged for training or bike upgrades, Update polls
 * the training or bike manager about once per second through a shared countdown. It moves the card
 * between training, complete and thinking (request pending) states and refreshes the timer text.
 * Taps go through CardTapped, and the server callbacks end in finalizeWork, which clears the
 * cached state and rebuilds an owned card through update.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Selrolor.FenvaLin;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine.EventSystems;
using System;
using FenvaLin.Player;
using FenvaLin.Localization;

/// <summary>
/// Most of the scene references below are used without null checks, so the methods that touch them
/// expect them to be assigned. labelLevelBottom, labelLevelBottomBg, LabelNotAllowed and
/// sprinterIco are the only ones guarded before use.
/// </summary>
public class CyclistCardView : MonoBehaviour
{
    /// <summary>
    /// Target fill of the morale gauge as a fraction from 0 to 1. The value -1 marks a card with no
    /// cyclist yet, or a cyclist that has just changed; buildCard reads that as a request to snap
    /// the gauge rather than animate it. Update only animates while the value is above zero.
    /// </summary>
    private float moraleGaugePercentage = -1;

    public RectTransform cardRect;
    public RectTransform innerPanelRect;
    public CanvasGroup canvasGroup;
    /// <summary>
    /// The cyclist currently shown. It is null until buildCard runs, and update returns early while
    /// it is null.
    /// </summary>
    public CyclistData cyclistModel;
    /// <summary>
    /// Captured in Start from the inner panel's world position.
    /// </summary>
    public Vector2 initInerPosition;
    public Button actionButton;

    [SerializeField] GameObject mentalGaugeParent;
    /// <summary>
    /// The gauge fill is expressed through rectTransform.anchorMax.x, so 0.5 draws the bar across
    /// half of its parent.
    /// </summary>
    [SerializeField] Image mentalGaugeValueImage;

    [SerializeField] GameObject mentalIncreasingAnimationParent;
    /// <summary>
    /// EnableMoraleGaugeAnimationEmitters indexes entries 0 and 1 directly, so this array needs at
    /// least two emitters.
    /// </summary>
    [SerializeField] CanvasParticleEmitter[] mentalIncreasingAnimationParticleEmitters;

    public GameObject replaceButton;
    public GameObject buyButton;
    public GameObject sellButton;
    public GameObject assignButton;
    public GameObject exchangeButton;
    public GameObject notAllowedExchangeButton;
    public GameObject trainButton;
    /// <summary>
    /// Shown together with trainingLockedReachLevelLabel, which explains what level or parts are
    /// still missing.
    /// </summary>
    [SerializeField] GameObject trainLockedButton;
    public GameObject trainingButton;
    public GameObject trainingCompleteButton;
    [SerializeField] TextMeshProUGUI trainingCompleteButtonText;

    public GameObject notAllowed;
    public GameObject checkIcon;

    public GameObject energyContainer;
    public Image energyBar;

    public TextMeshProUGUI labelName;
    public Image labelNameBg;

    [SerializeField] private Image labelLevelBottomBg;
    [SerializeField] private TextMeshProUGUI labelLevelBottom;

    public TextMeshProUGUI labelValue;
    public Image labelValueBg;

    public GameObject sprinterIco;
    public GameObject roulerIco;
    public GameObject baroudeurIco;
    public GameObject climberIco;

    /// <summary>
    /// The shape lists below get their sprites and colours from the ListColorData entry chosen in
    /// SetComposition.
    /// </summary>
    public List<Image> ForegroundShapes;
    public List<Image> BackgroundShapes;
    [SerializeField] private List<Image> outlineShapes;
    public List<Image> BackgroundGradientsShapes;

    /// <summary>
    /// Indexed by the composition state computed in buildCard: the star count plus a league offset
    /// of 0, 6 or 12. It needs an entry for every index that can be reached.
    /// </summary>
    public List<ColorData> ListColorData;

    public List<Image> specialityIcons;

    public List<Sprite> ListSpriteType;

    #region properties
    /// <summary>
    /// Receives status strings such as "training" or "isBought", or the buy price, depending on
    /// which updateState branch wins.
    /// </summary>
    public TextMeshProUGUI actionButtonLabel;
    /// <summary>
    /// These flags are read by updateState in a fixed priority order; an earlier flag that is set
    /// hides the effect of any later one.
    /// </summary>
    internal bool isBought;
    internal bool inChange;
    internal bool repleceable;
    internal bool inCurrentTeam;

    public TextMeshProUGUI timerLabel;

    [SerializeField]
    private TextMeshProUGUI trainingLevelLabel;
    [SerializeField]
    private TextMeshProUGUI trainingLabel;
    [SerializeField]
    private TextMeshProUGUI trainingSpeedUpCostLabel;
    [SerializeField]
    private TextMeshProUGUI trainingLockedReachLevelLabel;
    public TextMeshProUGUI LabelNotAllowed;

    [SerializeField]
    private StarView[] starList;
    #endregion

    /// <summary>
    /// Cached in Awake. buildCard recolours these labels, apart from a few excluded by GameObject
    /// name.
    /// </summary>
    TextMeshProUGUI[] textMeshList;
    public Material whiteFontMaterial;
    public Material regularMaterial;
    public GameObject foregroundContainer;

    public Image flagImage;

    public Image ImageCyclist;

    public bool inTemSet;
    internal bool isAbleToTraining;
    internal bool training;
    internal bool trainingComplete;
    /// <summary>
    /// True while a server request for this cyclist is pending. updateState then stops right after
    /// hiding every button, so the loader is the only thing visible.
    /// </summary>
    bool thinking;
    internal bool noButton;
    /// <summary>
    /// Passed unchanged to every TrainingManager call that takes a slot id.
    /// </summary>
    private int trainingSlotId = 1;
    /// <summary>
    /// Only tracks visibility. hide and show change this flag without touching the GameObject;
    /// forceHide and forceShow also toggle the GameObject.
    /// </summary>
    internal bool Shown;
    public bool IsForBikeUpgrade;
    public bool IsForTraining;
    public bool IsForScoutingPopup;
    public bool isSellingEnabled;
    public bool forMoraleSelect = false;
    public bool forMoraleScreen = false;
    public TextMeshProUGUI MaxLevelLabel;
    [SerializeField]
    private TextMeshProUGUI bikeLevelValueLabel;
    /// <summary>
    /// Remembers whether the emitters are running, so repeated enable calls each frame do not
    /// restart them.
    /// </summary>
    private bool moraleGaugeAnimationEmittersEnabled = false;

    ChoiceTrainingModalController _ChoiceTrainingModal;
    /// <summary>
    /// Looked up lazily from ModalManager and cached once found. Returns null while
    /// ModalManager.Instance is missing, and the lookup is retried on the next access.
    /// </summary>
    public ChoiceTrainingModalController ChoiceTrainingModal
    {
        get 
        {
            if (_ChoiceTrainingModal == null && ModalManager.Instance != null)
            {
                _ChoiceTrainingModal = ModalManager.Instance.GetModal<ChoiceTrainingModalController>("ChoiceTrainingModal");
            }
            return _ChoiceTrainingModal;
        }
    }

    BikePartUpgradeModalController _BikePartUpgradeModal;
    /// <summary>
    /// Same lazy lookup and caching as ChoiceTrainingModal, for the bike part upgrade modal.
    /// </summary>
    public BikePartUpgradeModalController BikePartUpgradeModal
    {
        get
        {
            if (_BikePartUpgradeModal == null && ModalManager.Instance != null)
            {
                _BikePartUpgradeModal = ModalManager.Instance.GetModal<BikePartUpgradeModalController>("BikePartUpgradeModal");
            }
            return _BikePartUpgradeModal;
        }
    }

    /// <summary>
    /// Caches the child labels here so that a buildCard call made before Start still has a list to
    /// recolour. The loader is hidden because a card starts out not thinking.
    /// </summary>
    void Awake()
    {
        this.trainingLoader.SetActive(false);
        noButton = false;
        textMeshList = this.GetComponentsInChildren<TextMeshProUGUI>();
    }

    void Start ()
    {
        // Fallback in case the list was not filled in Awake.
        if (textMeshList == null) {
            this.textMeshList = this.GetComponentsInChildren<TextMeshProUGUI>();
        }
        this.initInerPosition = innerPanelRect.position;
        this.inChange = false;
    }

    void Update()
    {
        // Animates the gauge toward moraleGaugePercentage and stops once it is within 0.01 of the
        // target. A value of -1 or 0 skips the animation entirely.
        if (moraleGaugePercentage > 0.0f)
        {
            var currentValue = this.mentalGaugeValueImage.rectTransform.anchorMax.x;
            if (moraleGaugePercentage - currentValue > 0.01f)
            {
                // The fill grows by 0.1 per second. At 60 fps each frame adds about 0.0017, so
                // going from 0.3 to 0.8 takes about five seconds. The Mathf.Min on the next line
                // keeps the fill from passing the target.
                float newValue = currentValue + Time.deltaTime / (10.0f);
                newValue = Mathf.Min(newValue, moraleGaugePercentage);
                // The particles keep running only while more than 0.01 of the gap remains after
                // this step, so they stop on the frame the bar arrives.
                this.EnableMoraleGaugeAnimationEmitters(moraleGaugePercentage - newValue > 0.01f);
                this.mentalGaugeValueImage.rectTransform.anchorMax = new Vector2(newValue, 1.0f);
            }
        }

        // Both pollers run every frame, but each returns at once unless its IsForTraining or
        // IsForBikeUpgrade flag is set.
        this.UpdateTrainingState();
        this.UpdateBikeUpgradeState();
    }

    void OnDestroy()
    {
        // Drops the image references when the card is destroyed.
        this.flagImage = null;
        this.ImageCyclist = null;
    }

    #region Training & Bike upgrading
    [SerializeField] private GameObject trainingLoader;

    /// <summary>
    /// The cached training for this cyclist. SpeedUp and CardTapped read it, and reset clears it.
    /// </summary>
    private TrainingState currentTrainingState;
    /// <summary>
    /// Set by finishTraining. While both this flag and trainingComplete are true, the pollers do
    /// not call finishTraining again.
    /// </summary>
    private bool isTrainingFinished = false;
    /// <summary>
    /// A countdown shared by both pollers. Reaching zero triggers a poll and resets it to one
    /// second, and buildCard sets it to zero so the first Update polls at once. If both flags were
    /// set, the countdown would drop twice per frame.
    /// </summary>
    private float updateStateTimer = 1;
    private BikeUpgradeData currentBikeUpgradeState;

    /// <summary>
    /// Once a second, it pulls the cyclist's current training and the list of pending requests from
    /// TrainingManager. From those it switches the thinking loader, enters the training or complete
    /// state, and writes the remaining time and speed-up price to the labels.
    /// </summary>
    void UpdateTrainingState()
    {
        if (IsForTraining)
        {
            // Uses unscaled time, so polling continues while Time.timeScale is zero.
            this.updateStateTimer -= Time.unscaledDeltaTime;

            if (updateStateTimer <= 0)
            {
                updateStateTimer = 1.0f;

                var TrainingStates = Singleton<TrainingManager>.Instance.GetCurrentTrainings();

                for (int i = 0; i < TrainingStates.Count; i++)
                {
                    // Gives the training for this cyclist, or null. When the list is empty the
                    // loop body never runs, and currentTrainingState keeps its earlier value until
                    // reset clears it.
                    currentTrainingState  = TrainingStates.Find((TrainingState t) => { return t.CyclistId == cyclistModel.StaticData.CyclistId; });
                }

                // The cyclist counts as thinking while its id is in the manager's list of requests
                // in progress.
                bool isCyclistInThinkingState = false;
                for (int i = 0; i < Singleton<TrainingManager>.Instance.CyclistIdWithOngoingRequests.Count; i++)
                {
                    if (Singleton<TrainingManager>.Instance.CyclistIdWithOngoingRequests[i] == cyclistModel.StaticData.CyclistId)
                    {
                        isCyclistInThinkingState = true;
                    }
                }

                // The loader is only switched on a change, because stopThinking also runs
                // updateState, which should not happen on every poll.
                if (isCyclistInThinkingState && !thinking)
                {
                    startThinking();
                }
                else if (!isCyclistInThinkingState && thinking)
                {
                    stopThinking();
                }

                if (currentTrainingState != null)
                {
                    // The card only enters the training state while more than two seconds remain,
                    // so a training that is about to end goes straight to completion.
                    if (!this.training && currentTrainingState.RemainingTimeInSeconds > 2)
                    {
                        this.training = true;
                        updateState();
                    }

                    // A time of zero or less finishes the training once, through finishTraining.
                    // The flag check on the next line stops this from repeating on later polls.
                    if (currentTrainingState.RemainingTimeInSeconds <= 0)
                    {
                        if (!isTrainingFinished || !trainingComplete)
                        {
                            finishTraining();
                        }
                    }

                    System.TimeSpan t = System.TimeSpan.FromSeconds(currentTrainingState.RemainingTimeInSeconds);
                    // The hours include whole days, so 90061 seconds (1 day, 1:01:01) is shown as
                    // "25:01:01".
                    string answer = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Days * 24 + t.Hours, t.Minutes, t.Seconds);

                    this.timerLabel.text = answer;

                    this.trainingSpeedUpCostLabel.text = currentTrainingState.CurrentSpeedUpPrice.ToString();
                }
                else
                {
                    // With no training for this cyclist, updateState chooses the button from the
                    // card's other flags.
                    updateState();
                }


            }
        }
    }

    /// <summary>
    /// Mirrors UpdateTrainingState for bike upgrades, using BikeManager's ongoing upgrades and the
    /// same shared countdown. It pauses polling while the bike screen shows its waiting-for-server
    /// overlay.
    /// </summary>
    void UpdateBikeUpgradeState()
    {
        if (IsForBikeUpgrade)
        {
            this.updateStateTimer -= Time.unscaledDeltaTime;

            // Expects ScreenManager.Instance to be a FENVALINScreenManager whose BikeScreen is a
            // BikeScreen; otherwise the casts give null and this line throws.
            bool bikeWaitingForServerVisible = ((ScreenManager.Instance as FENVALINScreenManager).BikeScreen as BikeScreen).WaitingForServerVisible();
            if (bikeWaitingForServerVisible == true)
            {
                // While the overlay is up, the countdown is held at zero, so the poll fires on the
                // first frame after the overlay hides.
                this.updateStateTimer = 0;
            }

            if (updateStateTimer <= 0 && bikeWaitingForServerVisible == false)
            {
                updateStateTimer = 1.0f;

                List<BikeUpgradeData> BikeUpgradeStates = Singleton<BikeManager>.Instance.GetOngoingUpgrades();

                for (int i = 0; i < BikeUpgradeStates.Count; i++)
                {
                    // Gives the upgrade belonging to this card's cyclist, or null. When the list
                    // is empty, the earlier value is kept.
                    currentBikeUpgradeState = BikeUpgradeStates.Find((BikeUpgradeData t) => { return t.GetCyclistId() == cyclistModel.StaticData.CyclistId; });
                }

                if (currentBikeUpgradeState != null)
                {
                    if (!this.training && currentBikeUpgradeState.RemainingTimeInSeconds > 2)
                    {
                        this.training = true;
                        updateState();
                    }

                    if (currentBikeUpgradeState.RemainingTimeInSeconds <= 0)
                    {
                        if (!isTrainingFinished || !trainingComplete)
                        {
                            // After the card switches to complete, the bike screen is refreshed so
                            // its other views show the finished upgrade.
                            finishTraining();

                            ((ScreenManager.Instance as FENVALINScreenManager).BikeScreen as BikeScreen).Refresh();
                        }
                    }

                    System.TimeSpan t = System.TimeSpan.FromSeconds(currentBikeUpgradeState.RemainingTimeInSeconds);
                    string answer = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Days * 24 + t.Hours, t.Minutes, t.Seconds);

                    this.timerLabel.text = answer;

                    // Bike upgrades expose SpeedUpPrice, where trainings expose
                    // CurrentSpeedUpPrice.
                    this.trainingSpeedUpCostLabel.text = currentBikeUpgradeState.SpeedUpPrice.ToString();
                }
                else
                {
                    updateState();
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Re-reads ownership from PlayerInventory and rebuilds the card only for owned cyclists; a
    /// card that is not owned keeps its current visuals. It is also the success callback for
    /// TrainCyclist and is called by reset.
    /// </summary>
    public void update()
    {
        if (this.cyclistModel == null)
        {
            return;
        }

        this.isBought = Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(this.cyclistModel.StaticData.CyclistId);

        if (this.isBought) {
            this.buildCard(this.cyclistModel);
        }
    }

    #region energy actions
    public void ShowEnergy()
    {
        this.energyContainer.SetActive(true);
    }

    /// <summary>
    /// Does nothing on card layouts without a bottom level background.
    /// </summary>
    public void ShowBottomLevelValue()
    {
        if (this.labelLevelBottomBg != null)
        {
            this.labelLevelBottomBg.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The bar is rounded down to one decimal before tweening: 0.8765 becomes floor(8.765) / 10 =
    /// 0.8. DOKill stops any fill tween still running, so quick repeated calls do not fight over
    /// the bar.
    /// </summary>
    public void UpdateEnergy(float value, float time = 0.2f, float delay = 0f)
    {
        float cardValue = 10f; // so card will be in format X.0, we don't wanna have Y.5283526 
        value = Mathf.FloorToInt(value * cardValue) / cardValue;

        this.energyBar.DOKill();
        this.energyBar.DOFillAmount(value, time).SetDelay(delay);
    }
    #endregion

    /// <summary>
    /// Resets every action button, marker and the energy bar to hidden before a state is chosen. It
    /// does not touch the loader, the morale gauge or notAllowedExchangeButton.
    /// </summary>
    public void HideAllStates()
    {
        if (this.labelLevelBottomBg != null)
        {
            this.labelLevelBottomBg.gameObject.SetActive(false);
        }
        this.replaceButton.SetActive(false);
        this.buyButton.SetActive(false);
        this.sellButton.SetActive(false);
        this.assignButton.SetActive(false);
        this.exchangeButton.SetActive(false);
        this.trainButton.SetActive(false);
        this.trainLockedButton.SetActive(false);
        this.trainingButton.SetActive(false);
        this.trainingCompleteButton.SetActive(false);
        this.notAllowed.SetActive(false);
        this.checkIcon.SetActive(false);
        this.energyContainer.SetActive(false);
        this.MaxLevelLabel.gameObject.SetActive(false);
        this.MaxLevelLabel.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides everything, then shows at most one button or label. The branches are tried in order:
    /// bike upgrade, scouting popup, morale select, selling, training, training complete, able to
    /// train, in team set, in current team, replaceable, in change, bought, and otherwise buyable.
    /// The first branch that matches wins.
    /// </summary>
    public void updateState()
    {
        this.HideAllStates();

        // Cards marked noButton, or cards that are thinking, stay with everything hidden.
        if (this.noButton) return;
        if (thinking) return;

        // The morale gauge is shown everywhere except on scouting popup cards.
        this.mentalGaugeParent.SetActive(!IsForScoutingPopup);

        // Default texts, which the bike upgrade branch below overwrites.
        this.trainingLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_TRAIN");
        this.trainingCompleteButtonText.text = LocalizationManager.Instance.GetLocalizedString("ID_COMPLETE_TRAINING");

        if (this.IsForBikeUpgrade)
        {
            this.trainingLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_UPGRADE");
            // This local holds this cyclist's ongoing upgrade from BikeManager, or null; it is
            // separate from the IsForBikeUpgrade field tested just above.
            var IsForBikeUpgrade = Singleton<BikeManager>.Instance.GetOngoingUpgrades().Find((BikeUpgradeData u) => { return u.GetCyclistId() == cyclistModel.StaticData.CyclistId; });

            if (IsForBikeUpgrade != null)
            {
                // The queue check reads the cached currentBikeUpgradeState, not the upgrade just
                // found.
                if (this.IsUpgradeInQueue())
                {
                    this.trainingCompleteButtonText.text = LocalizationManager.Instance.GetLocalizedString("ID_BIKE_UPGRADE_QUEUED");
                    this.actionButtonLabel.text = "trainingComplete";
                    this.trainingCompleteButton.SetActive(true);
                }
                else if (IsForBikeUpgrade.DateOfGrantingUpgrade - new System.TimeSpan(0, 0, 1) > ServerTime.Now )
                {
                    this.actionButtonLabel.text = "training";
                    this.trainingButton.SetActive(true);
                }
                else
                {
                    // Marking the upgrade finished here stops the poller from calling
                    // finishTraining again for the same upgrade.
                    this.training = false;
                    this.trainingComplete = true;
                    this.isTrainingFinished = true;

                    this.actionButtonLabel.text = "trainingComplete";
                    this.trainingCompleteButton.SetActive(true);
                }
            }
            else if (cyclistModel.TrainingData.CardLevel+1 < cyclistModel.BikeData.GetOverallUpgradesLevel() + 1)
            {
                // The branch is reached when the card level is below the bike level. With card
                // level 3 and bike level 4, the test 3 + 1 < 4 + 1 holds and the label asks for
                // level 4.
                this.trainingLockedReachLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_CYCLIST_LEVEL_TOO_LOW").Replace("{1}", (cyclistModel.TrainingData.CardLevel + 1).ToString());
                this.trainLockedButton.SetActive(true);
            }
            else if (Singleton<BikeManager>.Instance.DoesBikeHaveMaxLevel(cyclistModel.BikeData))
            {
                // At maximum bike level, only the max level label and its parent are shown.
                this.MaxLevelLabel.gameObject.SetActive(true);
                this.MaxLevelLabel.transform.parent.gameObject.SetActive(true);
            }
            else if (Singleton<BikeManager>.Instance.CantAffordUpgradeBecauseOfBikeParts(cyclistModel) > 0)
            {
                // A positive result is the number of parts still missing, which is placed into the
                // localized text.
                int nextLevelParts = Singleton<BikeManager>.Instance.CantAffordUpgradeBecauseOfBikeParts(cyclistModel);

                this.trainingLockedReachLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BIKE_UPGRADE_NOT_POSSIBLE_PARTS_NEEDED").Replace("{1}", nextLevelParts.ToString());
                this.trainLockedButton.SetActive(true);
            }
            else
            {
                this.actionButtonLabel.text = "isAbleToTraining";
                this.trainButton.SetActive(true);
                // The label shows the bike level this upgrade would reach, which is one above the
                // current overall level.
                this.trainingLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_TRAIN_TO_LEVEL").Replace("{1}", (cyclistModel.BikeData.GetOverallUpgradesLevel() + 1).ToString());        
            }
        }
        else if (IsForScoutingPopup)
        {
            // Scouting cards show no button and ignore clicks.
            this.actionButton.enabled = false;
        }
        else if (forMoraleSelect)
        {
            this.assignButton.SetActive(true);
            this.actionButtonLabel.text = "isBought";
            this.actionButton.enabled = true;
        }
        else if (isSellingEnabled)
        {
            this.sellButton.SetActive(false);
            this.actionButtonLabel.text = "isSold";
            this.actionButton.enabled = true;
        }
        else if (training)
        {
            this.actionButtonLabel.text = "training";
            this.trainingButton.SetActive(true);
        }
        else if (trainingComplete)
        {
            this.actionButtonLabel.text = "trainingComplete";
            this.trainingCompleteButton.SetActive(true);
        }
        else if (isAbleToTraining)
        {
            // The benefits may come back null; the train label below falls back to level "2" in
            // that case.
            TrainingBenefits trainingBenefits = Singleton<TrainingManager>.Instance.GetNextLevelBenefitsForCyclist(this.cyclistModel.StaticData.CyclistId);

            if (cyclistModel != null && Singleton<TrainingManager>.Instance.DoesCyclistHaveMaxLevel(this.cyclistModel.StaticData.CyclistId, this.cyclistModel.StaticData.LeagueLevel))
            {
                this.MaxLevelLabel.gameObject.SetActive(true);
                this.MaxLevelLabel.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                // A positive difference means the player's level is too low. With player level 10
                // and a difference of 2, the label asks for level 12.
                int howBigDifference = Singleton<TrainingManager>.Instance.HowBigDifferenceBetweenPlayerLevelAndCyclistTraining(cyclistModel.StaticData.CyclistId);
                if (howBigDifference > 0)
                {
                    this.trainingLockedReachLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_REACH_XP_LEVEL").Replace("{1}", (GameDataManager.Instance.PlayerStateData.Level + howBigDifference).ToString());
                    this.trainLockedButton.SetActive(true);
                }
                else
                {
                    this.actionButtonLabel.text = "isAbleToTraining";
                    this.trainButton.SetActive(true);
                    this.trainingLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_TRAIN_TO_LEVEL").Replace("{1}", trainingBenefits != null ? trainingBenefits.CardLevel.ToString() : "2");
                }            
            }
        }
        else if (this.inTemSet)
        {
            // The remaining branches only set the status text and pick a button; the last one
            // shows the buy button with the cyclist's cost.
            this.actionButtonLabel.text = "inTemSet";
            this.replaceButton.SetActive(true);
        }
        else if (this.inCurrentTeam)
        {
            this.actionButtonLabel.text = "In your team";
            this.exchangeButton.SetActive(true);
        }
        else if (this.repleceable)
        {
            this.actionButtonLabel.text = "Replace";
            this.assignButton.SetActive(true);
        }
        else if (this.inChange)
        {
            this.actionButtonLabel.text = "inChange";
            this.actionButton.enabled = false;
        }
        else if (this.isBought)
        {
            this.assignButton.SetActive(true);
            this.buyButton.SetActive(false);
            this.actionButtonLabel.text = "isBought";
        }
        else
        {
            this.actionButtonLabel.text = "!isBought";
            this.replaceButton.SetActive(false);
            this.buyButton.SetActive(true);
            this.actionButtonLabel.text = this.cyclistModel.StaticData.Cost.ToString();
        }
    }

    /// <summary>
    /// Shows the loader and hides the action buttons while a request is pending. The notAllowed,
    /// checkIcon and energy elements keep their state.
    /// </summary>
    internal void startThinking()
    {
        this.trainingLoader.SetActive(true);

        this.thinking = true;
        this.replaceButton.SetActive(false);
        this.buyButton.SetActive(false);
        this.sellButton.SetActive(false);
        this.assignButton.SetActive(false);
        this.exchangeButton.SetActive(false);
        this.trainButton.SetActive(false);
        this.trainLockedButton.SetActive(false);
        this.trainingButton.SetActive(false);
        this.trainingCompleteButton.SetActive(false);
        this.MaxLevelLabel.gameObject.SetActive(false);
        this.MaxLevelLabel.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Clearing the flag before updateState matters, because updateState returns early while
    /// thinking is still set.
    /// </summary>
    internal void stopThinking()
    {
        this.trainingLoader.SetActive(false);
        this.thinking = false;
        this.updateState();
    }

    /// <summary>
    /// Fills every visual from the given cyclist, then calls updateState. It clears the training
    /// flags and zeroes the poll countdown, so a card being reused starts fresh and polls on the
    /// next Update.
    /// </summary>
    public void buildCard(CyclistData _cyclistModel, bool isPlayerCyclist = true)
    {
        // All four speciality icons are reset together, on the assumption that they are assigned
        // as a set.
        if (this.sprinterIco != null)
        {
            this.sprinterIco.SetActive(false);
            this.roulerIco.SetActive(false);
            this.baroudeurIco.SetActive(false);
            this.climberIco.SetActive(false);
        }

        SpriteLoader.LoadSprite(flagImage, "flagssmall-gfx", _cyclistModel.StaticData.Nationality);
        SpriteLoader.LoadSprite(ImageCyclist, "portraits-gfx", _cyclistModel.StaticData.Portrait);

        // A different cyclist, or no earlier one, resets the gauge target to -1, so the gauge
        // snaps to its value further down instead of animating from the previous cyclist's fill.
        if (cyclistModel == null || _cyclistModel == null || cyclistModel.StaticData.CyclistId != _cyclistModel.StaticData.CyclistId)
        {
            moraleGaugePercentage = -1;
        }

        this.cyclistModel = _cyclistModel;

        // reset states
        this.training = false;
        this.trainingComplete = false;

        // Zero makes the pollers query the managers on the very next frame.
        this.updateStateTimer = 0;

        #region speciality
        switch (this.cyclistModel.StaticData.Type)
        {
            // UNKNOWN and any unlisted type fall back to the sprinter icon.
            case CyclistType.UNKNOWN:
                this.sprinterIco.SetActive(true);
                break;
            case CyclistType.SPRINTER:
                this.sprinterIco.SetActive(true);
                break;
            case CyclistType.BAROUDEUR:
                this.baroudeurIco.SetActive(true);
                break;
            case CyclistType.ROULEUR:
                this.roulerIco.SetActive(true);
                break;
            case CyclistType.CLIMBER:
                this.climberIco.SetActive(true);
                break;
            default:
                this.sprinterIco.SetActive(true);
                break;
        }
        #endregion

        this.isBought = Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(this.cyclistModel.StaticData.CyclistId);

        // Hides the notAllowed and selected overlays from an earlier use of the card.
        foregroundContainer.SetActive(false);

        // The composition index is stars + 0 for bronze, stars + 6 for silver and stars + 12 for
        // gold; other leagues keep 0. A silver cyclist with 3 stars uses ListColorData[9].
        int state = 0;
        int starState = this.cyclistModel.TrainingData == null ? 0 : this.cyclistModel.TrainingData.Stars;

        Material materialValue = this.regularMaterial;

        if (this.cyclistModel.StaticData.LeagueLevel == LeagueCategory.BRONZE)
        {
            state = starState;
        }
        else if (this.cyclistModel.StaticData.LeagueLevel == LeagueCategory.SILVER)
        { 
            state = (int)starState + 6;
        }
        else if (this.cyclistModel.StaticData.LeagueLevel == LeagueCategory.GOLD)
        {
            state = (int)starState + 12;
        }

        // The card counts as trainable only when CanTrainCyclist is true and
        // IsPlayerLevelTooLowToTrainCyclist is false. The result only decides the outline colour
        // in SetComposition.
        bool levelIsEnoughToTrain = Singleton<TrainingManager>.Instance.CanTrainCyclist(this.cyclistModel.StaticData);
        bool playerLevelAllowsToTrain = Singleton<TrainingManager>.Instance.IsPlayerLevelTooLowToTrainCyclist(this.cyclistModel.StaticData.CyclistId);
        bool canBeTrained = levelIsEnoughToTrain && !playerLevelAllowsToTrain;

        if (this.textMeshList == null) {
            this.textMeshList = this.GetComponentsInChildren<TextMeshProUGUI>();
        }

        foreach (var item in this.textMeshList)
        {
            // These labels are skipped by GameObject name and keep their own colour and material,
            // so renaming them in the prefab changes the result.
            if (item.name != "label_value" && item.name != "label_level" && item.name != "BikeLevelLabel" && item.name != "BikeLevelValue")
            {
                item.color = this.ListColorData[state].TextColor;
                item.fontMaterial = materialValue;
            }
        }

        // Without training data, the card shows zero stars and level 1.
        float stars = this.cyclistModel.TrainingData == null ? 0 : this.cyclistModel.TrainingData.Stars;
        float faceLevel = this.cyclistModel.TrainingData == null ? 1 : this.cyclistModel.TrainingData.CardLevel;
        float overallValue = this.cyclistModel.GetOverallValue();

        this.labelName.text = this.cyclistModel.Name;

        // The overall value is rounded to a whole number for display.
        this.labelValue.text = Mathf.Round(overallValue).ToString();
        this.bikeLevelValueLabel.text = this.cyclistModel.BikeData.GetOverallUpgradesLevel().ToString();

        // show morale gauge animation
        int moraleTotalValue = BelviniaManager.Instance.GetCyclistMoraleData(this.cyclistModel.StaticData.CyclistId).GetMoraleTotalValue();
        // The morale cap is looked up by the cyclist's league.
        int moraleMaxValue = Singleton<GameDataManager>.Instance.MoraleMaxValue[this.cyclistModel.StaticData.LeagueLevel];

        // The gauge snaps on the first build for a cyclist and on every screen except the morale
        // screen. On the morale screen, rebuilding the same cyclist keeps the current fill, and
        // Update animates it toward the new target.
        var mentalGaugeAnimationEnabled = this.moraleGaugePercentage < 0 || !forMoraleScreen;

        // The fill is the morale total over the league cap, limited to 1: 30 of 40 gives 0.75, and
        // 50 of 40 gives 1.
        this.moraleGaugePercentage = Mathf.Min(1.0f, (float)moraleTotalValue / (float)moraleMaxValue);
        // Emitters start off; Update turns them on while an animation has room left to run.
        this.EnableMoraleGaugeAnimationEmitters(false);

        if (mentalGaugeAnimationEnabled)
        {
            this.mentalGaugeValueImage.rectTransform.anchorMax = new Vector2(moraleGaugePercentage, 1.0f);
            this.mentalGaugeValueImage.rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
        }

        for (int i = 0; i < this.starList.Length; i++)
        {
            // Star i is filled while i is below the star count, so 3 stars fill indices 0, 1 and
            // 2.
            if (i <= stars - 1)
            {
                this.starList[i].fill();
            }
            else
            {
                this.starList[i].unfill();
            }
        }

        this.SetComposition(state, canBeTrained);

        if (this.labelLevelBottom != null)
        {
            this.labelLevelBottom.text = LocalizationManager.Instance.GetLocalizedString("ID_LEVEL") + " " + faceLevel;
        }

        // Choosing the action button comes last, because it depends on isBought and the training
        // flags set above.
        this.updateState();
    }

    internal void hide()
    {
        this.Shown = false;
    }

    internal void show()
    {
        this.Shown = true;
    }

    /// <summary>
    /// The alpha is lowered while the object is inactive; forceShow restores it to 1.
    /// </summary>
    internal void forceHide()
    {
        this.gameObject.SetActive(false);
        this.Shown = false;
        this.canvasGroup.alpha = 0.3f;
    }

    internal void forceShow()
    {
        this.gameObject.SetActive(true);
        this.Shown = true;
        this.canvasGroup.alpha = 1.0f;
    }

    /// <summary>
    /// Unlike the selected state, the not-allowed overlay leaves the card clickable.
    /// </summary>
    internal void notAllowedState()
    {
        this.checkIcon.SetActive(false);
        this.notAllowed.SetActive(true);
        this.foregroundContainer.SetActive(true);
        this.actionButton.enabled = true;
    }

    internal void removeNotAllowedState()
    {
        this.notAllowed.SetActive(false);
        this.foregroundContainer.SetActive(false);
    }

    /// <summary>
    /// The selected state shows the check icon and blocks further clicks until removeSelectedState
    /// runs.
    /// </summary>
    internal void setSelectedState()
    {
        this.notAllowed.SetActive(false);
        this.checkIcon.SetActive(true);
        this.foregroundContainer.SetActive(true);
        this.actionButton.enabled = false;
    }

    internal void removeSelectedState()
    {
        this.foregroundContainer.SetActive(false);
        this.actionButton.enabled = true;
    }

    /// <summary>
    /// Only acts on cyclists busy with a tour, and never on morale select cards. When a not-allowed
    /// label exists, all buttons are hidden and the busy text is shown in its place.
    /// </summary>
    internal void ShowBusy()
    {
        if (!this.cyclistModel.IsBusyWithTour() || this.forMoraleSelect)
        {
            return;
        }

        this.notAllowedState();

        if (this.LabelNotAllowed != null)
        {
            this.HideAllStates();
            this.notAllowed.SetActive(true);        

            if (this.cyclistModel.IsBusyWithTour())            
            {
                this.LabelNotAllowed.text = LocalizationManager.Instance.GetLocalizedString("ID_BUSY_TOUR");
                this.notAllowedExchangeButton.SetActive(false);
            }        
        }
    }

    /// <summary>
    /// Both overrides last only until the next buildCard writes the computed values again.
    /// </summary>
    internal void OverrideBikeLevel(int bikeLevel)
    {
        this.bikeLevelValueLabel.text = bikeLevel.ToString();
    }

    internal void OverrideOverallLevel(int overallLevel)
    {
        this.labelValue.text = overallLevel.ToString();
    }

    /// <summary>
    /// Emitters restart only on a change from off to on, so calling this every frame does not reset
    /// them. Any disable call pauses them, and so does any call made while Controller asks for
    /// performance optimisation.
    /// </summary>
    private void EnableMoraleGaugeAnimationEmitters(bool enable = true)
    {
        if (enable && !Controller.Instance.ShouldOptimizePerformance)
        {
            if (!this.moraleGaugeAnimationEmittersEnabled)
            {
                this.moraleGaugeAnimationEmittersEnabled = true;

                this.mentalIncreasingAnimationParticleEmitters[0].RestartEmitter();
                this.mentalIncreasingAnimationParticleEmitters[1].RestartEmitter();
            }
        }
        else
        {
            this.moraleGaugeAnimationEmittersEnabled = false;
            {
                this.mentalIncreasingAnimationParticleEmitters[0].PauseEmitter();
                this.mentalIncreasingAnimationParticleEmitters[1].PauseEmitter();
            }
        }
    }

    /*
     * returns card position plus sets widthOfRectangle if its visible on the screen (optimization), if not set to zero
     */
    public Vector3 GetCardPosition(out float widthOfRectangle)
    {
        // GetWorldCorners fills the four corners, and their mean is the card's centre.
        Vector3[] corners = new Vector3[4];
        cardRect.GetWorldCorners(corners);

        Vector3 positionMean = Vector3.zero;

        float minX = float.MaxValue;
        float maxX = float.MinValue;

        for (int i = 0; i < corners.Length; ++i)
        {
            positionMean += corners[i]; 

            if (corners[i].x < minX)
            {
                minX = corners[i].x;
            }
            if (corners[i].x > maxX)
            {
                maxX = corners[i].x;
            }
        }

        // The width is returned as a fraction of the screen only while the card lies fully inside
        // the horizontal bounds. For example, corners from 100 to 400 on a 1080-wide screen give
        // 300 / 1080 ≈ 0.28; a card that is partly off screen gives 0.
        widthOfRectangle = ((maxX < Screen.width) && (minX > 0)) ? (maxX - minX) / Screen.width : 0;

        return positionMean / corners.Length;
    }

    /// <summary>
    /// Applies one ListColorData entry to every shape, star, icon and label. The outlines are
    /// hidden here but coloured green or red by canBeTrained, ready for whatever turns them on.
    /// </summary>
    private void SetComposition(int compositionId, bool canBeTrained)
    {
        foreach (var item in this.outlineShapes)
        {
            item.sprite = this.ListColorData[compositionId].BackgroundCard;
            item.gameObject.SetActive(false);
            item.color = canBeTrained ? Color.green : Color.red;
        }

        foreach (Image item in this.ForegroundShapes)
        {
            item.sprite = this.ListColorData[compositionId].BackgroundCard;
        }

        foreach (Image item in this.BackgroundShapes)
        {
            item.sprite = this.ListColorData[compositionId].BackgroundCard;
        }

        foreach (Image item in this.BackgroundGradientsShapes)
        {
            item.sprite = this.ListColorData[compositionId].BackgroundGradient;
        }

        foreach (Image item in this.specialityIcons)
        {
            item.color = this.ListColorData[compositionId].TextColor;
        }

        for (int i = 0; i < this.starList.Length; i++)
        {
            this.starList[i].filled.sprite = this.ListColorData[compositionId].StarFill;
        }

        // One text colour is shared by the name, bike level, overall value and max level labels.
        this.labelName.color = this.bikeLevelValueLabel.color = this.labelValue.color = this.MaxLevelLabel.color = this.ListColorData[compositionId].TextColor;
        this.labelNameBg.sprite = this.ListColorData[compositionId].CyclistNameBg;
        // Some compositions have no name background, and the image is disabled for those.
        this.labelNameBg.enabled = this.ListColorData[compositionId].nameHasBg;

        this.labelValueBg.sprite = this.ListColorData[compositionId].CardValueBg;

        // Only card layouts that have a bottom level label get its background and colour.
        if (this.labelLevelBottomBg != null && this.labelLevelBottom != null)
        {
            this.labelLevelBottomBg.sprite = this.ListColorData[compositionId].CyclistNameBg;
            this.labelLevelBottomBg.enabled = this.ListColorData[compositionId].nameHasBg;

            this.labelLevelBottom.color = this.ListColorData[compositionId].TextColor;
        }
    }

    /// <summary>
    /// Fills the shared info modal with localized title, body and button texts. The bike version
    /// asks for card level + 1. The training version asks for the player level plus the missing
    /// difference, and both wrap that number in a rich text colour tag.
    /// </summary>
    private void ShowLevelTooLowToTrainPopup(bool forBike = false)
    {
        if (forBike)
        {
            ScreenManager.Instance.InfoModal.Setup
           (
               LocalizationManager.Instance.GetLocalizedString("ID_BIKE_UPGRADE_PROBLEM_RIDER_LEVEL_TOO_LOW_TITLE"),
               LocalizationManager.Instance.GetLocalizedString("ID_BIKE_UPGRADE_RIDER_LEVEL_TOO_LOW_DESCRIPTION_NEW").Replace("{1}", "<color=#EFC62DFF>" + (cyclistModel.TrainingData.CardLevel + 1).ToString() + "</color>"),
               LocalizationManager.Instance.GetLocalizedString("ID_BIKE_UPGRADE_PROBLEM_RIDER_LEVEL_TOO_LOW_BUTTON")
           );
        }
        else
        {
            // Falls back to a difference of 1 when there is no cyclist data to ask about.
            int howBigDifference = cyclistModel != null && cyclistModel.StaticData != null ? Singleton<TrainingManager>.Instance.HowBigDifferenceBetweenPlayerLevelAndCyclistTraining(cyclistModel.StaticData.CyclistId) : 1;

            ScreenManager.Instance.InfoModal.Setup
            (
                LocalizationManager.Instance.GetLocalizedString("ID_RIDER_TRAINING_PROBLEM_PLAYER_LEVEL_TOO_LOW_TITLE"),
                LocalizationManager.Instance.GetLocalizedString("ID_RIDER_TRAINING_PROBLEM_PLAYER_LEVEL_TOO_LOW_DESCRIPTION_NEW").Replace("{1}", "<color=#EFC62DFF>" + (GameDataManager.Instance.PlayerStateData.Level + howBigDifference).ToString() + "</color>"),
                LocalizationManager.Instance.GetLocalizedString("ID_RIDER_TRAINING_PROBLEM_PLAYER_LEVEL_TOO_LOW_BUTTON")
            );
        }
    }

    #region Cyclist Card feature buttons “click” functions
    /// <summary>
    /// Routes a tap by card mode, checking in a fixed order: maximum level, queued or thinking,
    /// complete (collect benefits), running with more than two seconds left (speed up), and level
    /// too low (popup). Otherwise it starts a new upgrade or training.
    /// </summary>
    public void CardTapped()
    {
        if (IsForBikeUpgrade)
        {
            if (Singleton<BikeManager>.Instance.DoesBikeHaveMaxLevel(cyclistModel.BikeData))
            {
                // doing nothing for now
            }
            else if (this.IsUpgradeInQueue())
            {
                // doing nothing for now
            }
            else if (trainingCompleteButton.gameObject.activeSelf)
            {
                // The active complete button is the signal that the upgrade can be collected.
                SeeBikeBenefits();
            }
            else if (trainingButton.gameObject.activeSelf && this.currentBikeUpgradeState != null && this.currentBikeUpgradeState.RemainingTimeInSeconds > 2)
            {
                // The two-second guard matches the pollers, so a nearly finished upgrade is not
                // sped up.
                SpeedUpBike();
            }
            else if (BikeManager.BikeUpgradeImpossibleBecauseCyclistLevelTooLow(cyclistModel))
            {
                // A cyclist level below the bike requirement shows the bike variant of the popup.
                ShowLevelTooLowToTrainPopup(true);
            }
            else
            {
                ((ScreenManager.Instance as FENVALINScreenManager).BikeScreen as BikeScreen).CyclistBikeSelected(cyclistModel.StaticData.CyclistId);
            }
        }
        else if (IsForTraining)
        {
            // Taps are ignored while a request for this cyclist is still pending.
            if (thinking)
            {
                // nothing can be done while thinking
            }
            else if (Singleton<TrainingManager>.Instance.DoesCyclistHaveMaxLevel(cyclistModel.StaticData.CyclistId, cyclistModel.StaticData.LeagueLevel))
            {
                // doing nothing for now
            }
            else if (trainingCompleteButton.gameObject.activeSelf)
            {
                SeeBenefits();
            }
            else if (trainingButton.gameObject.activeSelf && this.currentTrainingState != null && this.currentTrainingState.RemainingTimeInSeconds > 2)
            {
                SpeedUp();
            }
            else if (Singleton<TrainingManager>.Instance.IsPlayerLevelTooLowToTrainCyclist(cyclistModel.StaticData.CyclistId))
            {
                // The training variant of the popup shows the player level that must be reached.
                ShowLevelTooLowToTrainPopup();
            }
            else
            {
                // The close callback is set to an empty action, so dismissing the modal only
                // closes it; confirming continues in TrainCyclistConfirmed.
                this.ChoiceTrainingModal.closeCallback = () => { };
                this.ChoiceTrainingModal.confirmCallback = this.TrainCyclistConfirmed;

                this.ChoiceTrainingModal.setData(cyclistModel);

                ScreenManager.Instance.OpenInteractiveElement(this.ChoiceTrainingModal);
            }
        }
    }

    /// <summary>
    /// Closes the choice modal and checks the conditions again, since they can change while the
    /// modal is open. A level that is too low shows the popup, a failed CanTrainCyclist shows the
    /// coin shortfall modal, and otherwise training starts with update as the success callback.
    /// </summary>
    private void TrainCyclistConfirmed()
    {
        this.ChoiceTrainingModal.Close();

        bool playerLevelAllowsToTrain = Singleton<TrainingManager>.Instance.IsPlayerLevelTooLowToTrainCyclist(cyclistModel.StaticData.CyclistId);

        if (!playerLevelAllowsToTrain)
        {
            if (!Singleton<TrainingManager>.Instance.CanTrainCyclist(cyclistModel.StaticData))
            {
                ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.COIN, true);
                ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
            }
            else
            {
                /* PLAYER TRAINING STARTED */
                Singleton<TrainingManager>.Instance.TrainCyclist(cyclistModel.StaticData, 1, this.update, StartTrainingError);
            }
        }
        else
        {
            ShowLevelTooLowToTrainPopup();
        }
    }

    /// <summary>
    /// A failed start is only logged; the card keeps its current state.
    /// </summary>
    private void StartTrainingError(Exception ex)
    {
        Debug.LogError("TrainingController::StartTrainingError - exception: " + ex.ToString());
    }

    /// <summary>
    /// Runs after a successful server reply. It clears the loader, drops the cached training and
    /// upgrade data, rebuilds the card through update, and refreshes the top UI.
    /// </summary>
    void finalizeWork()
    {
        this.stopThinking();
        this.reset();

        (ScreenManager.Instance as FENVALINScreenManager).topUI.refresh();
    }

    internal void clear()
    {
        this.stopThinking();
        this.reset();
    }

    /// <summary>
    /// Sends the finish request and then enters thinking. Because reset runs update, which can
    /// rebuild the card and run updateState, startThinking has to come after it to hide the buttons
    /// again.
    /// </summary>
    void saveSpeedUpBenefits()
    {
        Singleton<TrainingManager>.Instance.FinishTraining(this.cyclistModel.StaticData.CyclistId, this.finalizeWork, this.speedUpCallbackError, true, this.trainingSlotId);

        this.reset();
        this.startThinking();
    }

    /// <summary>
    /// Moves the card to the complete state and sets the flags that stop the pollers from calling
    /// this again. updateState then redraws the buttons from those flags.
    /// </summary>
    void finishTraining()
    {
        this.training = false;
        this.trainingComplete = true;
        this.isTrainingFinished = true;
        trainingButton.gameObject.SetActive(false);
        trainingCompleteButton.gameObject.SetActive(true);

        (ScreenManager.Instance as FENVALINScreenManager).topUI.refresh();

        this.updateState();
    }

    /// <summary>
    /// Uses the same hours-including-days format as the pollers.
    /// </summary>
    internal void updateTimer(int seconds)
    {
        System.TimeSpan t = System.TimeSpan.FromSeconds(seconds);
        this.timerLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Days * 24 + t.Hours, t.Minutes, t.Seconds);
    }

    internal void trainingCompleteState()
    {
        this.finishTraining();
    }

    /// <summary>
    /// Shared failure path for finish and speed-up requests. It clears thinking and rebuilds the
    /// card from current data.
    /// </summary>
    void speedUpCallbackError (Exception exception)
    {
        this.stopThinking();
        update();
        Debug.LogError("[Training Slot] speed up error");
    }

    /// <summary>
    /// Collects a finished training. It shows thinking, asks TrainingManager to finish it, and on
    /// success queues a popup for the cyclist and finalizes the card.
    /// </summary>
    public void SeeBenefits()
    {
        SoundManager.Instance.PlaySound("MENU_SELECT");

        this.startThinking();

        int cyclistID = this.cyclistModel.StaticData.CyclistId;

        Singleton<TrainingManager>.Instance.FinishTraining
        (
            cyclistID,
            FinishTrainingCallbackSuccess,
            this.speedUpCallbackError,
            true,
            this.trainingSlotId
        );

        void FinishTrainingCallbackSuccess()
        {
            // Clearing trainingComplete before finalizeWork keeps the rebuilt card from showing
            // the complete button again.
            this.trainingComplete = false;

            // Inside this local function, cyclistModel is the static data found by id, not the
            // card's field.
            CyclistStaticData cyclistModel = GameDataManager.Instance.CyclistsStaticDataList.Find((CyclistStaticData c) => { return c.CyclistId == cyclistID; });
            CyclistData cyclistData = new CyclistData(cyclistModel);
            Singleton<TrainingManager>.Instance.TrainingPopupsQueue.Add(cyclistData);
            this.finalizeWork();
        }
    }

    public void SpeedUp()
    {
        SoundManager.Instance.PlaySound("TRAINING_SPEEDUP");

        // When the player cannot afford the speed-up, the cash shortfall modal opens instead.
        if (!Singleton<TrainingManager>.Instance.CanSpeedUpCyclist(this.cyclistModel.StaticData))
        {
            ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH, true);
            ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
        }
        else
        {
            this.startThinking();

            int cyclistID = this.cyclistModel.StaticData.CyclistId;

            Singleton<TrainingManager>.Instance.SpeedUpTraining
            (
                cyclistID,
                SpeedUpTrainingCallbackSuccess,
                this.speedUpCallbackError, 
                this.trainingSlotId
            );

            void SpeedUpTrainingCallbackSuccess()
            {
                // finishTraining sets trainingComplete, which is cleared right after so the queued
                // popup, not the button, shows the result.
                this.finishTraining();

                this.trainingComplete = false;

                CyclistStaticData cyclistModel = GameDataManager.Instance.CyclistsStaticDataList.Find((CyclistStaticData c) => { return c.CyclistId == cyclistID; });
                CyclistData cyclistData = new CyclistData(cyclistModel);
                Singleton<TrainingManager>.Instance.TrainingPopupsQueueFromSpeedUp.Add(cyclistData);

                // finalizeWork clears thinking and rebuilds the card after the popup data is
                // queued.
                this.finalizeWork();
            }
        }

        (ScreenManager.Instance as FENVALINScreenManager).refreshUI();
    }

    /// <summary>
    /// Reads the cached upgrade state and reports not queued while none is cached.
    /// </summary>
    private bool IsUpgradeInQueue()
    {
        if (this.currentBikeUpgradeState != null)
        {
            return this.currentBikeUpgradeState.IsUpgradeInQueue();
        }

        return false;
    }

    /// <summary>
    /// Collecting a finished bike upgrade goes through the same path as a speed-up.
    /// </summary>
    public void SeeBikeBenefits()
    {
        SpeedUpBike();
    }

    /// <summary>
    /// Needs a cached upgrade. It computes the overall value and bike level before and after the
    /// part upgrade, and builds the result modal from the previous and next parts. The modal opens
    /// only in the server callback, and the waiting overlay is shown meanwhile, which pauses
    /// UpdateBikeUpgradeState.
    /// </summary>
    public void SpeedUpBike()
    {
        if (this.currentBikeUpgradeState != null)
        {
            List<BikePartItem> bikeParts = ItemDatabase.Instance.GetBikePartList(this.currentBikeUpgradeState.BikePartToBeGranted);
            // The part level is used as an index into the part list, and bikeParts[index - 1]
            // below requires it to be at least 1.
            int index = this.currentBikeUpgradeState.GetLevelOfUpgradingBikePart();

            int cyclistID = this.currentBikeUpgradeState.GetCyclistId();
            CyclistData cyclistData = new CyclistData((GameDataManager.Instance.CyclistsStaticDataList.Find((CyclistStaticData cs) => { return cs.CyclistId == cyclistID; })));
            BikeUpgradeItem bikeUpgrade = Singleton<BikeManager>.Instance.FindBikeUpgradeFromBikePart(bikeParts[index]);

            int oldValue = Mathf.RoundToInt(cyclistData.GetOverallValue());
            int oldBikeLevel = cyclistData.BikeData.GetOverallUpgradesLevel();

            int newValue = Mathf.RoundToInt(cyclistData.GetOverallValueAfterBikeUpgrade(bikeUpgrade));

            ((ScreenManager.Instance as FENVALINScreenManager).BikeScreen as BikeScreen).ShowWaitingForServerOverlay(true);

            this.BikePartUpgradeModal.confirmCallback = () =>
            {
                this.BikePartUpgradeModal.Close();
            };

            this.BikePartUpgradeModal.BuildParts(bikeParts[index - 1], bikeParts[index], bikeUpgrade, cyclistData, oldBikeLevel, oldValue, newValue);
            
            void Callback()
            {
                ((ScreenManager.Instance as FENVALINScreenManager).BikeScreen as BikeScreen).ShowWaitingForServerOverlay(false);
                ((ScreenManager.Instance as FENVALINScreenManager).BikeScreen as BikeScreen).bikeManagementController.Refresh();
                ((ScreenManager.Instance as FENVALINScreenManager).BikeScreen as BikeScreen).bikeUpgradesManagementController.Refresh();

                this.finishTraining();

                this.trainingComplete = false;

                this.finalizeWork();

                this.BikePartUpgradeModal.Open();
            }

            // A positive remaining time asks the server to speed the upgrade up; otherwise the
            // finished upgrade is claimed. Both requests share the same callback.
            if (this.currentBikeUpgradeState.RemainingTimeInSeconds > 0)
            {
                SoundManager.Instance.PlaySound("TRAINING_SPEEDUP");
                Singleton<BikeManager>.Instance.SpeedUpBikeUpgrade(this.currentBikeUpgradeState, Callback);
            }
            else
            {
                SoundManager.Instance.PlaySound("MENU_SELECT");
                Singleton<Selrolor.FenvaLin.BikeManager>.Instance.FinishBikeUpgrade(this.currentBikeUpgradeState, Callback);
            }
        }
        else
        {
            Debug.LogError("CyclistCardView::SpeedUpBike - currentBikeUpgradeState is null!");
        }
    }

    /// <summary>
    /// Forgets the finished flag and the cached training and upgrade, then rebuilds through update.
    /// The next poll fetches fresh state.
    /// </summary>
    public void reset()
    {
        this.isTrainingFinished = false;

        this.currentTrainingState = null;
        this.currentBikeUpgradeState = null;

        update();
    }
    #endregion

    /// <summary>
    /// One visual theme per composition index: card sprites, text colour, star fill, and
    /// backgrounds for the value and the name.
    /// </summary>
    [System.Serializable]
    public class ColorData
    {
        public Sprite BackgroundCard;
        public Sprite BackgroundGradient;
        public Color TextColor;
        public Sprite StarFill;
        public Sprite CardValueBg;
        public Sprite CyclistNameBg;
        public bool nameHasBg;
    }
}
