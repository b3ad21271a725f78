/*
 * A modal that asks the user to confirm or cancel. Setup fills the four labels, stores an optional
 * callback, shows or hides the cancel button and opens the modal. The confirm and cancel handlers
 * run the base onConfirm or onCancel first, then call the callback with true or false.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System;
using System.Collections.Generic;

public class GenericConfirmationPopup : AbstractModalController 
{
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Description;
    public TextMeshProUGUI ConfirmButtonLabel;
    public TextMeshProUGUI CancelButtonLabel;

    private Action<bool> customConfirmationCallback;

    public void Setup(string _title, string _description, string _confirmText, string _cancelText, Action<bool> _customConfirmationCallback, bool showCancelButton = true)
    {
        Title.text = _title;
        Description.text = _description;
        ConfirmButtonLabel.text = _confirmText;
        CancelButtonLabel.text = _cancelText;
        customConfirmationCallback = _customConfirmationCallback;

        // showCancelButton toggles buttonClose.
        buttonClose.gameObject.SetActive(showCancelButton);

        Open(null);
    }

    public void CustomConfirm()
    {
        onConfirm();

        if (customConfirmationCallback != null)
        {
            customConfirmationCallback(true);
        }
    }

    public void CustomCancel()
    {
        onCancel();

        if (customConfirmationCallback != null)
        {
            customConfirmationCallback(false);
        }
    }

    /// <summary>
    /// Closing only disables the popup and ignores both arguments.
    /// </summary>
    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<Action> callbacks = null)
    {
        Disable();
    }
}
