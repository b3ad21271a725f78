/*
 * Screen variant that fades a CanvasGroup's alpha with DOTween instead of using the Animator
 * transitions of its base class. Fade-out stores its completion callbacks; when the fade finishes
 * it runs them, which hides this screen and starts the next screen's TransitionIn.
 */
using UnityEngine;
using DG.Tweening;
using System;
using System.Collections.Generic;

public class FadeScreen:AbstractScreen {

	public CanvasGroup renderer;
	public float transitionOutFadeTime=0.5f;
	public float transitionInFadeTime=0.5f;

	private List<Action> onEndTransitionCallbacks;

	public FadeScreen():base(){
	}

	public override void Start(){
		base.Start ();
	}

	public override void Build(){
		base.Build ();
		if (this.renderer == null) {
			// When no group is assigned, one is added fully transparent and unaffected by the
			// alpha of parent groups.
			this.renderer=this.gameObject.AddComponent<CanvasGroup> ();
			this.renderer.alpha = 0f;
			this.renderer.ignoreParentGroups = true;
		}
	}

	public override void TransitionIn(){

		this.Enable ();

		if (this.renderer == null) {
			Debug.Log ("No renderer");
			return;
		}
		this.renderer.alpha = 0f;
		// The Canvas stays off until the tween starts after its 0.01 s delay, when onStartFade
		// turns it on.
		this.container.enabled = false;
		this.renderer.DOFade (1f, this.transitionInFadeTime).SetDelay(0.01f).OnStart(onStartFade);
		this.screenManager.startTransitionIn ();
	}

	private void onStartFade(){
		this.container.enabled = true;
	}



	public override void TransitionOut(UIManager.IInteractiveElement _nextScreen=null,List<Action> callbacks = null){
		
		List<Action> onComplete = new List<Action> ();
		onComplete.Add (this.endTransitionOut);

		if (callbacks != null) {
			onComplete.AddRange (callbacks);
		}

		this.onEndTransitionCallbacks = onComplete;

		if (this.renderer == null) {
			Debug.Log ("No renderer");
			return;
		}

		this.nextScreen = _nextScreen as AbstractScreen;
		// Stops any running fade, such as an unfinished fade-in, without jumping it to its end
		// value, and then fades to zero.
		this.renderer.DOKill (false);
		this.renderer.DOFade (0f, transitionOutFadeTime).OnComplete(this.endTransitionCallback);

	}

	/// <summary>
	/// Unlike the base version, this does not call Destroy, so built stays true.
	/// </summary>
	public override void endTransitionOut(){
		this.Disable ();
		if (this.nextScreen != null) {
			this.nextScreen.TransitionIn ();
		}
	}


	private void endTransitionCallback(){
		foreach (Action action in this.onEndTransitionCallbacks) {
			action.Invoke ();
		}
		this.onEndTransitionCallbacks = null;
	}
}
