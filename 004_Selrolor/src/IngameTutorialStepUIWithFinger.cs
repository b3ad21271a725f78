/*
 * Animates a finger image between two leader-badge positions on the top UI, repeating with a pause
 * between runs. Update refreshes both end points each frame, then drives color, position and scale
 * from curves of elapsed time.
 */
using UnityEngine;
using UnityEngine.UI;

public class IngameTutorialStepUIWithFinger : IngameTutorialStepUI
{
    [SerializeField]
    private Image Finger = null;
    [SerializeField]
    private IngameTutorialStep tutorialStep;

    [SerializeField]
    private Gradient colorGradient = null;
    [SerializeField]
    private AnimationCurve sizeCurve = null;
    [SerializeField]
    private AnimationCurve positionCurve = null;
    [SerializeField]
    private float animationTime = 1;
    [SerializeField]
    private float breakBetweenAnimations = 0.25f;
    [SerializeField]
    private Vector2 offsetOfFinger = new Vector3(0, -0.5f, 0);

    private Vector3 startPosition, endPosition;
    private float timer;

    private void Update()
    {
        GetStartAndEndPosition();

        // Unscaled time keeps the animation moving when Time.timeScale is near zero.
        timer += Time.unscaledDeltaTime;
        float evaluation = timer / animationTime;

        Finger.color = colorGradient.Evaluate(evaluation);
        Finger.rectTransform.position = Vector3.Lerp(startPosition, endPosition, positionCurve.Evaluate(evaluation));
        Finger.rectTransform.anchoredPosition += offsetOfFinger;
        Finger.rectTransform.localScale = Vector3.one * sizeCurve.Evaluate(evaluation);

        // With animationTime 1 and a 0.25 break, the timer restarts at -0.25 once past 1, so
        // evaluation runs from -0.25 up to 0 before the next run.
        timer = timer > animationTime ? -breakBetweenAnimations : timer;
    }

    private void GetStartAndEndPosition()
    {
        // Only the badge drag-and-drop step sets positions; for other steps the previous values
        // stay, initially zero.
        switch (tutorialStep)
        {
            case IngameTutorialStep.I2_LEADER_BADGE_DRAG_AND_DROP:
                {
                    startPosition = GameplayUI.Instance.TopUI.GetLeaderBadgePositionByCyclist(GameplayController.Instance.GameCamera.CameraFollowedCyclist);
                    endPosition = GameplayUI.Instance.TopUI.GetLeaderBadgePositionByType(CyclistType.SPRINTER);
                    break;
                }
        }
    }
}
