/*
 * Forwards drag start and end from the EventSystem to an optional DraggedPanel, and plays the menu
 * swipe sound at every drag start even when no panel is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScrollHandler : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public DraggedPanel draggerPanel;

    public void OnEndDrag(PointerEventData eventData)
    {

        if (draggerPanel != null)
        {
            draggerPanel.OnEndDrag(eventData);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
		Singleton<SoundManager>.Instance.PlaySound("MENU_SWIPE", false);

        if (draggerPanel != null)
        {
            draggerPanel.OnBeginDrag(eventData);
        }
    }
}
