/*
 * Slides a panel's main container in from a screen edge and out to one with DOTween, while fading
 * an optional background. Build must run first. It stores the target element, makes sure the
 * background has a CanvasGroup, and records the container's resting local position, which
 * TransitionIn restores before it tweens. When the exit slide finishes, the target element is
 * disabled.
 */
using UnityEngine;
using DG.Tweening;

public class PositionTransition : MonoBehaviour, UIManager.ITransition
{
	public enum TransitionType
	{
		TOP,RIGHT,DOWN,LEFT,RANDOM
	}

	public TransitionType entry;
	public TransitionType exit;
	public float transitionInTime = 0.5f;
	public float transitionOutTime = 0.5f;
	
	private CanvasGroup renderer;
	public CanvasRenderer background = null;
	public CanvasRenderer mainContainer = null;
	
	private CanvasGroup backgroundGroup;
	private InteractiveElement target;
	private Vector3 initialPosition;
	
	public void Build( InteractiveElement target ){
		this.target = target;

		if(background != null)
		{
			backgroundGroup = background.GetComponent<CanvasGroup>();
			if(backgroundGroup == null)
			{
				backgroundGroup = background.gameObject.AddComponent<CanvasGroup>();
			}
		}

		initialPosition = mainContainer.transform.localPosition;
	}

    public void TransitionIn() 
    {
		target.Enable();
		target.getContainer().enabled = true;

		// This resets the container to its resting position, so From() always animates back to it,
		// even if a previous exit left the container off-screen.
		mainContainer.transform.localPosition = initialPosition;

		// From() jumps the container to the edge position and tweens it back to where it was when
		// the call was made.
		mainContainer.transform.DOLocalMove(getCoords(entry), transitionInTime).From();
		
		if(backgroundGroup != null)
		{
			backgroundGroup.alpha = 1.0f;
			// The background starts transparent and fades up to full opacity over the same time.
			backgroundGroup.DOFade(0.0f, transitionInTime).From();
		}
	}


	public void TransitionOut() 
    {

		Vector2 pos = getCoords(exit);
		
  		// OnComplete disables the element only after the slide ends, and the fade runs alongside
  		// it. The exit target is an absolute local position, not an offset from the resting one.
  		mainContainer.transform.DOLocalMove(pos , transitionOutTime).OnComplete(endTransitionOut);
		
		if(backgroundGroup != null)
		{
			backgroundGroup.DOFade(0.0f, transitionOutTime);
		}
	}

	private void endTransitionOut()
	{
		target.Disable();
	}

	private Vector2 getCoords(TransitionType type)
	{
		Canvas cc = mainContainer.GetComponentInParent<Canvas>();

		float scale = 1;
		if(cc != null)
		{
			scale = cc.scaleFactor;
		}

		RectTransform r = mainContainer.GetComponent<RectTransform>();
		
		Vector2 coords = new Vector2();

		// Each edge is one full screen size in pixels along one axis. For example, TOP on a screen
		// 1080 pixels high with scaleFactor 2 becomes (0, 540) after the division below.
		if(type == TransitionType.TOP){
			coords.y =  Screen.height ;
		}
		else if(type == TransitionType.DOWN){
			coords.y = -Screen.height ;
		}
		else if(type == TransitionType.LEFT){
			coords.x = -Screen.width;
		}
		else if(type == TransitionType.RIGHT){
			coords.x = Screen.width;
		}
		else {
			// Random.Range with int bounds excludes the upper bound, so rnd is 1 to 4, one per
			// edge. The recursive call has already divided by scale, which is why this branch
			// returns early.
			int rnd = Random.Range(1, 5);

			if(rnd == 1)
				coords = getCoords(TransitionType.TOP);
			else if(rnd == 2)
				coords = getCoords(TransitionType.DOWN);
			else if(rnd == 3)
				coords = getCoords(TransitionType.LEFT);
			else
				coords = getCoords(TransitionType.RIGHT);

			return coords;

		}

		// This converts screen pixels into canvas units. With no parent Canvas, scale stays 1.
		coords.x = coords.x / scale;
		coords.y = coords.y / scale;
		
		return coords;
	}
}
