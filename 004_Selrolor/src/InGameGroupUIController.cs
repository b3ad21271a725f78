/*
 * Drives one group box on the minimap, showing a group's cyclist count or a peloton marker, up to
 * two ranking-jersey icons, an average-energy strength bar, a coloured outline and an icon for a
 * player cyclist's special action. An owner binds a group with SetGroup, which makes the box
 * visible and fills count, jerseys and strength once; SetPosition then places the box and
 * stretches its position indicator. Update polls every half second to recolour the outline, swap
 * the action icon, and fade the box out once its group is gone or has no rider still racing.
 * Visibility lives only in the CanvasGroup alpha, so a hidden box keeps running Update.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Selrolor;
using TMPro;

public class InGameGroupUIController : MonoBehaviour {



    public Image ImageJersey1;
    public Image ImageJersey2;

    [SerializeField] private Image actionIcon;

    /// <summary>
    /// AssignJersey calls SetCorrectIngameJersey for a slot only when the requested type differs
    /// from the value stored here for that slot.
    /// </summary>
    private JerseyType jersey1CurrentType = JerseyType.UNKNOWN_JERSEY;
    private JerseyType jersey2CurrentType = JerseyType.UNKNOWN_JERSEY;

    public TextMeshProUGUI LabelID;
    [SerializeField] private GameObject leftContentsParent;
    [SerializeField] private GameObject rightContentParent;
    public CanvasGroup CanvasGroup;
    public GameObject PelotonBackground;

    private Group groupReference;

    [SerializeField] private Image outlineImage;
    [SerializeField] private Color outlineDefaultColor;
    [SerializeField] private Color outlinePlayerGroupColor;
    [SerializeField] private Color outlinePlayerBringSuppliesGroupColor;

    [SerializeField] private Transform positionIndicator;
    [SerializeField] private Transform positionIndicatorRightUnder;
    /// <summary>
    /// Countdown for the polling in Update; it starts at 1, so the first check comes one second
    /// after updates begin and later checks every 0.5 s.
    /// </summary>
    private float updateTimer = 1;
    public const float GROUP_BOX_HEIGHT_RELATIVE_TO_MINIMAP_HEIGHT = 0.33f;

    [SerializeField] private Image strengthBar;

    /// <summary>
    /// Guards Show and Hide so that each writes the alpha only on a real change of state.
    /// </summary>
    private bool shown = false;

    private float mapLengthInSceneValuesCache = 0;

    /// <summary>
    /// Slot-fill flags for one jersey pass: UpdateGroupJerseys clears them, and AssignJersey sets
    /// them as slot 1 and then slot 2 are taken.
    /// </summary>
    private bool firstJerseyAssignedAlready = false;
    private bool secondJerseyAssignedAlready = false;
    /// <summary>
    /// Turns a normalized horizontal gap into an x-scale for the position indicator; Awake computes
    /// it from the screen aspect ratio.
    /// </summary>
    private float groupBoxPositionIndicatorsScalingFactor;

    /// <summary>
    /// Action whose sprite is loaded in actionIcon, so UpdateOutline reloads only on change; it is
    /// not cleared when the icon hides, so returning to the same action reuses the loaded sprite.
    /// </summary>
    private CyclistActionType actionIconActionType;
    /// <summary>
    /// Supplies-fetched flag the bring-supplies sprite was loaded with; a change forces a reload
    /// even when the action type is unchanged.
    /// </summary>
    private bool deliveringSupplies;

    private void Awake() {
        Build();

        float screenRatio = (float)Screen.width / (float)Screen.height;
        // The base of 56 is scaled by the aspect ratio relative to 1.33: a 4:3 screen gives about
        // 56, and a 16:9 screen (ratio 1.78) gives 56 * 1.78 / 1.33 ≈ 74.8.
        groupBoxPositionIndicatorsScalingFactor = 56 * screenRatio / 1.33f;
    }

    private void Start() {
        mapLengthInSceneValuesCache = GameplayController.Instance.Map.LengthInSceneValue;
    }

    private void Update() {
        updateTimer -= Time.deltaTime;
        // Throttles the four list scans in UpdateOutline and the finished check to one run per 0.5
        // s.
        if (updateTimer <= 0) {
            updateTimer = 0.5f;
            UpdateOutline();

            // Find returns null both for an empty list and when every cyclist has Finished, so a
            // group whose riders have all crossed the line is hidden; only SetGroup calls Show
            // again.
            if (groupReference == null || groupReference.Cyclists.Find(c => c.Finished == false) == null) {
                Hide();
            }
        }
    }

    /// <summary>
    /// Puts the box in its hidden, empty state; Awake calls this before any group is bound.
    /// </summary>
    public void Build() {
        PelotonBackground.SetActive(false);
        CanvasGroup.alpha = 0;
        ImageJersey1.gameObject.SetActive(false);
        ImageJersey2.gameObject.SetActive(false);
        actionIcon.gameObject.SetActive(false);
    }

    public void SetPosition(float positionX, float realPositionX, float positionY) {
        // The gap between the displayed x and the real x sets the indicator's width, and a
        // negative gap gives a negative scale that mirrors it. Example: a factor of 74.8 and a gap
        // of 0.01 give 0.748, so the stretched indicator is used.
        float scaling = (positionX - realPositionX) * groupBoxPositionIndicatorsScalingFactor;
        positionIndicator.localScale = new Vector3(scaling, 1.0f, 1.0f);

        // We cannot scale that indicator so we set it inactive and use non deformable image
        bool showRightUnder = Mathf.Abs(scaling) < 0.3f;

        // Below |0.3| (a gap under about 0.004 at factor 74.8), the fixed right-under image
        // replaces the stretched one; exactly one of the two is active.
        positionIndicator.gameObject.SetActive(!showRightUnder);
        positionIndicatorRightUnder.gameObject.SetActive(showRightUnder);

        UpdatePosition(positionX, positionY);
    }

    public void OnClick() {

    }

    public void OnPointerDown() {
        // Only a bound group with riders becomes the camera's temporary target while the pointer
        // is held; OnPointerUp clears the target without any check.
        if (groupReference != null && groupReference.Cyclists.Count > 0) {
            GameplayController.Instance.GameCamera.TemporaryFollowedGroup = groupReference;
        }
    }

    public void OnPointerUp() {
        GameplayController.Instance.GameCamera.TemporaryFollowedGroup = null;
    }

    private void SetID(string id) {
        LabelID.text = id;
    }

    /// <summary>
    /// Binding null leaves the box as it was. A non-null group is shown and gets its count, peloton
    /// background, jerseys and strength filled here once; Update does not refresh them.
    /// </summary>
    public void SetGroup(Group _group) {
        groupReference = _group;

        if (groupReference != null) {
            Show();
            SetAsPeloton(groupReference.Type == GroupType.PELOTON);
            // The conditional binds more loosely than the concatenation, so a peloton shows P and
            // any other group shows its cyclist count, for example 7.
            SetID(groupReference.Type == GroupType.PELOTON ? "P" : "" + groupReference.Cyclists.Count);
            UpdateGroupJerseys();
        }
    }

    private void UpdateOutline() {
        // Each flag comes from its own scan of the group's cyclists for a player cyclist in a
        // given action; all flags are false when no group is bound.
        Cyclist playerBringingSupplies = (groupReference != null) ? groupReference.Cyclists.Find(c => c.IsPlayerCyclist && c.State.GetActionType() == CyclistActionType.RECOVER_BRING_SUPPLIES) : null;
        bool containsPlayerBringingSupplies = playerBringingSupplies != null;
        bool containsPlayerOnSlowdown = groupReference != null && groupReference.Cyclists.Find(c => c.IsPlayerCyclist && c.State.GetActionType() == CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD) != null;
        bool containsPlayerOnFinish = groupReference != null && groupReference.Cyclists.Find(c => c.IsPlayerCyclist && c.State.GetActionType() == CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE) != null;
        bool containsPlayerMainGroup = groupReference != null && groupReference.Cyclists.Find(c => c.IsPlayerCyclist && c == GameplayController.Instance.GameCamera.CameraFollowedCyclist) != null;

        // Outline priority: a player bringing supplies wins over the group holding the
        // camera-followed cyclist, which wins over the default colour.
        if (containsPlayerBringingSupplies) {
            outlineImage.color = outlinePlayerBringSuppliesGroupColor;
        } else if (containsPlayerMainGroup) {
            outlineImage.color = outlinePlayerGroupColor;
        } else {
            outlineImage.color = outlineDefaultColor;
        }

        // Action icon
        if (containsPlayerOnSlowdown) {
            // Icon priority differs from the outline priority: slow-down first, then bringing
            // supplies, then trying to finish; with none of these the icon is hidden.
            actionIcon.gameObject.SetActive(true);
            if (actionIconActionType != CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD) {
                FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(actionIcon, "gameplay-scene-generic-assets", CyclistActionHelpers.GetIconName(CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD));
                actionIconActionType = CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD;
            }
        } else if (containsPlayerBringingSupplies) {
            actionIcon.gameObject.SetActive(true);
            // The sprite depends on whether the supplies are already fetched, so it is reloaded
            // when that flag flips even though the action stays the same.
            bool suppliesFetched = (playerBringingSupplies.State as CyclistStateRecoveryBringSupplies).SuppliesFetched;
            if (actionIconActionType != CyclistActionType.RECOVER_BRING_SUPPLIES || suppliesFetched != deliveringSupplies) {
                FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(actionIcon, "gameplay-scene-generic-assets", CyclistActionHelpers.GetIconName(CyclistActionType.RECOVER_BRING_SUPPLIES, false, suppliesFetched));
                actionIconActionType = CyclistActionType.RECOVER_BRING_SUPPLIES;
                deliveringSupplies = suppliesFetched;
            }
        } else if (containsPlayerOnFinish) {
            actionIcon.gameObject.SetActive(true);
            if (actionIconActionType != CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE) {
                FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(actionIcon, "gameplay-scene-generic-assets", CyclistActionHelpers.GetIconName(CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE));
                actionIconActionType = CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE;
            }
        } else {
            actionIcon.gameObject.SetActive(false);
        }
    }

    private void SetAsPeloton(bool asPeloton = true) {
        PelotonBackground.SetActive(asPeloton);
    }

    private void UpdateGroupJerseys() {
        // Empty or unbound groups are skipped entirely, which also keeps the average below from
        // dividing by zero.
        if (groupReference != null && groupReference.Cyclists.Count > 0) {
            CompetitionType competitionType = GameplayController.Instance.CompetitionType;

            bool hasTime = false;
            bool hasSprint = false;
            bool hasMountain = false;
            bool hasAdditional = false;

            float groupVirtualEnergy = 0;
            // One pass ORs each ranking-jersey flag across the riders and sums their
            // VirtualEnergy.
            for (int i = 0; i < groupReference.Cyclists.Count; i++) {
                Cyclist cyclist = groupReference.Cyclists[i];
                hasTime = hasTime || cyclist.Data.IsTimeRankingJerseyWearer;
                hasSprint = hasSprint || cyclist.Data.IsSprintRankingJerseyWearer;
                hasMountain = hasMountain || cyclist.Data.IsMountainRankingJerseyWearer;
                hasAdditional = hasAdditional || cyclist.Data.IsAdditionalRankingJerseyWearer;
                groupVirtualEnergy += groupReference.Cyclists[i].VirtualEnergy;
            }

            // Energy
            float normalizedStrength = ((groupVirtualEnergy / groupReference.Cyclists.Count) / 10000);
            // Average energy divided by 10000 sets the bar's right anchor: riders at 8000 and 6000
            // average 7000, so the bar fills 0.7 of its width and takes the colour for that
            // percentage.
            strengthBar.rectTransform.anchorMax = new Vector2(normalizedStrength, 1);
            strengthBar.rectTransform.anchoredPosition = new Vector2(0, 0);
            strengthBar.color = Helpers.GetColorForPercentage(normalizedStrength, true);

            // Jerseys
            firstJerseyAssignedAlready = false;
            secondJerseyAssignedAlready = false;
            // Both jersey images and the right-hand panel start off and the fill flags are reset,
            // so AssignJersey always begins with slot 1.
            rightContentParent.SetActive(false);
            ImageJersey1.gameObject.SetActive(false);
            ImageJersey2.gameObject.SetActive(false);

            // The order of calls decides which jerseys get the two slots: time first, then
            // mountain before sprint on NORMAL_MOUNTAIN stages and sprint before mountain
            // otherwise, then additional. Example: on a flat stage, a group with time, sprint and
            // mountain wearers shows time and sprint, and mountain is dropped.
            bool isMountainSurfaceType = GameplayController.Instance.Map != null && GameplayController.Instance.Map.EtapeData.StaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN;
            if (hasTime) {
                AssignJersey(JerseyType.TIME_RANKING_JERSEY, competitionType);
            }
            if (isMountainSurfaceType) {
                if (hasMountain) {
                    AssignJersey(JerseyType.MOUNTAIN_RANKING_JERSEY, competitionType);
                }
                if (hasSprint) {
                    AssignJersey(JerseyType.SPRINT_RANKING_JERSEY, competitionType);
                }
            } else {
                if (hasSprint) {
                    AssignJersey(JerseyType.SPRINT_RANKING_JERSEY, competitionType);
                }
                if (hasMountain) {
                    AssignJersey(JerseyType.MOUNTAIN_RANKING_JERSEY, competitionType);
                }
            }
            if (hasAdditional) {
                AssignJersey(JerseyType.ADDITIONAL_RANKING_JERSEY, competitionType);
            }
        }
    }

    private void AssignJersey(JerseyType jerseyType, CompetitionType competitionType) {

        // Fills slot 1 and then slot 2; a third or later call in the same pass changes no image
        // but still activates the right-hand panel.
        if (firstJerseyAssignedAlready == false) {
            if (jersey1CurrentType != jerseyType) {
                Helpers.SetCorrectIngameJersey(ImageJersey1, competitionType, jerseyType, true, false);
            }
            firstJerseyAssignedAlready = true;
        } else if (secondJerseyAssignedAlready == false) {
            if (jersey2CurrentType != jerseyType) {
                Helpers.SetCorrectIngameJersey(ImageJersey2, competitionType, jerseyType, true, false);
            }
            secondJerseyAssignedAlready = true;
        }
        rightContentParent.SetActive(true);
    }

    public void Show() {
        if (!shown) {
            CanvasGroup.alpha = 1;
            shown = true;
        }
    }

    public void Hide() {
        if (shown) {
            CanvasGroup.alpha = 0;
            shown = false;
        }
    }

    private void UpdatePosition(float normalizedPositionX, float normalizedPositionY) {

        // Setting both anchors to one normalized point with zero offset puts the box at that
        // fraction of its parent; for example, (0.5, 0.33) places it at mid-width, a third of the
        // way up.
        var rt = GetComponent<RectTransform>();
        Vector2 anchor = new Vector2();
        anchor.x = normalizedPositionX;
        anchor.y = normalizedPositionY;
        rt.anchorMax = anchor;
        rt.anchorMin = anchor;
        rt.anchoredPosition = new Vector2();
    }

    private RectTransform rectTransform;

    public Vector3 GetGroupPosition() {
        // The mean of the four world-space corners is the box centre in world space; the
        // RectTransform is fetched once and cached.
        Vector3[] cornersInGameScreen = new Vector3[4];

        if (rectTransform == null) {
            rectTransform = GetComponent<RectTransform>();
        }

        rectTransform.GetWorldCorners(cornersInGameScreen);

        var acc = Vector3.zero;
        for (int i = 0; i < cornersInGameScreen.Length; i++) {
            acc += cornersInGameScreen[i];
        }
        return acc / cornersInGameScreen.Length;
    }

    public bool ContainsCyclist(Cyclist cyclist) {
        // Tolerates a missing group or list and returns false when no group is bound.
        return groupReference != null && groupReference.Cyclists != null && groupReference.Cyclists.Contains(cyclist);
    }
}
