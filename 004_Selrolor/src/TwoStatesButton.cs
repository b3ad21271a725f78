using UnityEngine;
using UnityEngine.UI;

// A button shown in one of two states, enabled (selected) or disabled; as a tab, active or not.
// The subclasses add their own look; this keeps the state and greys the button's image when disabled.
public class TwoStatesButton : MonoBehaviour
{
    public Button button;

    protected bool active;

    public virtual void Enable()
    {
        active = true;
        if (button != null && button.image != null)
        {
            button.image.color = Color.white;
        }
    }

    public virtual void Disable()
    {
        active = false;
        if (button != null && button.image != null)
        {
            button.image.color = Color.grey;
        }
    }

    public virtual void Reset()
    {
        active = false;
    }

    // feedback when touched; the subclasses that have one override it
    public virtual void OnTouch()
    {
    }

    public virtual void ActiveTab()
    {
        Enable();
    }

    public virtual void DeactiveTab()
    {
        Disable();
    }

    public virtual void InactiveTab()
    {
        Disable();
    }
}
