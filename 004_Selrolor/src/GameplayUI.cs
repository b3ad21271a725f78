/*
 * Builds and owns the in-race UI. On Awake it instantiates the main and bottom UI prefabs under
 * itself, looks up their controllers by child name and, when the race needs in-game results, adds
 * a hidden result screen. It publishes itself through the static Instance so other code can reach
 * TopUI and the other parts, and Start then initialises TopUI with the player leader's team. Later
 * calls show or hide these parts, open the results and fade the whole canvas for a win.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game play UI.
/// </summary>
public class GameplayUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null before this object wakes and after it
    /// is destroyed.
    /// </summary>
    public static GameplayUI Instance;

    public GameObject PreGameplayUIPrefab;
    public GameObject MainGameplayUIPrefab;
    public GameObject BottomGameplayUIPrefab;
    public GameObject GameplayResultsPrefab;
    public GameObject GameplayPodiumPrefab;
    public GameObject DebugAIWindowPrefab;
    public PreGameController PreGameController;

    public InGameTopUIController TopUI;
    public InGameMiddleUIController InfoBubbles;
    public InGameBottomUIController BottomUI;
    public ResultScreen ResultScreen;
    public PodiumScreen PodiumScreen;

    [SerializeField]
    private Animation dissapearingAnimation;
    [SerializeField]
    private CanvasGroup canvasGroup;

    #region Unity Methods

    void Awake()
    {
        Instance = this;

        var instantiatedMainUI = GameObject.Instantiate(MainGameplayUIPrefab);
        instantiatedMainUI.transform.SetParent(transform);
        instantiatedMainUI.transform.localScale = Vector3.one;
        // Transform.Find with a plain name searches only direct children, so these names must
        // match top-level children of the instantiated prefab.
        TopUI = instantiatedMainUI.transform.Find("UIController").GetComponent<InGameTopUIController>();
        InfoBubbles = instantiatedMainUI.transform.Find("MiddleUIController").GetComponent<InGameMiddleUIController>();
        InfoBubbles.gameObject.SetActive(false);

        var instantiatedBottomUI = GameObject.Instantiate(BottomGameplayUIPrefab);
        instantiatedBottomUI.transform.SetParent(transform);
        instantiatedBottomUI.transform.localScale = Vector3.one;
        BottomUI = instantiatedBottomUI.transform.Find("BottomUIController").GetComponent<InGameBottomUIController>();

        // Without this flag ResultScreen stays null and ShowResults returns false.
        if( GameplayController.Instance.IngameResultsNeeded )
        {
            var instantiateResultScreen = GameObject.Instantiate(GameplayResultsPrefab);
            ResultScreen = instantiateResultScreen.GetComponent<ResultScreen>();
            ResultScreen.transform.SetParent(transform);
            ResultScreen.transform.localScale = Vector3.one;
            ResultScreen.gameObject.SetActive(false);
        }
    }

    void Start()
    {
        // TopUI was filled in Awake, so it is ready by the time this runs.
        TopUI.Init(GameplayController.Instance.PlayerLeader.Team);
    }

    void OnDestroy()
    {
        Instance = null;
    }

    #endregion Unity Methods

    #region Public Methods

    public bool ShowResults()
    {
        if( ResultScreen != null )
        {
            ResultScreen.TransitionIn();
            return true;
        }

        return false;
    }

    public void ShowGameplayUI(bool show, bool leavePreGameplay = false)
    {
        // TopUI's parent is the instantiated main UI root, so this shows or hides the top and
        // middle UI together; the info bubbles are then forced off either way.
        TopUI.transform.parent.gameObject.SetActive(show);
        InfoBubbles.gameObject.SetActive(false);

        // The minimap's grandparent stays visible when leaving the pre-game screen, even if show
        // is false.
        BottomUI.MiniMap.transform.parent.parent.gameObject.SetActive(show || leavePreGameplay);

        GameplayController.Instance.Map.RoadParent.SetActive(show);
    }

    public void OnQuitClick()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        GameplayController.Instance.Quit();
    }

    #endregion Public Methods

    public void PlayWinAnimation()
    {
        Coroutiner.StartCoroutine(WinAnimation());
    }

    /// <summary>
    /// Uses real time so the fade runs even when the time scale is 0. Alpha drops from 1 to 0 over
    /// the first second and stays at 0 until two seconds have passed; EndWinAnimation restores it
    /// to 1.
    /// </summary>
    IEnumerator WinAnimation()
    {
        float startTime = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < startTime + 2)
        {
            float timeWindow = 1 - (Time.realtimeSinceStartup - startTime);
            canvasGroup.alpha = timeWindow <= 0 ? 0 : timeWindow;
            yield return null;
        }
            yield return null;
    }
    public void EndWinAnimation()
    {
        canvasGroup.alpha = 1;

    }

}
