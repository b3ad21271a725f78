/*
 * Runs the pre-race screen where the player picks a strategy and then a cyclist before the race
 * starts. Build creates one card per player cyclist and one button per CyclistAIObjectiveType
 * value, deactivates them all and shows the screen with the game paused. Picking a strategy
 * reveals the cyclist list and the strategy info, and picking a cyclist reveals the race button.
 * Confirming hides the screen and, when it was opened before the race, starts the game.
 */
using UnityEngine;
using System.Collections.Generic;

public class PreGameController : MonoBehaviour
{
    public GameObject PrefabStrategyCard;
    public GameObject PrefabCyclistCard;
    public RectTransform RectStrategyList;
    public RectTransform RectCyclistList;
    public Animator CyclistListAnimator;

    private List<PreGameStrategyButtonController> StrategyList;
    private List<PreGameCyclistCardController> CyclistList;

    private PreGameStrategyButtonController currentStrategyController;
    private PreGameCyclistCardController currentCyclistController;

    public RectTransform StrategyInfoBar;
    public UnityEngine.UI.Button ToRaceButton;
    public CanvasGroup CanvasGroupStrategyInfo;
    public CanvasGroup CanvasGroupToRaceButton;

    private bool strategyFailed;

    private void Start()
    {
        this.Build(false);
    }

    public void Build( bool gameAlreadyStarted )
    {
        // The info bar and the race button start invisible. Only the strategy and cyclist
        // callbacks raise their alpha to 1.
        this.CanvasGroupStrategyInfo.alpha = 0f;
        this.CanvasGroupToRaceButton.alpha = 0f;

        this.CyclistList = new List<PreGameCyclistCardController>();
        List <Cyclist> cyclists = GameplayController.Instance.PlayerCyclists;

        for (int i = 0; i < cyclists.Count; i++)
        {
            this.AddCyclist(cyclists[i]);
        }

        this.hideAllCyclists();

        this.StrategyList = new List<PreGameStrategyButtonController>();

        // One button is created per enum value, in the order of the underlying values that
        // Enum.GetValues returns.
        foreach (CyclistAIObjectiveType value in System.Enum.GetValues(typeof(CyclistAIObjectiveType)))
        {
            this.AddStrategy(value);
        }

        this.hideAllStrategies();

        this.Show( gameAlreadyStarted );
    }

    private void AddStrategy(CyclistAIObjectiveType strategy)
    {
        GameObject created = GameObject.Instantiate(this.PrefabStrategyCard);
        // Passing false keeps the prefab's local layout under the list instead of preserving its
        // world position.
        created.transform.SetParent(this.RectStrategyList, false);
        PreGameStrategyButtonController strategyController = created.GetComponent<PreGameStrategyButtonController>();
        strategyController.Build(strategy);
        this.StrategyList.Add(strategyController);

        strategyController.ClickCallback = this.StrategyCallback;
    }

    private void AddCyclist(Cyclist cylist)
    {
        GameObject created = GameObject.Instantiate(this.PrefabCyclistCard);
        created.transform.SetParent(this.RectCyclistList, false);
        created.transform.localScale = Vector3.one;
        PreGameCyclistCardController cyclistCard = created.GetComponent<PreGameCyclistCardController>();
        cyclistCard.Build(cylist);
        this.CyclistList.Add(cyclistCard);

        cyclistCard.ClickCallback = this.CyclistCallback;
    }

    private void StrategyCallback(CyclistAIObjectiveType strategyType, PreGameStrategyButtonController strategyController)
    {
        // Deactivating every tab first leaves exactly one strategy tab active. The cyclist
        // callback does the same for cyclist cards.
        this.hideAllStrategies();
        this.currentStrategyController = strategyController;
        this.currentStrategyController.ActiveTab();

        this.CyclistListAnimator.SetTrigger("Show");
        this.CanvasGroupStrategyInfo.alpha = 1;
    }

    private void CyclistCallback(Cyclist selectedCyclist, PreGameCyclistCardController cyclistCardController)
    {
        this.hideAllCyclists();
        this.currentCyclistController = cyclistCardController;
        this.currentCyclistController.ActiveTab();

        this.CanvasGroupToRaceButton.alpha = 1;
    }

    private void hideAllCyclists()
    {
        foreach (PreGameCyclistCardController cyclistCard in this.CyclistList)
        {
            cyclistCard.DeactiveTab();
        }
    }

    private void hideAllStrategies()
    {
        foreach (PreGameStrategyButtonController strategyController in this.StrategyList)
        {
            strategyController.DeactiveTab();
        }
    }

    public void ConfirmButtonClicked()
    {
        this.Hide();
    }

    public void Show(bool inGame)
    {
        this.transform.parent.gameObject.SetActive(true);
        
        if (inGame)
        {
        }
        else
        {
            // Before the race the gameplay UI is switched with ShowGameplayUI(false, true). Hide
            // always switches it back with (true, false).
            GameplayUI.Instance.ShowGameplayUI(false, true);
        }

        // The game stays paused while the screen is open. strategyFailed records whether the
        // screen opened mid-race, and Hide uses it to decide whether to start the game.
        GameplayController.Instance.Pause(true);
        this.strategyFailed = inGame;
    }

    public void Hide()
    {
        GameplayUI.Instance.ShowGameplayUI(true, false);

        this.transform.parent.gameObject.SetActive(false);

        GameplayController.Instance.Pause(false);

        // StartGame runs only for the pre-race opening, and only once, because Started is checked.
        if ( !this.strategyFailed && !GameplayController.Instance.Started )
        {
            GameplayController.Instance.StartGame();
        }
    }
}
