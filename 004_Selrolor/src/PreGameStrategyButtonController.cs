/*
 * A selectable pre-race button for one AI objective: Build stores the objective, Click passes it
 * and this button to ClickCallback, and ActiveTab and DeactiveTab toggle the selected overlay on
 * top of TwoStatesButton.
 */
using UnityEngine;

public class PreGameStrategyButtonController : TwoStatesButton {

    public GameObject SelectedState;
    public TMPro.TextMeshProUGUI LabelName;

    public System.Action<CyclistAIObjectiveType, PreGameStrategyButtonController> ClickCallback;

	private CyclistAIObjectiveType strategyType;

	public override void ActiveTab()
	{
		base.ActiveTab();
        SelectedState.SetActive(true);
	}

	public override void DeactiveTab()
	{
		base.DeactiveTab();
        SelectedState.SetActive(false);

    }

	public void Build(CyclistAIObjectiveType _strategyType)
	{
        strategyType = _strategyType;
    }

    public CyclistAIObjectiveType GetStrategy()
    {
        return strategyType;
    }

	public void Click()
	{
        // ClickCallback must be set before a click, since invoking a null delegate throws.
        ClickCallback(strategyType, this);
	}


}
