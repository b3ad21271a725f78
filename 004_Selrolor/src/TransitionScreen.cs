/*
 * Overlay screen that covers a screen switch. It plays its own entry animation; then, while it
 * covers the view, it disables its parent screen, starts the next screen's TransitionIn and plays
 * its own exit. Change also updates the ScreenManager's current screen. parentScreen must be set
 * before any of this runs, which AbstractScreen's Build and Change do.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TransitionScreen : AbstractScreen {

	protected CanvasGroup renderer;

	public TransitionScreen():base(){
		
	}

	public override void Start(){
		base.Start ();
	}

	public override void Build(){
		base.Build ();
	}

	public override void Change(AbstractScreen _nextScreen){

		this.gameObject.SetActive (true);

		this.nextScreen = _nextScreen;
		this.TransitionIn ();
		// A sorting order of 1000 draws this Canvas above canvases with lower orders in the same
		// sorting layer.
		this.container.sortingOrder = 1000;
		// The manager is told about the switch before currentScreen is overwritten, so it still
		// sees the old screen.
		this.screenManager.ChangeScreenDetected (this.screenManager.currentScreen,this.nextScreen);
		this.screenManager.currentScreen = this.nextScreen;
	}

	public override void TransitionIn(){

		this.Enable ();

		if (this.animator != null) {
			this.animator.enabled = true;
			this.container.enabled = true;
			// Restarts transitionIn from normalized time 0 on layer 0, then waits until a
			// different clip is playing.
			this.animator.Play ("transitionIn",0, 0);
			StartCoroutine (AnimatorHandler.endTransition (animator, new List<Action>{ this.afterTransitionIn }, "transitionIn", true));
		} else {
			this.afterTransitionIn ();
		}
	}

	public override void TransitionOut(UIManager.IInteractiveElement _nextScreen=null,List<Action> callbacks = null){
		List<Action> onComplete = new List<Action> ();
		onComplete.Add (this.afterTransitionOut);

		if (callbacks != null) {
			onComplete.AddRange (callbacks);
		}
		if (this.animator != null) {
			parentScreen.Disable ();
			this.animator.enabled = true;
			this.animator.Play ("transitionOut",0, 0);
			// With diff false, this waits until the Animator reaches a clip named 'out', not just
			// until transitionOut stops.
			StartCoroutine (AnimatorHandler.endTransition (animator, onComplete, "out", false));
		} else {
			foreach (Action action in onComplete) {
				action ();
			}
		}
	}

	protected virtual void afterTransitionOut(){
		this.Disable ();
		if (this.animator != null) {
			this.animator.enabled = false;
		}
	}

	protected virtual void afterTransitionIn(){
		parentScreen.Disable ();
		this.nextScreen.TransitionIn ();
		this.TransitionOut ();
	}
}
