using UnityEngine;
using UnityEngine.UI;
using TMPro;

// One action of the in-race action box: the action's name for the selected cyclist; a tap orders the action.
public class InGameActionButton : MonoBehaviour
{
    public Button Button;
    public TextMeshProUGUI Label;

    public CyclistActionType Action { get; private set; }

    private Cyclist cyclist;

    public void Build(Cyclist forCyclist, CyclistActionType action, bool aloneInGroup = false, bool show = true, bool immediate = false)
    {
        cyclist = forCyclist;
        Action = action;
        Label.text = CyclistStateHandler.GetActionName(action, aloneInGroup);

        Button.onClick.RemoveAllListeners();
        Button.onClick.AddListener(Clicked);

        if (show)
        {
            Show(true, immediate);
        }
    }

    public void Show(bool show, bool immediate = false)
    {
        gameObject.SetActive(show);
    }

    public Vector3 GetButtonPosition(out float halfWidth)
    {
        RectTransform rectTransform = GetComponent<RectTransform>();
        halfWidth = rectTransform.rect.width * 0.5f;
        return rectTransform.position;
    }

    public void Clicked()
    {
        if (cyclist == null || cyclist.Finished)
        {
            return;
        }

        cyclist.Team.ActionChosenByPlayer(Action, cyclist);
        GameplayUI.Instance.TopUI.HideNotification();
    }
}
