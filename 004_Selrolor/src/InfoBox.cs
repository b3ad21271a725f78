/*
 * Shows queued advisor messages one at a time in a box that opens and closes. AddInfoBoxText
 * queues a message, and Update pulls the next one only when the box is closed, its close
 * transition has run out and any delay has passed; it then opens the box. An open box closes by
 * itself after 5.4 unscaled seconds or, in tutorial mode, as soon as another message is waiting.
 * openingTimer tracks the 0.4 second transition, and the optional button runs a one-shot callback.
 */
using FenvaLin.Localization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;

public class InfoBox : MonoBehaviour
{
    public GameObject InfoBoxParent;
    public TextMeshProUGUI InfoBoxTitleLabel;
    public TextMeshProUGUI InfoBoxMessageLabel;
    public GameObject InfoBoxButton;
    public TextMeshProUGUI InfoBoxButtonLabel;
    public Image ArrowUp;
    public Image ArrowDown;

    public System.Action ButtonCallback;

    public Image AdvisorSprite;
    public Image Background1;
    public Image Background2;

	protected class InfoBoxMessage
	{
		public InfoSpeechesPriority Priority;
		public string Title;
		public string Message;
		public string ButtonLabelLocId;

		public InfoBoxMessage( InfoSpeechesPriority priority, string title, string message, string buttonLabelLocId = null )
		{
			Priority = priority;
			Title = title;
			Message = message;
			ButtonLabelLocId = buttonLabelLocId;
		}
	}

	Queue<InfoBoxMessage> MessagesQueue = new Queue<InfoBoxMessage>();

	public float OpenedOffset = - 337f;

    float openingTimer = 0;

    public float DefaultPos = 212f;

	public bool IsOpened
	{
		get
		{
			// Returns whether the box is set to open, which is true even while the opening
			// transition is still running.
			return isOpening;
		}
	}

	bool isOpening = false;

    /// <summary>
    /// Seconds an open box stays up before closing itself; reset to 5.4 on every change between
    /// open and closed.
    /// </summary>
    float BeingAutoClosedTimer = 5.4f;

    bool isTutorial = false;

	// Use this for initialization
	public void Start()
	{
		// Tutorial mode hides both arrows and switches auto-close to closing whenever a message
		// waits.
		if (GameplayController.Instance == null || GameplayController.Instance.IsTutorial || IsTutorialInfoBox)
		{
			ArrowUp.gameObject.SetActive(false);
			ArrowDown.gameObject.SetActive(false);

			isTutorial = true;
		}
	}

    float unscaledDeltaTimePreviousTime;
    float unscaledDeltaTime;
    float delayTimer;

    public bool IsTutorialInfoBox = false;

    // Update is called once per frame
    public void Update()
	{
		// Runs while there is no gameplay controller, while the race is neither finished nor
		// paused, or always for a tutorial info box.
		if (GameplayController.Instance == null || (!GameplayController.Instance.Finished && !GameplayController.Instance.IsPaused() || IsTutorialInfoBox))
		{

			// Keeps its own real-time delta; the first frame gives 0 because there is no previous
			// stamp yet.
			unscaledDeltaTime = unscaledDeltaTimePreviousTime == 0 ? 0 : Time.realtimeSinceStartup - unscaledDeltaTimePreviousTime;
			unscaledDeltaTimePreviousTime = Time.realtimeSinceStartup;

			UpdateAutoClose();

			UpdatePosition();

			CheckForNewMessage();
		}
		else
		{
			// Updating the stamp while paused keeps the paused time out of the next delta.
			unscaledDeltaTimePreviousTime = Time.realtimeSinceStartup;
		}
	}

	public void AddInfoBoxText(InfoSpeechesPriority priority, string title, string message, string buttonLabelLocId = null, float delay = 0)
	{
		MessagesQueue.Enqueue(new InfoBoxMessage(priority, title, message, buttonLabelLocId));
		// A new delay replaces any delay still pending for earlier messages.
		delayTimer = delay;
	}

	public void SetActionForButton(System.Action callbackAction)
	{
		ButtonCallback = callbackAction;
	}

	public void Clicked()
	{
		OnPress(true);
	}

	public void OnPress(bool pressed)
	{
		if (pressed)
		{
			if (ButtonCallback != null)
			{
				// The callback is cleared before it runs, so it fires at most once and may
				// register a new callback itself.
				var callback  = ButtonCallback;
                ButtonCallback = null;
				callback();
			}
		}
	}

	public void InfoBoxTapped()
	{
		Open(!isOpening);
	}

	public void Open(bool open = true)
	{                         
        if (isOpening != open)
        {
            isOpening = open;

            if (open)
            {
                // Reverses a transition in progress: if a close has 0.1 seconds left, the open
                // runs for 0.3.
                openingTimer = 0.4f - openingTimer;
            }
			else
			{
				openingTimer = 0.4f;
			}

			BeingAutoClosedTimer = 5.4f;
		}


		// The arrows refresh on every call, even when the state didn't change.
		ArrowUp.gameObject.SetActive(isOpening && !isTutorial);
		ArrowDown.gameObject.SetActive(!isOpening && !isTutorial);

		if (!open)
		{
			InfoBoxButton.SetActive(false);
		}
	}

	void CheckForNewMessage()
	{
		if (delayTimer > 0)
		{
			// The delay counts down in scaled time, while the transition uses the unscaled delta.
			delayTimer -= Time.deltaTime;
		}

		if (!isOpening && openingTimer <= 0 && delayTimer <= 0 && MessagesQueue.Count > 0)
		{
			var message = MessagesQueue.Dequeue();

            InfoBoxTitleLabel.text = message.Title;
            InfoBoxMessageLabel.text = message.Message;
            InfoBoxButton.SetActive(message.ButtonLabelLocId != null);
            InfoBoxButtonLabel.text = message.ButtonLabelLocId != null ? Singleton<LocalizationManager>.Instance.GetLocalizedString(message.ButtonLabelLocId) : string.Empty;

            InfoBoxTitleLabel.color = new Color(1, 0.93f, 0);
            InfoBoxMessageLabel.color = Color.white;

			if (AdvisorSprite != null)
			{
				AdvisorSprite.color = Color.white;
			}
			if (Background1 != null)
			{
				Background1.color = Color.white;
			}
			if (Background2 != null)
			{
				Background2.color = Color.white;
			}

			Open();
		}
	}

	void UpdatePosition()
	{
		openingTimer -= unscaledDeltaTime;
	}

	void UpdateAutoClose()
	{
		if (isTutorial)
		{
			// In tutorial mode a waiting message closes the current one at once, and the next
			// message is shown once the close transition ends.
			if (MessagesQueue.Count > 0)
			{
				Open(false);
			}
		}
		else if (isOpening)
		{
			BeingAutoClosedTimer -= unscaledDeltaTime;

			if (BeingAutoClosedTimer <= 0)
			{
				Open(false);
			}
		}
	}
}
