/*
 * Highlights a vertical strip of the screen around a UI element chosen by the current tutorial
 * step, with fade panels on either side. SetRectangleAndFades records the step, gets a screen
 * position and half width from GetPositionOfObject, and moves the horizontal anchors of the
 * rectangle and the left and right fades to the strip's edges. Update repeats this whenever the
 * element's position changes, so the strip tracks moving elements.
 */
using UnityEngine;
using UnityEngine.UI;

public class IngameTutorialStepUIWithMovingRectangle : IngameTutorialStepUI
{
	[SerializeField]
	RectTransform TopFade;

	[SerializeField]
	RectTransform BottomFade;

	[SerializeField]
	RectTransform LeftFade;

	[SerializeField]
	RectTransform RightFade;
	
	[SerializeField]
	RectTransform Rectangle;

    [SerializeField]
    private float rectangleWidth;

    /// <summary>
    /// Position used by the last layout; Update compares against it to skip relayout when nothing
    /// moved.
    /// </summary>
    private Vector3 lastPositionOfObject = Vector3.zero;
    /// <summary>
    /// Cached on first use by the steps that follow the player's sprinter.
    /// </summary>
    private Cyclist sprinter;
    private IngameTutorialStep tutorialStep;
    /// <summary>
    /// Half the strip width as a fraction of screen width, reset on every GetPositionOfObject call
    /// and overwritten by steps that report their own width.
    /// </summary>
    private float halfWidth;



	void Update()
	{
		if (lastPositionOfObject != GetPositionOfObject())
		{
			SetRectangleAndFades(tutorialStep);
		}
	}

    /// <summary>
    /// It is setting Rectangle and fades (Ingame tutorials)
    /// </summary>
    /// <param name="_tutorialStep">Tutorial step of the Ingame Tutorial</param>
    public void SetRectangleAndFades(IngameTutorialStep _tutorialStep)
    {
        // The step must be stored before the position lookup, since GetPositionOfObject switches
        // on this field.
        this.tutorialStep = _tutorialStep;

        Vector3 positionOfObject = GetPositionOfObject();
        // Pixels become anchor fractions: x 400 on a 1000-pixel screen gives 0.4, and with
        // halfWidth 0.1 the rectangle spans anchors 0.3 to 0.5.
        Vector2 screenPosition = new Vector2(positionOfObject.x / Screen.width, positionOfObject.y / Screen.height);

        // Only the x anchors move; each y anchor keeps its current value.
        Rectangle.anchorMin = new Vector2(screenPosition.x - halfWidth, Rectangle.anchorMin.y);
        Rectangle.anchorMax = new Vector2(screenPosition.x + halfWidth, Rectangle.anchorMax.y);

        // The left fade ends where the rectangle starts and the right fade begins where it ends,
        // so together they cover the area outside the strip; either fade may be unassigned.
        if (LeftFade != null)
        {
            LeftFade.anchorMax = new Vector2(screenPosition.x - halfWidth, LeftFade.anchorMax.y);
        }

        if (RightFade != null)
        {
            RightFade.anchorMin = new Vector2(screenPosition.x + halfWidth, RightFade.anchorMin.y);
        }
        
        lastPositionOfObject = positionOfObject;
    }

    /// <summary>
    /// Method which translate ingame tutorial step to position of UI element ( leader card, group with player, ...)
    /// </summary>
    private Vector3 GetPositionOfObject()
    {
        // Reset first so steps that do not set halfWidth through an out parameter use the
        // configured rectangleWidth.
        halfWidth = rectangleWidth * 0.5f;

        switch (tutorialStep)
        {
            case IngameTutorialStep.I1_SELECT_LEADER_EXPLANATION:
            case IngameTutorialStep.I1_SELECT_LEADER_EXPLANATION_2:
            case IngameTutorialStep.I1_SELECT_LEADER_EXPLANATION_3:
            case IngameTutorialStep.I1_SELECT_LEADER_EXPLANATION_4:
            case IngameTutorialStep.I2_SELECT_LEADER_EXPLANATION:
            case IngameTutorialStep.I2_SELECT_LEADER_EXPLANATION_2:
            case IngameTutorialStep.I2_SELECT_LEADER_EXPLANATION_3:
            case IngameTutorialStep.I2_SELECT_LEADER_EXPLANATION_4:
                {
                    return GameplayUI.Instance.TopUI.GetPositionOfLeaderCard(GameplayController.Instance.GameCamera.CameraFollowedCyclist);
                }

            case IngameTutorialStep.I1_CREATE_TRAIN_EXPLANATION:
            case IngameTutorialStep.I2_CREATE_TRAIN_EXPLANATION:
                {
                    // The action-button cases replace halfWidth with the width reported for that
                    // action.
                    return GameplayUI.Instance.TopUI.InGameNotificationController.GetPositionOfAction(CyclistActionType.SPRINTING_CREATE_TRAIN, out halfWidth);
                }

            case IngameTutorialStep.I1_ATTACK_WITH_TRAIN_EXPLANATION:
            case IngameTutorialStep.I2_ATTACK_WITH_TRAIN_EXPLANATION:
                {
                    return GameplayUI.Instance.TopUI.InGameNotificationController.GetPositionOfAction(CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN, out halfWidth);
                }

            case IngameTutorialStep.I1_SPRINT_WITH_TEAMMATE_EXPLANATION:
            case IngameTutorialStep.I2_SPRINT_WITH_TEAMMATE_EXPLANATION:
                {
                    return GameplayUI.Instance.TopUI.InGameNotificationController.GetPositionOfAction(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, out halfWidth);
                }

            case IngameTutorialStep.I1_GIVE_ALL_YOU_HAVE_EXPLANATION:
            case IngameTutorialStep.I2_GIVE_ALL_YOU_HAVE_EXPLANATION:
                {
                    return GameplayUI.Instance.TopUI.InGameNotificationController.GetPositionOfAction(CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE, out halfWidth);
                }

            case IngameTutorialStep.I2_LEADER_BADGE_EXPLANATION:
                {
                    return GameplayUI.Instance.TopUI.GetLeaderBadgePositionByCyclist(GameplayController.Instance.GameCamera.CameraFollowedCyclist);
                }

            case IngameTutorialStep.I4_ORDERING_TO_FOLLOW_ESCAPE:
                {
                    return GameplayUI.Instance.TopUI.InGameNotificationController.GetPositionOfAction(CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD, out halfWidth);
                }

            case IngameTutorialStep.I3_BRING_SUPPLIES:
                {
                    return GameplayUI.Instance.TopUI.InGameNotificationController.GetPositionOfAction(CyclistActionType.RECOVER_BRING_SUPPLIES, out halfWidth);
                }

            case IngameTutorialStep.I3_WAIT_FOR_RIDER_COMBACK:
                {
                    return GameplayUI.Instance.TopUI.GetPositionOfCyclistWithAction(CyclistActionType.RECOVER_BRING_SUPPLIES);
                }

            case IngameTutorialStep.I4_FINISH_CLOSE:
                {
                    return GameplayUI.Instance.TopUI.InGameNotificationController.cyclistInFrontActionSelection.GetPositionOfAction(CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE, out halfWidth);
                }

            case IngameTutorialStep.I4_TEAMMATE_IN_ESCAPE_HOLD_GROUP_INSTRUCTIONS:
            case IngameTutorialStep.I4_HOLD_MINIMAP_GROUP:
                {
                    if (sprinter == null)
                    {
                        // List.Find returns null when no player cyclist is a sprinter, leaving the
                        // cache empty so the search repeats on the next call.
                        sprinter = GameplayController.Instance.PlayerCyclists.Find((Cyclist c) => { return c.Data.StaticData.Type == CyclistType.SPRINTER; });
                    }

                    return GameplayUI.Instance.BottomUI.GetPositionOfGroupWithRider(sprinter);
                }

            // Unlisted steps center the strip on x 0, the left edge of the screen.
            default:
                return Vector3.zero;
        }
    }
}
