/*
 * Base behaviour for a UI screen on a Canvas that switches between enabled and disabled states
 * through optional Animator-driven transitions. Build must run first: it caches the Canvas and
 * Animator, and it clones and wires up an optional transition screen. Change sends a screen switch
 * either through that transition screen or straight to the ScreenManager. When TransitionOut's
 * exit finishes, endTransitionOut disables the screen, clears its built flag and, through toNext,
 * starts the next screen's TransitionIn, so one screen's exit leads into the next one's entry.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;
using DG.Tweening;
using UnityEngine.SceneManagement;
using System;

public class AbstractScreen : MonoBehaviour, UIManager.IInteractiveElement {

	public static bool DEBUG = false;

	protected string label;
	public ScreenManager screenManager;
	public Canvas container;
	protected Animator animator;
	protected AbstractScreen parentScreen;
	protected AbstractScreen nextScreen;
	protected ScreenModel screenModel;
	public AbstractScreen customPrevScreen;
	public AbstractScreen transitionScreen;
	/// <summary>
	/// Guards Build, so repeated calls do nothing until Destroy clears the flag.
	/// </summary>
	protected bool built;
	public string screenLabel;

	public virtual void Start(){

	}

	public void setParentScreen(AbstractScreen _parentScreen){
		this.parentScreen = _parentScreen;
	}

	public virtual void setParams(ScreenModel _params){
		this.screenModel = _params;
	}

	public virtual void startLoad (Action callback = null)
	{
		Debug.Log ("The Screen " + label + " have no method to Load");
	}

	protected virtual void onLoadComplete ()
	{
		
	}

	public virtual void Build(){
		if (built) {
			return;
		}
		if (this.transitionScreen != null) {
			// Replaces the assigned prefab reference with a live copy, so later calls on
			// transitionScreen act on the instance; the copy starts disabled and has this screen
			// as its parent.
			this.transitionScreen = Instantiate (this.transitionScreen);
			this.transitionScreen.Build ();
			this.transitionScreen.setParentScreen (this);
			this.transitionScreen.setScreenManager (this.screenManager);
			this.transitionScreen.Disable ();
		}

		this.label = this.name;
		this.container = this.GetComponent<Canvas> ();
		this.animator = this.GetComponent<Animator> ();

		if (this.container == null) {
			Debug.Log ("canvas needed");
		}

		if (this.animator != null) {
			// The Animator stays off until a transition enables it, so it does not play on its own
			// when the screen is only shown.
			this.animator.enabled = false;
		}
		built = true;
	}

	public virtual void Change(AbstractScreen _nextScreen){
		if (transitionScreen != null) {
			transitionScreen.setParentScreen (this);
			// The next screen gets the transition screen's model rather than keeping its own, and
			// this screen is recorded as previous after the transition has already updated
			// currentScreen.
			_nextScreen.setParams (transitionScreen.screenModel);
			transitionScreen.Change (_nextScreen);
			screenManager.setPrevScreen (this);
		} else {
			screenManager.Change (_nextScreen);
		}

	}

	public virtual void Destroy(){

		// Only clears the flag, so the next Build runs its full setup again.
		built = false;

	}

	public virtual void Enable(){
		if (this.container != null) {
			this.container.enabled = true;
		}
		this.gameObject.SetActive (true);
		this.enabled = true;
	}

	public virtual AbstractScreen CustomPrevScreen(){
		// Falls back to this screen itself when no custom previous screen is assigned.
		if (this.customPrevScreen != null) {
			return this.customPrevScreen;
		} else {
			return this;
		}
	}

	public virtual void Disable(){
		if (this.container != null) {
			this.container.enabled = false;
		}
		this.gameObject.SetActive (false);
		this.enabled = false;
	}

	private void UpTransition(){
		if (this.animator != null) {
			// Moving a transform to the last sibling makes Unity UI draw it after its siblings,
			// and so above them. The transition screen is raised after this one, so it stays on
			// top.
			this.animator.transform.SetAsLastSibling ();
			this.animator.enabled = true;
			this.animator.gameObject.SetActive (true);
		}
		if (transitionScreen != null && transitionScreen.animator != null) {
			transitionScreen.animator.transform.SetAsLastSibling ();
			transitionScreen.transform.SetAsLastSibling();
			Canvas tCont=transitionScreen.GetComponent<Canvas> ();
			if(tCont!=null){
				tCont.transform.SetAsLastSibling ();
			}
		}
	}

	public void setScreenManager(ScreenManager _screenManager){
		this.screenManager = _screenManager;
	}

	public virtual void TransitionIn(){

		Enable ();

		// Without an initialized Animator the screen is only enabled, with no animation and no end
		// callback.
		if (this.animator != null && this.animator.isInitialized) {

			if (this.screenManager != null) {
				this.screenManager.startTransitionIn ();
			}
			this.UpTransition ();
			// Snapping to the 'out' state with zero fade time makes transitionIn start from that
			// state instead of blending from wherever the Animator was.
			this.animator.CrossFade ("out",0f);
			this.animator.Play ("transitionIn");
			// The end callback is scheduled only when a next screen is set. With diff true, it
			// fires once the current clip is no longer transitionIn.
			if (this.nextScreen != null) {
				StartCoroutine (AnimatorHandler.endTransition (animator, new List<Action>{ this.endTransitionIn }, "transitionIn",true));
			}
		}
	}

	public virtual void TransitionOut(UIManager.IInteractiveElement nextScreen=null,List<Action> callbacks=null){

		List<Action> onComplete = new List<Action> ();
		// endTransitionOut always runs before the caller's callbacks.
		onComplete.Add (this.endTransitionOut);

		if (callbacks != null && callbacks.Count > 0) {
			onComplete.AddRange (callbacks);
		}

		Enable ();

		this.nextScreen = nextScreen as AbstractScreen;

		if (this.animator != null) {
			this.UpTransition ();
			this.animator.Play ("transitionOut");
			StartCoroutine (AnimatorHandler.endTransition (animator, onComplete, "transitionOut",true));
		} else {
			// Without an Animator everything runs at once. Because toNext returns early when there
			// is no Animator, the next screen is started here instead, once.
			this.container.enabled = false;
			foreach (Action action in onComplete) {
				action ();
			}
			if (nextScreen != null) {
				nextScreen.TransitionIn ();
			}
		}

	}

	public virtual void endTransitionIn(){
	}

	public virtual void endTransitionOut(){
		this.Disable ();
		this.Destroy ();
		this.toNext ();
	}

	/// <summary>
	/// With an Animator, this turns the Animator off and hands control to the next screen.
	/// </summary>
	private void toNext(){
		this.container.enabled = false;
		if (this.animator == null) {
			return;
		}
		this.animator.enabled = false;
		if (this.nextScreen != null) {
			this.nextScreen.TransitionIn ();
		}
	}

	public void Open(UnityEngine.Object param=null){
		this.TransitionIn ();
	}

	public void Close(UnityEngine.Object param=null){
		this.TransitionOut ();
	}

	public Canvas getContainer(){
		return this.container;
	}

}
