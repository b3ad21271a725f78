/*
 * Announces the end of a season with a confirm button that runs a callback supplied by the caller.
 */
using System;
using Selrolor.Belvinia.Statistics;
using FenvaLin.Localization;
using FenvaLin.Player;
using TMPro;
using UI.ModalWindows;
using UnityEngine;

public class SeasonOverModal : AbstractModalController{

    public TextMeshProUGUI TitleLabel;
    public TextMeshProUGUI DescriptionLabel;
    public TextMeshProUGUI ButtonLabel;

    private Action callback;

    void OnEnable()
    {
        // The current season number minus 1 names the season that just ended, so season 4 shows 3;
        // progress is printed with one decimal, so 72.46 becomes 72.5.
        this.TitleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_NEW_SEASON_POPUP_TITLE").Replace("{0}", (PlayerProfile.Instance.GetSeasonNumber() - 1).ToString());
        this.DescriptionLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_NEW_SEASON_POPUP_DESCRIPTION").Replace("{0}", GameDataManager.Instance.CareerStateData.GetOverallProgressionPercentage().ToString("0.0")).Replace("{1}", (PlayerProfile.Instance.GetSeasonNumber() - 1).ToString());
        this.ButtonLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_NEW_SEASON_POPUP_BUTTON_CONFIRM");
    }

    public void Setup(Action _callback)
    {
        this.callback = _callback;
        this.Open();
        PlayerProfile.Instance.ShowSeasonEndPopup = false;
    }

    public void CustomConfirm()
    {
        this.onConfirm();

        // The callback runs after onConfirm, and only if Setup supplied one.
        if(this.callback != null)
            this.callback();
    }

    #region AbstractModalController overriders

    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, System.Collections.Generic.List<Action> callbacks = null)
    {
        // Only disables the modal; the next screen and the callbacks list passed in are not used.
        this.Disable();
    }

    #endregion
}
