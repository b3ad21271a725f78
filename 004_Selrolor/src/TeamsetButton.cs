/*
 * Switches a team set button between its highlighted, normal, locked and possible-unlock looks by
 * toggling the state objects, the label and the Button component.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TeamsetButton : MonoBehaviour {

public Button button;

public GameObject normalState;
public GameObject highlightState;

public GameObject lockState;
public GameObject possilockState;

	//Label
	public TextMeshProUGUI label;

public void toHighlight()
{
	// Highlight and lock both disable the Button, so only the normal and possible-unlock states
	// accept clicks.
	this.button.enabled = false;
	this.highlightState.gameObject.SetActive (true);
	this.normalState.gameObject.SetActive (false);
	this.lockState.gameObject.SetActive (false);

	this.label.gameObject.SetActive (true);
}

public void toNormal()
{
	this.button.enabled = true;
	this.highlightState.gameObject.SetActive (false);
	this.normalState.gameObject.SetActive (true);
	this.lockState.gameObject.SetActive (false);

	this.label.gameObject.SetActive (true);
}

	internal void toLock()
	{
		this.button.enabled = false;
		this.highlightState.gameObject.SetActive (false);
		this.normalState.gameObject.SetActive (false);
		this.lockState.gameObject.SetActive (true);

		// The locked look is the only one that hides the label.
		this.label.gameObject.SetActive (false);
	}

	internal void toPossibleUnlock()
	{
		// Produces the same visible state as toNormal.
		this.button.enabled = true;
		this.highlightState.gameObject.SetActive (false);
		this.normalState.gameObject.SetActive (true);
		this.lockState.gameObject.SetActive (false);

		this.label.gameObject.SetActive (true);
	}
}
