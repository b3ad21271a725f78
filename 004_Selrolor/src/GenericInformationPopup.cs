/*
 * A single-button information modal. Setup fills the title, description and button label and opens
 * it. An optional extra label can be set separately, and null clears it to empty.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System;
using System.Collections.Generic;

public class GenericInformationPopup : AbstractModalController 
{
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Description;
    public TextMeshProUGUI ConfirmButtonLabel;
    [SerializeField] private TextMeshProUGUI additionalTextLabel;

    public void Setup(string _title, string _description, string _confirmText)
    {
        Title.text = _title;
        Description.text = _description;
        ConfirmButtonLabel.text = _confirmText;

        Open(null);
    }

    public void SetAdditionalTextLabel(string text)
    {
        // Does nothing when no extra label is assigned.
        if (additionalTextLabel != null)
        {
            if (text != null)
            {
                additionalTextLabel.text = text;
            }
            else
            {
                additionalTextLabel.text = string.Empty;
            }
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
