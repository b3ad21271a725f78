/*
 * Energy alert modal that shows a points count and runs callbacks. Confirming closes through the
 * base class and then calls confirmCallback. Closing an open modal calls closeCallback.
 */
using System;
using TMPro;
using UnityEngine;

public class EnergyAlertModalController : AbstractModalController {

	public System.Action closeCallback;
	public TextMeshProUGUI LabelAvaliablePoints;

	internal void SetAvaliablePloints(int value) {
		LabelAvaliablePoints.text = value.ToString ();
		return;
	}

	public override void Open (UnityEngine.Object param = null)
	{
		base.Open (param); 
	}

	public override void onConfirm ()
	{
		// base.Close is called directly here, so confirming never fires closeCallback.
		base.Close ();
		if (this.confirmCallback != null)
		{
			confirmCallback();
		}
	}

	public override void Close (UnityEngine.Object param = null)
	{
		// Returning early when the modal is not open keeps closeCallback from firing again on
		// repeated Close calls.
		if (!opened)
			return;

		base.Close (param);
		if (this.closeCallback != null)
		{
			closeCallback();
		}
	}
}
