using UnityEngine;

[System.Serializable]

public class StandardStateContentView : MonoBehaviour {

	public RectTransform container;

	/// <summary>
	/// Toggles container, not this component's own GameObject.
	/// </summary>
	public void Hide()
	{
		container.gameObject.SetActive (false);
	}

	public void Show()
	{
		container.gameObject.SetActive (true);
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
