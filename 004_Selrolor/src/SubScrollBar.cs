/*
 * A SliderButton whose control is a Scrollbar. While moving is true, Update calls Go each frame so
 * the owning DraggedPanel follows the bar's value within its page; otherwise the panel pushes
 * progress in through UpdateContentValue. Enable and Disable fade the handle instead of switching
 * images, and Slide does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class SubScrollBar : SliderButton, ISelectHandler, IPointerExitHandler, IPointerEnterHandler, IPointerDownHandler
{


    private Scrollbar scrollbar;
    private Image handle;

    /// <summary>
    /// base.Start is not called, so no click listener is added. A child Image named Handle must
    /// exist.
    /// </summary>
    override public void Start()
    {
        scrollbar = GetComponent<Scrollbar>();

        foreach (Image img in GetComponentsInChildren<Image>())
        {
            if (img.name == "Handle") handle = img;
        }

        moving = false;

        handle.DOFade(0, 0);

        Disable();

        scrollable = true;
    }

    public void Go()
    {
        if (draggedPanel == null)
        {
            Debug.Log("draggerPanel or ID not setted");
            return;
        }

        // Only a DraggedPanel owner is moved, and scrollbar.value becomes GoTo's percent within
        // the page.
        draggedPanel.GoTo(id, scrollbar.value);
        Enable();
    }

    override public void UpdateContentValue(float value)
    {

        base.UpdateContentValue(value);
        // Zero or negative progress leaves the bar where it is.
        if (contentPercent > 0 )
        {
            scrollbar.value = Mathf.Abs(contentPercent);
        }
    }

    void Update()
    {
        if (moving)
        {
            Go();
        }
    }

    public override void Slide()
    {

    }

    /// <summary>
    /// moving stays true after release until the pointer leaves the bar.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        moving = true;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {

    }

    public void OnPointerExit(PointerEventData eventData)
    {
        moving = false;
    }

    public void OnSelect(BaseEventData eventData)
    {
        moving = true;
    }

    //Enable the object (fill)

    public override void Enable()
    {
        if (currentState != SliderState.ENABLED)
        {
            currentState = SliderState.ENABLED;
            handle.DOKill();
            handle.DOFade(1, 0.2f);
        }

    }

    //Disable the object (light)
    public override void Disable()
    {
        if (currentState != SliderState.DISABLED)
        {

            currentState = SliderState.DISABLED;
            handle.DOKill();
            handle.DOFade(0, 0.2f);

        }
    }
}
