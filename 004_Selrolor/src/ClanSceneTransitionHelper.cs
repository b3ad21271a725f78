/*
 * While enabled, forwards each ClanSystem view-load request to SceneRedirector, which loads the
 * named scene additively with the "clans-scenes" argument and calls onLoaded.
 */
using UnityEngine;
using System;
using Selrolor.Social.Clans;

public class ClanSceneTransitionHelper : MonoBehaviour {
	
	void OnEnable() 
	{
		ClanSystem.OnLoadingNewView += TransitionToNewScene;
	}

	void OnDisable()
	{
		ClanSystem.OnLoadingNewView -= TransitionToNewScene;
	}

	void TransitionToNewScene(string sceneName, Action onLoaded)
	{
		SceneRedirector.LoadSceneAdditively(sceneName, "clans-scenes", onLoaded);
	}
}
