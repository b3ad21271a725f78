/*
 * Runs the action panel for the selected cyclist. When the cyclist rides in the main player group,
 * this panel lists the actions it may take and shows its current action; otherwise the choice goes
 * to one of two side panels for cyclists ahead of or behind that group. ShowNotification picks the
 * panel and fills it, and LateUpdate then re-queries the possible actions every 1.5 s and
 * refreshes the current-action box each frame. HideNotification stops that refresh at once and
 * plays the hide animation after 0.2 s; updateTimer acts as the switch, with -1 meaning stopped.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Selrolor;
using Selrolor.FenvaLin;
using TMPro;
using FenvaLin.ResourcesManagement.Loading;

// display action info (current action, action possibilities, action intensity...) when player selects a cyclist
public class InGameNotificationController : MonoBehaviour {

    public GameObject PrefabActionButton;
    public RectTransform TimeBar;
    public RectTransform RectTransformActionContainer;

    public List<InGameActionButton> ListActionButtons;
    public Animator Animator;

    // Box with the current action name inside
    [SerializeField] private Image currentActionIcon;
    [SerializeField] private TextMeshProUGUI currentActionLabel;
    [SerializeField] private Slider currentActionIntensitySlider;
    [SerializeField] private Image currentActionIntensityBar;
    [SerializeField] private Image currentActionIntensityBarIndicator;
    [SerializeField] private TextMeshProUGUI currentActionIntensityLabel;
    [SerializeField] private RectTransform backgroundRectTransform;

    public InGameNotificationControllerCyclistAway cyclistBehindActionSelection;
    public InGameNotificationControllerCyclistAway cyclistInFrontActionSelection;

    /// <summary>
    /// With previouslySelectedCyclist, this lets UpdateCurrentActionAndIntensity skip reloading
    /// when nothing has changed. previouslySelectedCyclist starts null, so the first selected
    /// cyclist always triggers a load.
    /// </summary>
    private CyclistActionType actionDisplayedAsCurrentInActionBox = CyclistActionType.RECOVER_AWAIT_NEXT_GROUP;
    /// <summary>
    /// Positive only between ShowNotification and the next hide; at or below 0 it stops all work in
    /// LateUpdate.
    /// </summary>
    private float updateTimer = -1;
    private Cyclist previouslySelectedCyclist;

    public Cyclist SelectedCyclist;

    private bool shown = false;

    public void Reset() {
        // Builds the buttons lazily, 17 in this order, which is also their order in the container
        // because each new child is appended last. UpdateActionButtons calls this on every
        // refresh, and it does nothing once the list is filled.
        if (ListActionButtons == null || ListActionButtons.Count <= 0) {
            ListActionButtons = new List<InGameActionButton>();
            ListActionButtons.Add(CreateActionButton(CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE));
            ListActionButtons.Add(CreateActionButton(CyclistActionType.RECOVER_BRING_SUPPLIES));
            ListActionButtons.Add(CreateActionButton(CyclistActionType.RECOVER_AWAIT_NEXT_GROUP));
            ListActionButtons.Add(CreateActionButton(CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER));
            ListActionButtons.Add(CreateActionButton(CyclistActionType.GROUP_MATCH_PACE));
            ListActionButtons.Add(CreateActionButton(CyclistActionType.GROUP_REACH_FRONT));
            ListActionButtons.Add(CreateActionButton(CyclistActionType.GROUP_SLIPSTREAM));
            ListActionButtons.Add(CreateActionButton(CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM));
            ListActionButtons.Add(CreateActionButton(CyclistActionType.SPRINTING_CREATE_TRAIN));
            ListActionButtons.Add(CreateActionButton(CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN));
            ListActionButtons.Add(CreateActionButton(CyclistActionType.GROUP_SHARE_EFFORT));
            ListActionButtons.Add(CreateActionButton(CyclistActionType.GROUP_MAKE_A_PACELINE));
            ListActionButtons.Add(CreateActionButton(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE));
            ListActionButtons.Add(CreateActionButton(CyclistActionType.OFFENSIVE_TRY_ESCAPE));
            ListActionButtons.Add(CreateActionButton(CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE));
            ListActionButtons.Add(CreateActionButton(CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE));
            ListActionButtons.Add(CreateActionButton(CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD));
        }
    }

    private InGameActionButton CreateActionButton(CyclistActionType action) {
        GameObject actionGameObject = Instantiate(PrefabActionButton);
        actionGameObject.transform.SetParent(RectTransformActionContainer, false);
        InGameActionButton actionButton = actionGameObject.GetComponent<InGameActionButton>();
        // Buttons start out built for the first player cyclist; UpdateActionButtons rebuilds the
        // visible ones for the selected cyclist.
        actionButton.Build(GameplayController.Instance.PlayerCyclists[0], action);
        return actionButton;
    }

    /// <summary>
    /// Linear search that returns null when no button exists for the action, which lets
    /// UpdateActionButtons skip enum values that have no button.
    /// </summary>
    private InGameActionButton FindActionButton(CyclistActionType action) {

        for (int i = 0; i < ListActionButtons.Count; i++) {
            if (ListActionButtons[i].Action == action) {
                return ListActionButtons[i];
            }
        }

        return null;
    }

    private void LateUpdate() {
        if (updateTimer > 0 && shown) {
            updateTimer -= Time.deltaTime;
            if (updateTimer <= 0) {
                // Adding 1.5 instead of assigning it keeps the overshoot: a timer at 0.05 with a
                // 0.1 s frame ends at -0.05 and restarts at 1.45.
                updateTimer += 1.5f;

                List<CyclistActionType> possibleActions = CyclistExecutorStrategyHandler.GetPossibleActions(SelectedCyclist);
                // The panel hides when no action is possible, when nothing is selected, or when
                // the cyclist has left the main player group.
                if (possibleActions.Count > 0 && SelectedCyclist != null && SelectedCyclist.IsNotInMainPlayerGroup() == false) {
                    UpdateActionButtons(possibleActions);
                } else {
                    HideNotification();
                }
                // Runs on every refresh tick, including the tick that hides the panel, and sizes
                // the box for the count that was returned.
                UpdateActionBoxWidth(possibleActions.Count);
            }
            // Runs every frame while the timer is live, not only on refresh ticks.
            UpdateCurrentActionAndIntensity();
        }
    }

    public void Showing() {
        shown = true;
    }

    public bool IsShown() {
        return shown;
    }

    /// <summary>
    /// When no button has the action, returns the zero vector with halfWidth 0.
    /// </summary>
    public Vector3 GetPositionOfAction(CyclistActionType actionType, out float halfWidth) {
        for (int i = 0; i < ListActionButtons.Count; i++) {
            if (ListActionButtons[i].Action == actionType) {
                return ListActionButtons[i].GetButtonPosition(out halfWidth);
            }
        }

        halfWidth = 0;
        return Vector3.zero;
    }

    public RectTransform GetRectTransformOfAction(CyclistActionType actionType) {
        if (shown) {
            for (int i = 0; i < ListActionButtons.Count; i++) {
                if (ListActionButtons[i].Action == actionType) {
                    return ListActionButtons[i].GetComponent<RectTransform>();
                }
            }
        } else {
            // With the main panel hidden, the in-front side panel is checked first and then the
            // behind one; the result is null if neither is visible.
            if (cyclistInFrontActionSelection.IsVisible()) {
                return cyclistInFrontActionSelection.GetRectTransformOfAction(actionType);
            } else if (cyclistBehindActionSelection.IsVisible()) {
                return cyclistBehindActionSelection.GetRectTransformOfAction(actionType);
            }
        }
        return null;
    }

    public bool IsVisible() {
        if (cyclistInFrontActionSelection.IsVisible()) {
            return true;
        }
        if (cyclistBehindActionSelection.IsVisible()) {
            return true;
        }
        if (cyclistInFrontActionSelection.IsVisible()) {
            return true;
        }

        return shown;
    }

    internal void HideNotification() {
        // Stopping the timer first halts LateUpdate refreshes at once, while the Hide trigger
        // waits 0.2 s; HideNotificationStart fires it only if the panel is still marked shown.
        updateTimer = -1;
        Coroutiner.CallMethodWithDelay(HideNotificationStart, 0.2f);

        cyclistInFrontActionSelection.HideNotification(false);
        cyclistBehindActionSelection.HideNotification(false);

        // In tutorials the behind panel is also deactivated, not just hidden.
        if (GameplayController.Instance.IsTutorial) {
            cyclistBehindActionSelection.gameObject.SetActive(false);
        }
    }

    private void HideNotificationStart() {
        if (shown) {
            Animator.SetTrigger("Hide");
            shown = false;
            updateTimer = -1;
        }
    }

    internal void ShowNotification(Cyclist forCyclist, List<CyclistActionType> possibleActions, bool aloneInGroup) {
        // Under autoplay nothing changes, SelectedCyclist included.
        if (GameplayController.Instance.AutoplayOn) {
            return;
        }

        SelectedCyclist = forCyclist;

        // A cyclist outside the main group gets the side panel that matches its position, and the
        // main panel is hidden at once, without the 0.2 s delay.
        if (forCyclist.IsNotInMainPlayerGroup()) {
            if (forCyclist.IsInFrontOfMainPlayerGroup()) {
                cyclistBehindActionSelection.HideNotification(false);
                cyclistInFrontActionSelection.ShowNotification(forCyclist, possibleActions, aloneInGroup);
            } else {
                cyclistInFrontActionSelection.HideNotification(false);
                cyclistBehindActionSelection.ShowNotification(forCyclist, possibleActions, aloneInGroup);
            }

            HideNotificationStart();
        } else {
            cyclistInFrontActionSelection.HideNotification(false);
            cyclistBehindActionSelection.HideNotification(false);

            // With no possible actions the main panel keeps its state and no refresh starts,
            // although SelectedCyclist has already been updated.
            if (possibleActions.Count > 0) {
                Showing();
                Animator.SetTrigger("Show");

                UpdateActionButtons(possibleActions, true);

                //And remember to update every once in a while
                updateTimer = 1.5f;

                UpdateActionBoxWidth(possibleActions.Count);
            }
        }
    }

    private void UpdateActionButtons(List<CyclistActionType> possibleActions, bool immediate = false) {

        // Makes sure the buttons exist before the lookups below.
        Reset();

        if (possibleActions.Count > 0 && SelectedCyclist != null && SelectedCyclist.IsNotInMainPlayerGroup() == false) {
            // Walks every enum value; the alone flag passed to Build is true when the cyclist's
            // group has at most one rider. Buttons for impossible actions are hidden rather than
            // removed, so the fixed order holds.
            foreach (CyclistActionType actionType in Enum.GetValues(typeof(CyclistActionType))) {
                InGameActionButton actionButton = FindActionButton(actionType);
                if (actionButton != null) {
                    if (possibleActions.Contains(actionType)) {
                        actionButton.Build(SelectedCyclist, actionType, SelectedCyclist.Group.Cyclists.Count <= 1, true, immediate);
                    } else {
                        actionButton.Show(false, immediate);
                    }
                }
            }
        }
    }

    public void UpdateTimeBar(float normalValue) {
        // Only the right anchor moves: a normalValue of 0.25 makes the bar span the first quarter
        // of its parent.
        TimeBar.anchorMax = new Vector2(normalValue, TimeBar.anchorMax.y);
    }

    private void UpdateActionBoxWidth(int countOfActionButtons) {
        // The margins shrink as buttons are added: with n buttons, each side is inset (4 - n) *
        // 0.1, clamped to 0 through 0.2. So n = 3 gives anchors 0.1 to 0.9, n = 2 or fewer gives
        // 0.2 to 0.8, and n = 4 or more gives the full 0 to 1.
        float minX = Mathf.Min(0.2f, Mathf.Max(0.0f, (4 - countOfActionButtons) * 0.1f));
        float maxX = Mathf.Min(1.0f, Mathf.Max(0.8f, 1 - (4 - countOfActionButtons) * 0.1f));

        // The vertical anchors reach 8% beyond the parent at the top and bottom.
        backgroundRectTransform.anchorMin = new Vector2(minX, -0.08f);
        backgroundRectTransform.anchorMax = new Vector2(maxX, 1.08f);
        backgroundRectTransform.anchoredPosition = Vector2.zero;
    }

    private void UpdateCurrentActionAndIntensity() {
        Cyclist cyclistSelected = SelectedCyclist;

        if (cyclistSelected != null) {
            CyclistActionType actionTypeToShow = cyclistSelected.State.GetActionType();
            if (actionDisplayedAsCurrentInActionBox != actionTypeToShow || previouslySelectedCyclist != cyclistSelected) {
                actionDisplayedAsCurrentInActionBox = actionTypeToShow;
                previouslySelectedCyclist = cyclistSelected;
                bool isAlone = cyclistSelected.Group.Cyclists.Count <= 1;
                // Only the bring-supplies state carries SuppliesFetched; every other action passes
                // false.
                bool suppliesFetched = actionTypeToShow == CyclistActionType.RECOVER_BRING_SUPPLIES && (cyclistSelected.State as CyclistStateRecoveryBringSupplies).SuppliesFetched;
                SpriteLoader.LoadSprite(currentActionIcon, "gameplay-scene-generic-assets", CyclistActionHelpers.GetIconName(actionTypeToShow, isAlone, suppliesFetched));
                currentActionLabel.text = CyclistStateHandler.GetActionName(actionTypeToShow, isAlone);
            }
        }
    }

    public void SliderValueChanged() {
        float value = currentActionIntensitySlider.value;
        // Intensity is floored at 0.01, so a slider at 0 sets 0.01.
        if (value <= 0.01f) {
            value = 0.01f;
        }
        SelectedCyclist.PlayerDefinedActionIntensity = value;
    }

}
