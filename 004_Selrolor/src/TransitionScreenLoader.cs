/*
 * Transition screen that, once its entry animation finishes, asks the next screen to load, and
 * swaps screens only when that load reports completion.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

public class TransitionScreenLoader : TransitionScreen {

	Text info;

	public TransitionScreenLoader():base(){

	}

	public override void Start(){
		base.Start ();
	}

	public override void Build(){
		Debug.LogWarning ("TransitionScreenLoader BUILD");
		base.Build ();
	}

	public override void TransitionIn(){
		
		base.TransitionIn ();
		info=this.GetComponentInChildren<Text> ();
		// The label shows the origin from the model passed in through setParams.
		if (this.screenModel != null) {
			info.text="LOADING EVENT "+this.screenModel.origin;
		}

	}

	protected override void afterTransitionIn(){
		this.startLoad();
	}

	public override void setParams(ScreenModel _params){
		base.setParams (_params);
	}

	public override void Enable(){
		base.Enable();
	}

	public override void startLoad (Action callback = null)
	{
		Debug.LogWarning("TransitionScreenLoader startLoad to"+this.nextScreen);
		// The base startLoad only logs and never calls its callback, so the next screen must
		// override it for onLoadComplete to run.
		this.nextScreen.startLoad (onLoadComplete);
	}

	IEnumerator doSomething(){
		yield return new WaitForSeconds(2);
		this.onLoadComplete ();
	}

	protected override void onLoadComplete ()
	{
		Debug.LogWarning("TransitionScreenLoader onLoadComplete");
		parentScreen.Disable ();
		this.nextScreen.TransitionIn ();
		this.TransitionOut ();
	}

}
