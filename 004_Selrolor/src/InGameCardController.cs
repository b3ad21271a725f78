/*
 * Drives one cyclist's card in the race HUD. While the cyclist races, a one-second timer refreshes
 * the rank, action text, energy and effort targets and the action icon. Every frame the card eases
 * the effort and morale bars, picks a background animation, shows or hides the morale button and
 * slides the card to its horizontal slot. Init must run before the first Update, because Update
 * reads Cyclist without a null check. Tutorial flags and steps hide parts of the card. Pointer and
 * button handlers write back to GameplayController (leader selection, time scale, pause) and to
 * the Cyclist.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Selrolor.Resources;
using FenvaLin.ResourcesManagement.Loading;
using DG.Tweening;
using Selrolor;
using FenvaLin.Localization;
using Tutorial;

public class InGameCardController : MonoBehaviour
{
    public Cyclist Cyclist;
    public RectTransform EnergyBar;
    public RectTransform ConsumeBar;
    public RectTransform MoraleBar;
    [SerializeField] private GameObject MoraleBarFullAnimationParent;
    [SerializeField] private GameObject MoraleUsedFirstTimePopupParent;

    public TMPro.TextMeshProUGUI LabelRank;
    public TMPro.TextMeshProUGUI LabelName;
    public TMPro.TextMeshProUGUI LabelDescription;
    public Button ButtonFocus;
    public Image JerseyImage;
    public Animator Animator;

    public GameObject sprinterIco;
    public GameObject roulerIco;
    public GameObject baroudeurIco;
    public GameObject climberIco;

    /// <summary>
    /// Whether the expanded state was last triggered on the Animator. Hide and Show fire a trigger
    /// only when this changes, and the notification methods set it too.
    /// </summary>
    private bool shown;

    /// <summary>
    /// Countdown in seconds to the next slow refresh. It starts at 0, so the first unfinished
    /// Update refreshes at once.
    /// </summary>
    private float updateTimer;

    public Image ActionIcon;
    /// <summary>
    /// Action type whose icon was last loaded. It is compared each tick so the sprite is reloaded
    /// only on a change.
    /// </summary>
    private CyclistActionType currentActionIcon;

    [SerializeField] private Button useMoraleButton;

    [SerializeField] private Image boxBackground;

    [SerializeField] private GenericAnimationColorChange boxBackgroundColorChange;

    [SerializeField] private GenericAnimationColorChange boxBackgroundColorChangeWhenNothingPossible;

    [SerializeField] private Color usingMoraleBackgroundColor;

    [SerializeField] private CanvasParticleAnimationController increaseMoraleAnimation;

    [SerializeField] private CanvasParticleAnimationController decreaseMoraleAnimation;

    [SerializeField] private CanvasParticleAnimationController useMoraleAnimation;

    [SerializeField] private TMPro.TextMeshProUGUI moraleChangeLabel;

    [SerializeField] private GenericAnimationScaleChange boxScaleChange;

    [SerializeField] private GameObject leaderIconEmptySpaceReference; 

    [SerializeField] private GameObject leaderIconReference; 

    /// <summary>
    /// Morale points seen on the previous UpdateMorale. The difference from the current value
    /// drives the gain or loss effects and the signed number in moraleChangeLabel.
    /// </summary>
    private int currentMoralePoints;

    private string speedSuffixCache;

    /// <summary>
    /// Effort fill actually drawn, eased toward consumeBarValue every frame.
    /// </summary>
    private float forceBarInterpolatedValue;

    /// <summary>
    /// Target effort fill, set by SetConsumeBar once per refresh.
    /// </summary>
    private float consumeBarValue;

    /// <summary>
    /// Whether the loaded icon is the supplies-fetched variant of the bring-supplies action. It is
    /// part of the icon change test.
    /// </summary>
    private bool deliveringSupplies;

    private RectTransform leaderIconReferenceRectTransform;

    private RectTransform boxBackgroundRectTransform;

    /// <summary>
    /// Horizontal spacing between card slots, computed in Start. Before Start it is -1.
    /// </summary>
    private float cyclistBoxWidth = -1f;

    /// <summary>
    /// Slot the card last moved to. -1 forces the first move.
    /// </summary>
    private int currentOrder = -1;

    private bool isOutsideMainGroup = false;

    [SerializeField] private List<TutorialHandUI> tutorialHandUI;

    /// <summary>
    /// Slot index for this card. Negative values make Update skip positioning entirely.
    /// </summary>
    public int Order = -1;


    void Start()
    {
        ButtonFocus.onClick.AddListener(OnButtonClick);
        speedSuffixCache = LocalizationManager.Instance.GetLocalizedString("ID_SPEED_SUFFIX");
        // Slot width scales with the screen aspect ratio. At 1920x1080, 1536 * 1.7778 * 0.9 * 0.2
        // is about 491.5.
        cyclistBoxWidth = 1536f * 
            Screen.width / Screen.height * 0.9f * 0.2f;
    }

    /// <summary>
    /// Binds the card to a cyclist and fills the parts that do not change each second. The morale
    /// bar is set directly to its percentage so it does not ease in from an old value.
    /// currentMoralePoints is seeded so the first UpdateMorale shows no change, and the change
    /// label starts fully transparent.
    /// </summary>
    public void Init(Cyclist cyclist)
    {
        Cyclist = cyclist;

        UpdateLabelName();
        UpdateLabelDescription();
        UpdateLabelRanking();
        UpdateJersey();

        // At most one type icon is active, and none for a type outside these four.
        sprinterIco.SetActive(Cyclist.Data.StaticData.Type == CyclistType.SPRINTER);
        roulerIco.SetActive(Cyclist.Data.StaticData.Type == CyclistType.ROULEUR);
        baroudeurIco.SetActive(Cyclist.Data.StaticData.Type == CyclistType.BAROUDEUR);
        climberIco.SetActive(Cyclist.Data.StaticData.Type == CyclistType.CLIMBER);

        currentMoralePoints = Cyclist.MoralePoints;
        MoraleBar.anchorMax = new Vector2(Cyclist.MoralePointsPercentage, 1f);
        // Zeroing the offset leaves the bar's size and place set only by its anchors.
        MoraleBar.anchoredPosition = new Vector2(0f, 0f);
        moraleChangeLabel.color = new Color(1f, 1f, 1f, 0f);
    }

    public void EnableTutorialHand(bool show = true)
    {
        for (int i = 0; i < tutorialHandUI.Count; ++i)
        {
            tutorialHandUI[i].gameObject.SetActive(show);
        }
    }

    public void Hiding()
    {
    }

    public void Showing()
    {

    }

    void Update()
    {
        if (!Cyclist.Finished)
        {
            updateTimer -= Time.deltaTime;

            if (updateTimer <= 0)
            {
                // Adding one second, rather than resetting to one, keeps the refresh cadence
                // steady when frames overshoot.
                updateTimer += 1.0f;

                UpdateLabelDescription();
                UpdateLabelRanking();

                // Raw values are normalised by fixed divisors and not clamped. A VirtualEnergy of
                // 7500 gives a fill of 0.75.
                UpdateEnergyBar(Cyclist.VirtualEnergy / 10000.0f);
                SetConsumeBar(Cyclist.ForceCurrentlyBeingApplied / 800.0f);

                // The && short-circuits, so the cast to the bring-supplies state is only reached
                // when the action type matches it.
                bool deliveringSuppliesNow = Cyclist.State.GetActionType() == CyclistActionType.RECOVER_BRING_SUPPLIES
                    && (Cyclist.State as CyclistStateRecoveryBringSupplies).SuppliesFetched; 

                if (currentActionIcon != Cyclist.State.GetActionType()
                    || deliveringSupplies != deliveringSuppliesNow)
                {
                    // A group of one selects a different icon variant from the helper.
                    bool onlyPlayercontrolledCyclist = Cyclist.Group.Cyclists.Count <= 1;
                    currentActionIcon = Cyclist.State.GetActionType();
                    SpriteLoader.LoadSprite(ActionIcon, "gameplay-scene-generic-assets", CyclistActionHelpers.GetIconName(currentActionIcon, onlyPlayercontrolledCyclist, deliveringSuppliesNow));

                    deliveringSupplies = deliveringSuppliesNow;
                }
            }

            // Highlight pulses while this cyclist's action dialog is open. Otherwise the "nothing
            // possible" animation runs only when no actions are available, and the background is
            // reset to white.
            if (GameplayUI.Instance.TopUI.IsActionDialogBoxVisibleForCyclist(Cyclist))
            {
                boxBackgroundColorChange.enabled = true;
                boxBackgroundColorChangeWhenNothingPossible.enabled = false;
            }
            else
            {
                boxBackgroundColorChange.enabled = false;
                boxBackgroundColorChangeWhenNothingPossible.enabled = CyclistExecutorStrategyHandler.GetPossibleActions(Cyclist).Count <= 0;
                boxBackground.color = Color.white;
            }

            // Both run every frame, outside the one-second timer, so the bars move smoothly.
            UpdateConsumeBar();

            UpdateMorale();

            if (GameplayController.Instance.IsTutorial && TutorialController.INGAME_TUTORIAL_I)
            {
                IngameTutorialStep step = (GameplayController.Instance.Adaptee as GameplayControllerHandlerTutorial).TutorialStep;
                sprinterIco.transform.parent.parent.gameObject.SetActive(step >= IngameTutorialStep.START_HAND_THIRD_CLICK);
                LabelRank.gameObject.SetActive(step >= IngameTutorialStep.START_HAND_FOURTH_CLICK);

                EnergyBar.transform.parent.parent.parent.gameObject.SetActive(false);
            }
            else if ((GameplayController.Instance.IsTutorial && TutorialController.INGAME_TUTORIAL_II)
                || TutorialController.TUTORIAL_BREAK_I)
            {
                EnergyBar.transform.parent.parent.parent.gameObject.SetActive(false);
            }
            else if (GameplayController.Instance.IsTutorial && TutorialController.INGAME_TUTORIAL_III)
            {
                var step = (GameplayController.Instance.Adaptee as GameplayControllerHandlerTutorial).TutorialStep;
                // In tutorial III, the energy and effort bars appear only after step
                // PRESS_VIRTUALLY_D.
                EnergyBar.transform.parent.gameObject.SetActive(step > IngameTutorialStep.PRESS_VIRTUALLY_D);
                ConsumeBar.transform.parent.gameObject.SetActive(step > IngameTutorialStep.PRESS_VIRTUALLY_D);
                MoraleBar.transform.parent.gameObject.SetActive(false);
            }
            else if (TutorialController.INGAME_TUTORIAL_IV || TutorialController.INGAME_TUTORIAL_V)
            {
                MoraleBar.transform.parent.gameObject.SetActive(false);
            }           
        }
        else
        {
            // A finished cyclist keeps an up-to-date final rank. All morale visuals are switched
            // off, and the "nothing possible" animation is forced on.
            UpdateLabelRanking();

            useMoraleButton.gameObject.SetActive(false);
            MoraleBarFullAnimationParent.SetActive(false);
            useMoraleAnimation.UpdateAnimationEmitters(false);
            increaseMoraleAnimation.UpdateAnimationEmitters(false);
            decreaseMoraleAnimation.UpdateAnimationEmitters(false);
            boxBackgroundColorChange.enabled = false;
            boxBackgroundColorChangeWhenNothingPossible.enabled = true;
            boxBackground.color = Color.white;
        }
    
        // Positioning runs for both finished and racing cyclists.
        bool isOutsideMainGroupNow = Cyclist.IsNotInMainPlayerGroup();
        // During a tutorial, cards stay put until the step reaches START_CYCLIST_SELECTION.
        if (!GameplayController.Instance.IsTutorial || 
            (GameplayController.Instance.Adaptee as GameplayControllerHandlerTutorial).TutorialStep >= IngameTutorialStep.START_CYCLIST_SELECTION)
        {
            if (Order >= 0)
            {
                // A tween starts only when the slot or the group status changes, so a running
                // tween is not restarted every frame.
                if (currentOrder < 0 || currentOrder != Order || isOutsideMainGroup != isOutsideMainGroupNow)
                {
                    bool behindMainGroup = Cyclist.IsBehindMainPlayerGroup();
                    // Slot 2 sits at x = 0, and a cyclist off the main group shifts a quarter
                    // slot: behind lowers x, ahead raises it. With width 491.52, Order 0 behind
                    // goes to -983.04 - 122.88 = -1105.92, and Order 3 ahead goes to 614.4.
                    transform.DOLocalMoveX((Order - 2) * cyclistBoxWidth - (isOutsideMainGroupNow ? (behindMainGroup ? cyclistBoxWidth / 4 : -cyclistBoxWidth / 4) : 0), 0.5f);

                    currentOrder = Order;
                    isOutsideMainGroup = isOutsideMainGroupNow;
                }
            }
        }

        bool hideLeaderIcon = false;
        if (GameplayController.Instance.IsTutorial && TutorialController.INGAME_TUTORIAL_I)
        {
            hideLeaderIcon = true;
        }

        bool leaderIconBeingSelectedNow = GameplayController.Instance.LeaderIsBeingSelected;
        bool topUiVisible = GameplayUI.Instance.TopUI.InGameNotificationController.IsVisible();
        bool isCurrentCyclistInOutsideMainGroupAction = Cyclist.IsInOutsideMainGroupAction();

        // The leader icon marks the camera-followed cyclist outside leader selection, except in
        // tutorial I.
        leaderIconReference.SetActive(
            !leaderIconBeingSelectedNow
            && GameplayController.Instance.GameCamera.CameraFollowedCyclist == Cyclist 
            && !hideLeaderIcon);
        // During selection, the empty-space placeholder shows only on main-group cards with no
        // notification and no outside-group action. In tutorial II it shows only on sprinters or
        // the followed cyclist.
        leaderIconEmptySpaceReference.SetActive(
            leaderIconBeingSelectedNow 
            && !isOutsideMainGroupNow 
            && !topUiVisible 
            && !isCurrentCyclistInOutsideMainGroupAction
            && (!TutorialController.INGAME_TUTORIAL_II || Cyclist.Data.StaticData.Type == CyclistType.SPRINTER || GameplayController.Instance.GameCamera.CameraFollowedCyclist == Cyclist));
    }

    /// <summary>
    /// Sets the energy fill instantly, unlike the 0.5 s tween in UpdateEnergyBar.
    /// </summary>
    public void ForceUpdateEnergyBar()
    {
        EnergyBar.anchorMax = new Vector2(Cyclist.VirtualEnergy / 10000.0f, EnergyBar.anchorMax.y); 
    }

    /// <summary>
    /// Returns the world-space centre of the leader icon as the mean of its four world corners. The
    /// RectTransform is looked up once and cached.
    /// </summary>
    public Vector3 GetLeaderIconPosition()
    {
        Vector3 [] corners = new Vector3[4];
        if (leaderIconReferenceRectTransform == null)
        {
            leaderIconReferenceRectTransform = leaderIconReference.GetComponent<RectTransform>(); 
        }
        leaderIconReferenceRectTransform.GetWorldCorners(corners);

        Vector3 center = Vector3.zero;
        for (int i = 0; i < corners.Length; ++i)
            center += corners[i];
        return center / corners.Length;
    }

    /// <summary>
    /// Same corner averaging as GetLeaderIconPosition, applied to the card background.
    /// </summary>
    public Vector3 GetCardPosition()
    {
        Vector3 [] corners = new Vector3[4];
        if (boxBackgroundRectTransform == null)
        {
            boxBackgroundRectTransform = boxBackground.GetComponent<RectTransform>(); 
        }
        boxBackgroundRectTransform.GetWorldCorners(corners);

        Vector3 center = Vector3.zero;
        for (int i = 0; i < corners.Length; ++i)
            center += corners[i];
        return center / corners.Length;
    }

    public void Hide()
    {
        if (shown)
        {
            Animator.SetTrigger("Hide");
        }
        shown = false;
    }

    public void Show()
    {
        if (!shown)
        {
            Animator.SetTrigger("Show");
        }
        shown = true;
    }

    /// <summary>
    /// Ignored under autoplay. Otherwise it plays a sound, pulses the card scale and reports the
    /// tap to the cyclist's team. In a one-on-one tutorial with the first hand visible, it advances
    /// the step if the current step is one of the listed selection steps.
    /// </summary>
    public void ToggleOpening()
    {
        if (GameplayController.Instance.AutoplayOn)
            return;
        if (Cyclist != null)
        {
            SoundManager.Instance.PlaySound("DISPLAY_ACTIONS");
            boxScaleChange.Restart(); 

            Cyclist.Team.OnCyclistTapped(Cyclist);

            TutorialData statsTutorialI = Tutorial.TutorialController.Instance.CurrentTutorialData;

            if (tutorialHandUI != null && tutorialHandUI.Count > 0)
            {
                if (tutorialHandUI[0].gameObject.activeSelf && statsTutorialI.StaticData.TutorialType == TutorialType.ONE_ON_ONE)
                {
                    if (statsTutorialI.CurrentStep == (int)IngameTutorialStep.START_CYCLIST_SELECTION
                        || statsTutorialI.CurrentStep == (int)IngameTutorialStep.START_HAND_CYCLIST_SELECTION
                        || statsTutorialI.CurrentStep == (int)IngameTutorialStep.START_HAND_GROUP_SPLIT
                        || statsTutorialI.CurrentStep == (int)IngameTutorialStep.START_HAND_TRY_TO_ESCAPE
                        || statsTutorialI.CurrentStep == (int)IngameTutorialStep.START_HAND_CYCLIST_SELECTION_II)
                    {
                        statsTutorialI.NextStep();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Listener added in Start. Each click flips between Show and Hide.
    /// </summary>
    void OnButtonClick()
    {
        SoundManager.Instance.PlaySound("DISPLAY_ACTIONS");

        if (shown)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    /// <summary>
    /// Ends leader selection and marks the card shown, so a later Hide fires its trigger. It
    /// cross-fades over 0.2 s instead of using a trigger.
    /// </summary>
    public void ShowNotification()
    {
        GameplayController.Instance.LeaderIsBeingSelected = false;
        shown = true;
        Animator.CrossFade("ShowNotification", 0.2f);
    }

    public void HideNotification()
    {
        Animator.SetTrigger("HideNotification");
        shown = false;
    }

    /// <summary>
    /// Tweens only the x anchor over 0.5 s and keeps y. Called once per second, each tween ends
    /// before the next starts.
    /// </summary>
    public void UpdateEnergyBar(float normalValue)
    {
        DOTween.To(
            () => { return EnergyBar.anchorMax; },
            x => { EnergyBar.anchorMax = x; },
            new Vector2(normalValue, EnergyBar.anchorMax.y),
            0.5f);
    }

    private void UpdateMorale()
    {
        bool moraleUsageBlocked = GameplayController.Instance.MoraleUsageBlocked;

        // Every link in this chain is null-checked, so the lookup cannot throw on a missing UI.
        bool topUiVisible = GameplayUI.Instance != null && GameplayUI.Instance.TopUI != null 
            && GameplayUI.Instance.TopUI.InGameNotificationController != null 
            && GameplayUI.Instance.TopUI.InGameNotificationController.IsVisible();

        bool hasMoralePoints = Cyclist.MoralePoints > 0;

        bool usingMoraleNow = Cyclist.IsUsingMoraleBooster();

        CyclistActionType actionType = Cyclist.State.GetActionType();

        // The morale button is only offered during these four offensive actions.
        bool correctActionType = actionType == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE
            || actionType == CyclistActionType.OFFENSIVE_TRY_ESCAPE
            || actionType == CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD
            || actionType == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE;

        // Scaling by fast-forward speed keeps the bar easing at the same rate in race time.
        float timeDeltaWithFastForward = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

        float fillValue = Cyclist.MoralePointsPercentage;

        // Each frame the fill closes a fraction (dt * speed * 0.5) of the gap to the target and is
        // clamped to 0..1. From 0.2 toward 0.6 with dt 0.02 and speed 1: 0.2 + 0.4 * 0.01 = 0.204.
        MoraleBar.anchorMax = new Vector2(Mathf.Min(1, Mathf.Max(0, MoraleBar.anchorMax.x - (MoraleBar.anchorMax.x - fillValue) * timeDeltaWithFastForward * 0.5f)), 1f);

        MoraleBar.anchoredPosition = new Vector2(0f, 0f);
        MoraleBarFullAnimationParent.SetActive(fillValue >= 1 || usingMoraleNow);
        useMoraleButton.gameObject.SetActive(
            !usingMoraleNow
            && correctActionType
            && hasMoralePoints
            && !topUiVisible 
            && !moraleUsageBlocked
            && !GameplayController.Instance.IsTutorial);

        // The flag lives on GameplayController, so only the first card whose button becomes
        // visible shows the popup. It then pauses the game without the pause UI.
        if (useMoraleButton.gameObject.activeSelf && !GameplayController.Instance.MoraleFirstTimeUsedPopupShown)
        {
            GameplayController.Instance.MoraleFirstTimeUsedPopupShown = true;
            MoraleUsedFirstTimePopupParent.SetActive(true);
            GameplayController.Instance.PauseWithoutUI(true);
        }

        // The popup closes if something else unpaused the game. If it is still active but a parent
        // hides it while paused, it is treated as tapped so the game unpauses.
        if (MoraleUsedFirstTimePopupParent.activeSelf && !GameplayController.Instance.IsPaused())
        {
            MoraleUsedFirstTimePopupParent.SetActive(false);
        }
        else if (MoraleUsedFirstTimePopupParent.activeSelf && !MoraleUsedFirstTimePopupParent.activeInHierarchy && GameplayController.Instance.IsPaused())
        {
            MoraleFirstTimePossiblePopupTapped();
        }
    
        useMoraleAnimation.UpdateAnimationEmitters(usingMoraleNow);

        if (usingMoraleNow)
        {
            increaseMoraleAnimation.UpdateAnimationEmitters(false);
            decreaseMoraleAnimation.UpdateAnimationEmitters(false);
        }
        else
        {
            // A loss shows the negative difference, since ToString keeps the sign (5 to 3 shows
            // "-2"). A gain gets an explicit "+" ("+2"). Both make the label opaque.
            if (currentMoralePoints > Cyclist.MoralePoints)
            {
                increaseMoraleAnimation.UpdateAnimationEmitters(false);
                decreaseMoraleAnimation.UpdateAnimationEmitters(true, 2f);

                moraleChangeLabel.text = (Cyclist.MoralePoints - currentMoralePoints).ToString();
                moraleChangeLabel.color = new Color(1f, 1f, 1f, 1f);
            }
            else if (currentMoralePoints < Cyclist.MoralePoints)
            {
                increaseMoraleAnimation.UpdateAnimationEmitters(true, 2f);
                decreaseMoraleAnimation.UpdateAnimationEmitters(false);

                moraleChangeLabel.text = "+" + (Cyclist.MoralePoints - currentMoralePoints).ToString();
                moraleChangeLabel.color = new Color(1f, 1f, 1f, 1f);
            }
        }

        // Stored each frame, so each change is reported only once.
        currentMoralePoints = Cyclist.MoralePoints;
    }

    public void SetConsumeBar(float normalValue)
    {
        consumeBarValue = normalValue;
    }

    public void UpdateConsumeBar()
    {
        // Eases toward the target at a rate of 1 per second, with a floor at 0.15. From 0.1 toward
        // 0.5 with dt 0.02 it reaches 0.108, then clamps to 0.15.
        forceBarInterpolatedValue += (consumeBarValue - forceBarInterpolatedValue) * Time.deltaTime;
        forceBarInterpolatedValue = forceBarInterpolatedValue < 0.150f ? 0.150f : forceBarInterpolatedValue;
        ConsumeBar.anchorMax = new Vector2(forceBarInterpolatedValue, ConsumeBar.anchorMax.y); 
    }

    public void UpdateLabelName()
    {
        LabelName.text = Cyclist.Data.Name;
    }

    /// <summary>
    /// While matching pace, appends the peloton speed in yellow rich text. The speed is
    /// DisplayVelocity / 1.86, converted by the helper and padded by "00.0" (7.4 shows "07.4").
    /// With no state, it falls back to the match-pace name.
    /// </summary>
    public void UpdateLabelDescription()
    {
        if (Cyclist.State != null && Cyclist.State.GetActionType() == CyclistActionType.GROUP_MATCH_PACE)
        {
            string velocity = Helpers.KilometersInMilesIfNecessary(GameplayController.Instance.Peloton.DisplayVelocity / 1.86f).ToString("00.0");
            LabelDescription.text = CyclistStateHandler.GetActionOngoingName(CyclistActionType.GROUP_MATCH_PACE) + " " +
                "<color=#FFFF00>" + velocity + " " + speedSuffixCache + "</color>";
        }
        else
        {
            LabelDescription.text = Cyclist.State != null ? Cyclist.State.GetActionName() : CyclistStateHandler.GetActionOngoingName(CyclistActionType.GROUP_MATCH_PACE);
        }
    }

    /// <summary>
    /// A finished cyclist takes its 1-based place in the last gate ranking, and 0 if it is absent.
    /// A racing cyclist takes its 1-based index in GameplayController's cyclist list.
    /// </summary>
    public void UpdateLabelRanking()
    {
        if (GameplayController.Instance != null && GameplayController.Instance.Map != null)
        {
            if (Cyclist.Finished)
            {
                int ranking = GameplayController.Instance.Map.LastGateData.Ranking.IndexOf(Cyclist.AssignedId) + 1;
                LabelRank.text = Helpers.GetRankText(ranking);
            }
            else
            {
                int ranking = GameplayController.Instance.Cyclists.IndexOf(Cyclist) + 1;
                LabelRank.text = Helpers.GetRankText(ranking);
            }
        }
    }

    /// <summary>
    /// The jersey depends on the cyclist data and the stage sub-type.
    /// </summary>
    public void UpdateJersey()
    {
        JerseyType jersey = Helpers.GetWearingJersey(Cyclist.Data, GameplayController.Instance.Map.EtapeData.StaticData.SubType);

        Helpers.SetCorrectIngameJersey(
            JerseyImage, 
            GameplayController.Instance.CompetitionType, 
            jersey, 
            true, 
            false);
    }

    /// <summary>
    /// Closes the first-time popup and unpauses the game before spending morale.
    /// </summary>
    public void UseMoraleClicked()
    {
        if (MoraleUsedFirstTimePopupParent.activeSelf)
        {
            MoraleFirstTimePossiblePopupTapped();
        }

        Cyclist.UseMoraleBooster();
    }

    public void MoraleFirstTimePossiblePopupTapped()
    {
        MoraleUsedFirstTimePopupParent.SetActive(false);
        GameplayController.Instance.PauseWithoutUI(false);
    }

    public void LeaderIconTapped()
    {
    }

    public void LeaderEmptySpaceTapped()
    {
    }

    /// <summary>
    /// Except in the break tutorial or under autoplay, a press starts leader selection and slows
    /// game time to 0.2. ShowNotification clears the selection flag.
    /// </summary>
    public void OnPointerDown()
    {
        if (TutorialController.TUTORIAL_BREAK_I)
            return;
        if (GameplayController.Instance.AutoplayOn)
            return;
        GameplayController.Instance.LeaderIsBeingSelected  = true;
        Time.timeScale = 0.2f;
    }

    public void OnPointerUp()
    {
    }
}
