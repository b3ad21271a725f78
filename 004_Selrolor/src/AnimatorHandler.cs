/*
 * Coroutine helper that polls an Animator once per frame until its current clip on layer 0
 * reaches, or leaves, a named clip, and then runs a list of callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class AnimatorHandler : MonoBehaviour {

	public AnimatorHandler() {
	}

	void Start ()
	{
	}


	void Update ()
	{
	}

	public static IEnumerator endTransition(Animator animator,List<Action> callbacks,string label,bool diff = false){
		bool closedStateReached = false;
		bool firstFrame = true;
		while (!closedStateReached) {
			// The first frame is skipped, so a Play call made just before has time to change the
			// clip.
			if (!firstFrame){
				// With diff true, the wait ends when the clip name differs from label; with diff
				// false, it ends when the name equals label. A null Animator or empty clip info
				// keeps it waiting.
				if (diff) {
					closedStateReached = animator != null && animator.GetCurrentAnimatorClipInfo (0) != null && animator.GetCurrentAnimatorClipInfo (0).Length>0 && animator.GetCurrentAnimatorClipInfo(0)[0].clip != null && animator.GetCurrentAnimatorClipInfo(0)[0].clip.name !=label;
				} else {
					closedStateReached = animator != null && animator.GetCurrentAnimatorClipInfo (0) != null && animator.GetCurrentAnimatorClipInfo (0).Length>0 && animator.GetCurrentAnimatorClipInfo(0)[0].clip != null && animator.GetCurrentAnimatorClipInfo(0)[0].clip.name ==label;
				}
			}
			if (closedStateReached) {
				foreach (Action action in callbacks) {
					// Null callbacks are skipped, and the loop ends after one more frame.
					if (action != null) {
						action ();
					}
				}
			}
			firstFrame = false;
			yield return new WaitForEndOfFrame();
		}
	}
	 
}
