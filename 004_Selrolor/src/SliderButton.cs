/*
 * A tab-like controller bound to one page of a DraggedPanel or DraggedPanelBKP. The panel calls
 * Build with the page index, and a click runs Slide, which asks the owner to GoTo that index. The
 * panel calls Enable or Disable every frame. Visuals come from paired images, the Animator, or a
 * colour tween when no images are set, and currentState skips repeated Enable or Disable work.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class SliderButton : TwoStatesButton
{

    public enum SliderState : int
    {
        ENABLED = 0,
        DISABLED,
        NONE
    };

    /// <summary>
    /// Page index in the owner's contents, set by Build.
    /// </summary>
    protected int id;

    protected DraggedPanel draggedPanel;
    /// <summary>
    /// Only the owner passed to the matching Build overload is set.
    /// </summary>
    protected DraggedPanelBKP draggedPanelBKP;
    protected Text text;

    protected float contentPercent;
    public SliderButton.SliderState currentState;

    protected Animator animator;

    /// <summary>
    /// Read by the panel: only scrollable controllers receive progress, and only while moving is
    /// false.
    /// </summary>
    public bool scrollable;
    public bool moving;
	/// <summary>
	/// Used only when imgActive is null.
	/// </summary>
	public bool applyTweenColor = true;

    public Image imgActive;
    public Image imgUnactive;
	public Image imgEnable;
	public Image icoWhite;
	public Image icBlack;
	public TextMeshProUGUI label;
	public Color activeColor;
	public Color deactiveColor;

    public virtual void Start()
    {
        // Start can run after the panel's Build and Enable, so resetting to NONE makes the next
        // Enable or Disable apply its visuals again.
        currentState = SliderButton.SliderState.NONE;
        button = GetComponent<Button>();

        animator = GetComponent<Animator>();

        button.onClick.AddListener(() => { Slide(); });
    }

    //atualiza a porcentagea de preenchiemto do
    public virtual void UpdateContentValue(float value)
    {
        contentPercent = value;
    }

	/// <summary>
	/// Like InactiveTab and ActiveTab, this uses every image and the label without null checks, so
	/// all of them must be assigned.
	/// </summary>
	public override void DeactiveTab()
	{
		print ("DeactiveTab");
		imgActive.gameObject.SetActive (false);
		imgUnactive.gameObject.SetActive (true);
		imgEnable.gameObject.SetActive (false);
		icoWhite.gameObject.SetActive (false);
		icBlack.gameObject.SetActive (true);
		label.color = deactiveColor;
	}

	public void ForceReset()
	{
		ActiveTab ();
	}

    public override void InactiveTab()
    {
        currentState = SliderState.NONE;
		imgActive.gameObject.SetActive (false);
		imgUnactive.gameObject.SetActive (true);
		imgEnable.gameObject.SetActive (false);
		icoWhite.gameObject.SetActive (true);
		icBlack.gameObject.SetActive (false);
		label.color = activeColor;
    }

    public override void ActiveTab()
    {
        // Clearing currentState lets the next Enable or Disable apply its look again after this
        // manual one.
        currentState = SliderState.NONE;
		imgActive.gameObject.SetActive (false);
		imgUnactive.gameObject.SetActive (false);
		imgEnable.gameObject.SetActive (true);
		icoWhite.gameObject.SetActive (true);
		icBlack.gameObject.SetActive (false);
		label.color = activeColor;
    }

    public virtual void Reset()
    {
        currentState = SliderState.NONE;

        // imgUnactive is assumed to be set whenever imgActive is.
        if (imgActive != null)
        {
            imgActive.gameObject.SetActive(false);
            imgUnactive.gameObject.SetActive(true);
        }

        if (animator != null && animator.isInitialized)
        {
            animator.SetBool("Normal", true);
            // A zero-length CrossFade switches to the Normal state at once.
            animator.CrossFade("Normal", 0);
        }
    }

    public override void Enable()
    {
        
        // Animator flags are set on every call; only the image and colour changes are guarded by
        // currentState.
        if (animator != null && animator.isInitialized)
        {
            animator.SetBool("Highlighted", true);
            animator.SetBool("Normal", false);
        }

        if (currentState != SliderState.ENABLED)
        {
            if (imgActive != null)
            {
                imgActive.gameObject.SetActive(true);
                imgUnactive.gameObject.SetActive(false);
				if (imgEnable != null)
					imgEnable.gameObject.SetActive (false);
				if (icoWhite != null)
					icoWhite.gameObject.SetActive (false);
				if (icBlack != null)
					icBlack.gameObject.SetActive (true);
				if (label != null)
					label.color = deactiveColor;
            }
            else if(applyTweenColor && button != null)
            {
                // DOKill stops any colour tween still running so the two do not compete.
                button.image.DOKill();
                button.image.DOColor(Color.white, 0.5f);
            }

			
            currentState = SliderState.ENABLED;
        }
    }

    public override void Disable()
    {
        
        if (animator != null && animator.isInitialized)
        {
            animator.SetBool("Normal", true);
            animator.SetBool("Highlighted", false);
        }

        if (currentState != SliderState.DISABLED)
        {
            if (imgActive != null)
            {
                imgActive.gameObject.SetActive(false);
                imgUnactive.gameObject.SetActive(true);
            }
            else if(applyTweenColor && button != null)
            {
                button.image.DOKill();
                button.image.DOColor(Color.grey, 0.5f);
            }

            currentState = SliderState.DISABLED;
        }
    }

    public virtual void Build(int _id, DraggedPanel dragger)
    {
        // Build can run before Start on a newly instantiated controller, so the components are
        // fetched here too.
        if (button == null)
        {
            button = GetComponent<Button>();
            animator = GetComponent<Animator>();
        }

        id = _id;
        draggedPanel = dragger;
    }

    public virtual void Slide()
    {
        // Whichever owner is set receives the call.
        if (draggedPanel != null)
            draggedPanel.GoTo(id);
        if (draggedPanelBKP != null)
            draggedPanelBKP.GoTo(id);
    }
    

    internal void Build(int i, DraggedPanelBKP draggedPanelBKP)
    {
        if (button == null)
        {
            button = GetComponent<Button>();
            animator = GetComponent<Animator>();
        }

        id = i;
        this.draggedPanelBKP = draggedPanelBKP;
    }
}
