/*
 * Drives one stat row: a main bar and a preview bar whose widths are set through anchorMax.x as a
 * 0 to 1 fraction, a "value/max" label, and a "+" label for previewed gains. UpdateTempBar shows
 * the gain, so an influence of 5 gives "+5", and hides the label when the gain is not positive.
 */
using DG.Tweening;
using UnityEngine;
using TMPro;
using DG.Tweening.Core;

public class StatsPanelView : MonoBehaviour
{
    public BikeParamType panelType;
    public TMPro.TextMeshProUGUI statsLabel;
    public TMPro.TextMeshProUGUI value;
    public TMPro.TextMeshProUGUI plus;
    public RectTransform fill;
    public RectTransform tempFill;
    public RectTransform fillArea;

    private float maxWidth;
    private int paramValue;
    private bool shouldUpdate;

    void Awake()
    {
        maxWidth = fill.rect.width;
    }

    public void UpdateStats(float paramValue, float maxValue, float normalValue, float delay = 0f)
    {
        UpdateBar(normalValue, delay);
        value.text = paramValue + "/" + maxValue;
    }

    public void UpdateBar(float normalValue, float delay = 0f)
    {
        // Completing running tweens first means a pending animation cannot overwrite the width set
        // next.
        DG.Tweening.ShortcutExtensions.DOKill(tempFill, true);
        DG.Tweening.ShortcutExtensions.DOKill(fill, true);
        fill.anchorMax = new Vector2(normalValue, fill.anchorMax.y);
    }

    public void UpdateTempBar(float normalValue, float influence, float delay = 0f)
    {
        DG.Tweening.ShortcutExtensions.DOKill(tempFill, true);
        tempFill.anchorMax = new Vector2(normalValue, tempFill.anchorMax.y);

        // Only anchoredPosition is tweened, to zero over 0.3 seconds after the delay. The width
        // change above is instant.
        TweenSettingsExtensions.SetDelay<Tweener>(ShortcutExtensions46.DOAnchorPos(tempFill, new Vector2(0f, 0f), .3f, false), delay);

        if (influence > 0f)
        {
            plus.gameObject.SetActive(true);
            plus.text ="+" + influence;
        }
        else
        {
            plus.gameObject.SetActive(false);
        }
    }
        
    public void ResetTempBar(float delay = 0f)
    {
        plus.gameObject.SetActive(false);

        // Here tweens are killed without completing, so their end values are not applied before
        // the width is set to zero.
        DG.Tweening.ShortcutExtensions.DOKill(tempFill, false);
        tempFill.anchorMax = new Vector2(0f, tempFill.anchorMax.y);
        TweenSettingsExtensions.SetDelay<Tweener>(ShortcutExtensions46.DOAnchorPos(tempFill, new Vector2(0f, 0f), .6f, false), delay);
    }
}
