/*
 * Drives a small animated notification of up to three text lines, the first of which can show a
 * jersey icon. Show and Hide fire Animator triggers and track a shown flag. Show also starts a
 * four-second countdown that Update runs down to hide it. Show clears the lines and the tap
 * callback, so lines and the callback must be added after Show. A tap plays a sound, runs the
 * callback and usually hides the notification.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

public class InGameSmallNotificationController : MonoBehaviour
{
	public Animator Animator;
	public RectTransform LineList;
	public GameObject Line1;
	public GameObject Line2;
	public GameObject Line3;
	public TextMeshProUGUI TextLine1;
	public TextMeshProUGUI TextLine2;
	public TextMeshProUGUI TextLine3;
	public Image ImageLine1;
	public Image ImageBackground;
	public bool Invert;

	private bool shown;
	public bool IsDisplayingImportantNotification;
	public bool ShowingRivalAttackingNotification;

    public CanvasGroup CanvasGroup;

	private float dissapearTimer = 0;

	private JerseyType currentJerseyJerseyType;

	private Action onClickCallback;

	public bool NeverHideAutomatically;

	public Color ColorAlert;

	public void Build()
	{
		// When Invert is set, the x scale of the root, the line list and the background is each
		// negated. Build then clears the lines and starts hidden.
		if ( this.Invert )
		{
			this.transform.localScale = new Vector3( this.transform.localScale.x*-1, this.transform.localScale.y, this.transform.localScale.z );
			this.LineList.transform.localScale = new Vector3( this.LineList.transform.localScale.x*-1, this.LineList.transform.localScale.y, this.LineList.transform.localScale.z );
			this.ImageBackground.transform.localScale = new Vector3( this.ImageBackground.transform.localScale.x*-1, this.ImageBackground.transform.localScale.y, this.ImageBackground.transform.localScale.z );
		}

		this.Reset();
		this.Hide();
	}

    public void SetAlertState()
    {
        this.ImageBackground.color = ColorAlert;
    }

	public void Show()
	{
		// The trigger fires only when the notification is not yet shown or is fully faded, so
		// repeat calls restart the timer without replaying the animation.
		if(!this.shown || this.CanvasGroup.alpha == 0)
		{
			this.shown = true;
			this.Animator.SetTrigger("Show");
		}

		this.dissapearTimer = 4.0f;
		this.Reset();
	}

	public void Hide()
	{
		if (this.shown || this.CanvasGroup.alpha == 1)
		{
			this.shown = false;
			this.Animator.SetTrigger("Hide");
		}

		// A zero timer stops the countdown in Update. The flags and the callback are cleared with
		// it.
		this.dissapearTimer = 0;
		this.IsDisplayingImportantNotification = false;
		this.ShowingRivalAttackingNotification = false;
		this.onClickCallback = null;
	}

	public void TapCallback ()
	{
        if (this.shown)
        {
        	Singleton<SoundManager>.Instance.PlaySound( "MENU_SELECT" );

        	if ( this.onClickCallback != null )
        	{
				this.onClickCallback();
        	}

			// NeverHideAutomatically only blocks hiding on tap; the countdown started by Show
			// still hides the notification.
			if(!this.NeverHideAutomatically && !IsDisplayingImportantNotification)
        		this.Hide();
        }
	}

	public bool IsShown()
	{
		return this.shown;
	}

	private void Update()
	{
		if (this.dissapearTimer > 0)
		{
			this.dissapearTimer -= Time.deltaTime;

			if (this.dissapearTimer <= 0)
			{
				this.Hide();
			}
		}
	}

	private void Reset()
	{
		this.Line1.SetActive(false);
		this.Line2.SetActive(false);
		this.Line3.SetActive(false);
		this.IsDisplayingImportantNotification = false;
		this.ShowingRivalAttackingNotification = false;
		this.onClickCallback = null;
	}

	public void SetCallback ( Action callback )
	{
		this.onClickCallback = callback;
	}

	public void AddLine1(string text, bool noJersey = true, JerseyType jerseyType = JerseyType.TEAM_JERSEY )
	{
		this.Line1.SetActive(true);
		this.TextLine1.text = text;
		this.SetCorrectJerseyType( noJersey, jerseyType );
	}

	public void AddLine2(string text)
	{
		this.Line2.SetActive(true);
		this.TextLine2.text = text;
	}

	public void AddLine3(string text)
	{
		this.Line3.SetActive(true);
		this.TextLine3.text = text;
	}

	private void SetCorrectJerseyType( bool noJersey, JerseyType jerseyType )
	{
		if ( noJersey )
		{
			this.ImageLine1.gameObject.SetActive( false );
		}
		else
		{
			this.ImageLine1.gameObject.SetActive( true );

			// The last jersey type is cached, so the sprite is set again only when the type
			// changes.
			if ( jerseyType != this.currentJerseyJerseyType )
			{
				this.currentJerseyJerseyType = jerseyType;
				Helpers.SetCorrectIngameJersey( this.ImageLine1, GameplayController.Instance.CompetitionType, this.currentJerseyJerseyType, true, false );
			}
		}
	}
}
