/*
 * Pulses an arrow by repeatedly fading a canvas group in and out while scaling the arrow up, using
 * unscaled time so it keeps running when the game is slowed.
 */
using UnityEngine;

public class TutorialAnimatedArrow : MonoBehaviour
{
    [SerializeField]
    private RectTransform container = null;
    [SerializeField]
    private CanvasGroup canvasGroup = null;
    [SerializeField]
    private Transform animatedArrow = null;

    [SerializeField]
    private RectTransform arrowPositioner = null;

    private float animationTimer = 0;
    private float animationFactor = 0;
    [SerializeField]
    private float animationLength = 1.5f;

    [SerializeField]
    private float animatedArrowScale = 1.2f;

    void Awake()
    {
        animationTimer = 0;

        canvasGroup.alpha = 0;
        animatedArrow.localScale = Vector3.zero;
        // Tilts the arrow by the arcsine of the container's width over height; the ratio must not
        // exceed 1 for Asin to give a number.
        animatedArrow.rotation = Quaternion.Euler(0, 0, -Mathf.Asin(container.rect.size.x / container.rect.size.y) * Mathf.Rad2Deg);
    }

    void Update()
    {
        animationTimer += Time.unscaledDeltaTime;
        if (animationTimer < animationLength)
        {
            animationFactor = animationTimer / animationLength;
            // 4f(1-f) is 0 at both ends and peaks at 1 when f is 0.5; f of 0.25 gives 0.75.
            canvasGroup.alpha = -4 * animationFactor * (animationFactor - 1);
            animatedArrow.localScale = Vector3.one * animatedArrowScale * animationFactor;
        }
        else
        {
            animationTimer = 0;
            canvasGroup.alpha = 0;
            animatedArrow.localScale = Vector3.zero;
        }
    }
}
