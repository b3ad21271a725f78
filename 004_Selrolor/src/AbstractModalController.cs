/*
 * A dialog base built on InteractiveElement. Start wires a close button (looked up by renderer
 * name when unassigned) and an optional confirm button. Escape closes the dialog unless a
 * mandatory tutorial is running. Confirm and cancel each play a sound, close the dialog, then run
 * their callback. SetBodyText only stores the text, and Start copies it into the text mesh, so it
 * must be called before Start runs.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Selrolor.Authentication;

public class AbstractModalController : InteractiveElement {

	public Button buttonClose = null;
    public System.Action 	cancelCallback;
    public System.Action 	confirmCallback;
	public Button confirmButton = null;
	public TextMeshProUGUI bodyTextMesh = null;
	private string bodyText = string.Empty;

	public override void Start ()
	{
		// renderers is filled by Build, so this lookup works only if Build ran before Start. When
		// several renderers match, the last one wins.
		if(buttonClose == null && renderers != null)
		{
			for(int i=0; i < renderers.Length; ++i)
			{
				if(renderers[i].name == "button_close")
				{
					buttonClose = renderers[i].GetComponentInParent<Button>();
				}
			}
		}

		if (buttonClose != null) {
			buttonClose.onClick.AddListener(() => { 
				Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT",false);
				Close();
			}); 
		} 

		if(confirmButton != null)
		{
			// Registered once in Start, so a second Start would add the listener again.
			confirmButton.onClick.AddListener (onConfirm);
		}

		// An empty string leaves the text mesh's current text as it is.
		if(bodyText.Length > 0)
		{
			bodyTextMesh.text = bodyText;
		}
	}

	// Update is called once per frame
	protected virtual void Update () {
		if (Input.GetKeyDown(KeyCode.Escape)) 
		{
			if( TutorialController.IsMandatoryTutorialInProgress() ){
				return;
			}
			// Escape closes the dialog only when a close button exists, so dialogs without one
			// ignore the key.
			if (buttonClose != null) 
			{
				Close();
			}
		}
	}
	
	public virtual void onConfirm()
	{
		Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT",false);
		Close();

		// The callback runs after Close has started the exit transition.
		if(confirmCallback != null)
		{
			confirmCallback();
		}
	}

	public virtual void onCancel()
	{
		Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT",false);
		Close();
		
		if(cancelCallback != null)
		{
			cancelCallback();
		}
	}
	
	public void SetBodyText(string newBodyText)
	{
		bodyText = newBodyText;
	}
}
