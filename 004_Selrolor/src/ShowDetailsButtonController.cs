/*
 * Animates the swap between a plus and a minus icon when the two-state button changes state, while
 * the base class handles the state itself.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class ShowDetailsButtonController : TwoStatesButton
{
    public RectTransform plusButton;
    public RectTransform minusButton;
    CanvasGroup canvasMinus;
    CanvasGroup canvasPlus;

    /// <summary>
    /// The CanvasGroups are added so the incoming icon can be faded in.
    /// </summary>
    void Awake()
    {
        canvasMinus = minusButton.gameObject.AddComponent<CanvasGroup>();
        canvasPlus = plusButton.gameObject.AddComponent<CanvasGroup>();
    }

    /// <summary>
    /// Restores the plus icon at full scale with the minus icon hidden, before the base reset.
    /// </summary>
    public override void Reset()
    {
        minusButton.gameObject.SetActive(false);
        plusButton.gameObject.SetActive(true);
        plusButton.transform.localScale = new Vector3(1f, 1f, 1f);
        base.Reset();
    }

    /// <summary>
    /// The plus icon becomes the first sibling, so it draws behind the minus icon, which shrinks to
    /// 0 over 0.2 s. The plus icon then grows from scale 0.5 back to 1 with an elastic ease over
    /// 0.5 s while it fades in.
    /// </summary>
    public override void Enable()
    {
        Sequence mySequence = DOTween.Sequence();
        plusButton.transform.localScale = new Vector3(1f, 1f, 1f);
        plusButton.SetAsFirstSibling();
        canvasPlus.alpha = 0;
        mySequence.Append(minusButton.DOScale(0, 0.2f));
        mySequence.Append(plusButton.DOScale(0.5f, 0.5f).SetEase(Ease.OutElastic).From());
        mySequence.Insert(0, canvasPlus.DOFade(1, 0.3f).SetDelay(0.2f));
        mySequence.Play();

        plusButton.gameObject.SetActive(true);
        base.Enable();
    }

    /// <summary>
    /// Mirrors Enable with the roles of the two icons swapped.
    /// </summary>
    public override void Disable()
    {
        Sequence mySequence = DOTween.Sequence();

        minusButton.transform.localScale = new Vector3(1f, 1f, 1f);
        minusButton.SetAsFirstSibling();
        canvasMinus.alpha = 0;
        mySequence.Append(plusButton.DOScale(0, 0.2f));
        mySequence.Append(minusButton.DOScale(0.5f, 0.5f).SetEase(Ease.OutElastic).From());
        mySequence.Insert(0, canvasMinus.DOFade(1, 0.3f).SetDelay(0.2f));
        mySequence.Play();

        minusButton.gameObject.SetActive(true);
        base.Disable();
    }
}
