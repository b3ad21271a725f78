/*
 * Switches a star between its filled and unfilled images, setting both the GameObject active state
 * and the Image enabled flag so that only one shows.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarView : MonoBehaviour {

	public Image filled;
	public Image unfilled;

	public void fill()
	{
		this.filled.gameObject.SetActive (true);
		this.unfilled.gameObject.SetActive (false);

		this.filled.enabled = true;
		this.unfilled.enabled = false;
	}

	public void unfill()
	{
		this.unfilled.gameObject.SetActive (true);
		this.filled.gameObject.SetActive (false);

		this.filled.enabled = false;
		this.unfilled.enabled = true;
	}
}
