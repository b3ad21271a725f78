/*
 * A base for openable UI panels. Build caches an optional transition component, the canvas, the
 * child renderers and the animator, and Open and Close show and hide the element through
 * TransitionIn and TransitionOut. A transition component takes precedence over the animator. With
 * neither, Close disables the element at once. Build must run before Open, since the other methods
 * read the cached references.
 */
using UnityEngine;
using System.Collections.Generic;
using Selrolor.Authentication;

public class InteractiveElement : MonoBehaviour, UIManager.IInteractiveElement {
	
	protected 	Canvas container;
	protected	UIManager.ITransition transition;
	protected 	CanvasRenderer[] renderers;
	protected 	Animator animator;

	protected bool opened;

	public ScreenManager ScreenManager;


	public virtual void Start()
	{
	}

	public virtual void Build(){
		// The transition receives this element so that it can call Enable and Disable on it later.
		transition = GetComponent<UIManager.ITransition>();
		if( transition != null ){
			transition.Build( this );
		}

		container = GetComponent<Canvas>();
		renderers = GetComponentsInChildren<CanvasRenderer>();
		animator = GetComponent<Animator>();
		if( animator != null ){
			// It stays off until TransitionIn or TransitionOut turns it on, and Disable turns it
			// off again.
			animator.enabled = false;
		}
	}
	
	public virtual void Open( Object param = null ){
		opened = true;
		Enable ();
		TransitionIn();
	}
	
	public virtual void Close( Object param = null ){
		// This clears the manager's ElementEnabled flag before the element starts its exit.
		if(this.ScreenManager != null)
			this.ScreenManager.CloseInteractiveElement();
		opened = false;
		TransitionOut();
	}

	public bool IsStillOpen()
	{
		return opened;
	}
	
	public virtual Canvas getContainer(){
		return container;
	}
	
	public virtual void TransitionIn(){
		Enable ();
		if( transition != null ){
			transition.TransitionIn();
		} else if( animator != null ){
			animator.enabled = true;
			// Plays from the start of layer 0, whatever state the animator was left in.
			animator.Play("transitionIn", 0, 0 );
		}
	}

	public virtual void TransitionOut( UIManager.IInteractiveElement _nextScreen = null, List<System.Action> callbacks = null){

		// Disable is queued ahead of any caller callbacks. The list is used only on the animator
		// path, where AnimatorHandler.endTransition receives it. The transition path ignores
		// callbacks, and the plain path calls only Disable.
		List<System.Action> finalCallbacks = new List<System.Action>();
		finalCallbacks.Add(Disable);

		if(callbacks != null)
		{
			finalCallbacks.AddRange(callbacks);
		}

		if( transition != null ){
			transition.TransitionOut();
		} else if( animator != null ){
			animator.enabled = true;
			animator.Play("transitionOut",0, 0);
			StartCoroutine( AnimatorHandler.endTransition( animator, finalCallbacks, "transitionOut", true ) );
		}
		else
		{
			Disable();
		}
	}
	
	public virtual void Enable(){
		if( container != null ){
			container.enabled = true;
		}
		enabled = true;
		
		gameObject.SetActive( true );
	}
	
	public virtual void Disable(){
		if( animator != null ){
			animator.enabled = false;
		}

		if( container != null ){
			container.enabled = false;
		}
		enabled = false;
		
		
		// Deactivating the GameObject also stops coroutines started on this component.
		gameObject.SetActive( false );
	}
}
