/*
 * A modal announcing survey currency rewards. Setup writes both amounts, shows each currency group
 * only for a positive amount, keeps the click callback and opens the modal. Confirming closes the
 * modal first and then runs the stored callback if one was given.
 */
using System;
using TMPro;
using UnityEngine;



public class SurveyRewardModal : AbstractModalController
{
    [SerializeField]
    private GameObject softCurrencyParent, hardCurrencyParent;
    [SerializeField]
    private TextMeshProUGUI softCurrencyLabel, hardCurrencyLabel;
    private Action clickCallbackDelegate;

    public void Setup(Action clickCallback, int softReward, int hardReward)
    {
        this.clickCallbackDelegate = clickCallback;
        this.softCurrencyLabel.text = softReward.ToString();
        this.hardCurrencyLabel.text = hardReward.ToString();
        // For example, softReward 100 and hardReward 0 shows only the soft group, while the hard
        // label still holds "0" but stays hidden.
        this.softCurrencyParent.SetActive(softReward > 0);
        this.hardCurrencyParent.SetActive(hardReward > 0);
        Open();
    }

    public void CustomConfirm()
    {
        onConfirm();
        if (this.clickCallbackDelegate != null)
        {
            this.clickCallbackDelegate();
        }
    }

    #region UIElement

    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, System.Collections.Generic.List<System.Action> callbacks = null)
    {
        this.Disable();
    }

    #endregion UIElement
}
