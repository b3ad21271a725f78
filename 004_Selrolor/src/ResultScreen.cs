/*
 * Builds the end-of-match screen as a two-page drag panel. Each time the screen transitions in, it
 * empties the panel, adds a result page and then a ranking page, and wires the two tab buttons to
 * switch between them. The pages are filled 0.3 seconds later through Invoke. The continue button
 * stays hidden until ShowContinueButton is called, and confirming it leaves the stage through the
 * gameplay adaptee's scene-change coroutine.
 */
using Selrolor.FacebookAPI;
using Selrolor.Localization;
using Selrolor.Localization.Sources;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ActionStages.Menus;

public class ResultScreen : AbstractScreen
{

	public RankingController RankingController;
	public ResultController ResultController;
	public GameObject RankingPrefab;
	public GameObject ResultPrefab;
	public DraggedPanel DraggedPanel;

	public Button ContinueButton;

	public Button ButtonRanking;
	public Button ButtonResult;
	public CanvasGroup CanvasRanking;
	public CanvasGroup CanvasResult;

	public GameObject Fade;

	public override void TransitionIn ()
	{
		base.TransitionIn ();
		Build ();

		// The panel is emptied and reinitialised before pages are added, so the result page is
		// added first and the ranking page second; the GoTo indices below follow that order.
		DraggedPanel.DestroyContents ();
		DraggedPanel.Init ();

		GameObject resultGameObj = DraggedPanel.addDynamicContent (ResultPrefab);
		ResultController = resultGameObj.GetComponent<ResultController> ();
		ResultController.transform.localScale = Vector3.one;

		GameObject rankGameObj = DraggedPanel.addDynamicContent (RankingPrefab);
		RankingController = rankGameObj.GetComponent<RankingController> ();
		RankingController.transform.localScale = Vector3.one;

		DraggedPanel.Build ();
		DraggedPanel.Reset ( -1);

		ButtonResult.gameObject.SetActive ( true);
		ButtonRanking.gameObject.SetActive ( true);
		// The screen starts with CanvasRanking visible and CanvasResult hidden. ButtonRanking
		// swaps the two alphas and moves the panel to page 1, and ButtonResult swaps them back and
		// moves it to page 0.
		CanvasRanking.alpha = 1.0f;
		CanvasResult.alpha = 0.0f;

		ButtonRanking.onClick.AddListener (delegate() {
			Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
			CanvasRanking.alpha = 0.0f;
			CanvasResult.alpha = 1.0f;
			DraggedPanel.GoTo (1, 0.0f, false);
		});

		ButtonResult.onClick.AddListener (delegate() {
			Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
			CanvasRanking.alpha = 1.0f;
			CanvasResult.alpha = 0.0f;
			DraggedPanel.GoTo (0, 0.0f, false);
		});

		ContinueButton.gameObject.SetActive (false);
		
		// buildControllers is called by its name as a string, so renaming the method would
		// silently stop the pages from being filled.
		Invoke ("buildControllers", 0.3f);

		//Se não for multiplayer ou se estiver em headtohead faz o fade (continuação de partida não faz fade por enquanto)
		if ((GameplayController.Instance.IsMultiplayer && Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode) ||
			!GameplayController.Instance.IsMultiplayer )
		{
			if ( Fade != null ) {
				Fade.SetActive( true);
			}
		}
	}

	public void confirmCallback ()
	{
		Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
		ContinueButton.gameObject.SetActive (false);
		Coroutiner.StartCoroutine (GameplayController.Instance.Adaptee.StageFinishedChangeScene());
	}

	public void ShowContinueButton ()
	{
		if ( ContinueButton != null ) {
			ContinueButton.gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Runs 0.3 seconds after TransitionIn and needs both controllers that TransitionIn assigned
	/// from the newly added pages.
	/// </summary>
	private void buildControllers ()
	{
		RankingController.Build (true);
		ResultController.Build ();
	}
	


	public override void endTransitionIn()
	{
		base.endTransitionIn();
	}
}
