/*
 * Modal shown when the player runs out of stamina, the tour tickets that PlayerStateData refills.
 * It offers a paid refill, plus a rewarded ad refill only when ads allow it and the last ad refill
 * is more than 24 hours old. A paid confirm the player cannot afford opens the cash modal instead,
 * which is looked up by name and cached on first use. Both the ad reward and a confirm end by
 * calling confirmCallback.
 */
using System;
using Selrolor.FenvaLin;
using FenvaLin.Analytics;
using FenvaLin.Collection;
using FenvaLin.Configuration;
using FenvaLin.Localization;
using FenvaLin.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NotEnoughStaminaModalController : AbstractModalController
{
    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI buttonLabel;
    public TextMeshProUGUI contentLabel;
    public TextMeshProUGUI refilValue;
    public TextMeshProUGUI refillForAdValue;
    public Button refillForAdButton;

    private NotEnoughCashModalController _NotEnoughCashModal;

    /// <summary>
    /// Looks the modal up through ModalManager until it is found and then keeps it; the property
    /// returns null while ModalManager has no instance.
    /// </summary>
    private NotEnoughCashModalController NotEnoughCashModal
    {
        get
        {
            if(_NotEnoughCashModal == null && ModalManager.Instance != null)
            {
                _NotEnoughCashModal = ModalManager.Instance.GetModal<NotEnoughCashModalController>("NotEnoughCashModal");
            }
            return _NotEnoughCashModal;
        }
    }

    public override void Start()
    {
        base.Start();
    }

    public void OnWatchRewardedVideo()
    {
        Singleton<AdsManager>.Instance.ShowRewardedAdvertisement(AdsManager.TypeOfRewardedAdvertisement.STAMINA_REFILL, OnRewardedVideoWatched, -1);
    }

    private void OnRewardedVideoWatched()
    {
        // The ad refill adds the configured reward amount, while the paid refill in onConfirm
        // calls RefillTourTickets with no amount.
        Singleton<GameDataManager>.Instance.PlayerStateData.RefillTourTickets(Singleton<AdsManager>.Instance.rewardsConfiguration.amountOFReceivedStaminaAfterRefill);
        Close(null);
        if (confirmCallback != null)
        {
            confirmCallback();
        }
    }

    public void SetModalType()
    {
        // Records that this modal was shown before filling in its labels.
        PlayerProfile.Instance.SetStepDone("NotEnoughStaminaShown");
        titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_NOT_ENOUGH_STAMINA_TITLE");
        contentLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_NOT_ENOUGH_STAMINA_DESCRIPTION");
        buttonLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_NOT_ENOUGH_STAMINA_BUTTON");
        refilValue.text = Singleton<GameDataManager>.Instance.TourTicketStaticData.RefillPrice.ToString();
        // The ad button starts disabled with an empty label and is enabled only when all three
        // checks below pass.
        refillForAdButton.interactable = false;
        refillForAdValue.text = string.Empty;
        if (Singleton<AdsManager>.Instance.CheckIfRewardedAdsAvailable(AdsManager.TypeOfRewardedAdvertisement.STAMINA_REFILL)
            && Singleton<AdsManager>.Instance.ConditionsForRewardFulfilled(AdsManager.TypeOfRewardedAdvertisement.STAMINA_REFILL)
            && PlayerProfile.Instance.GetStaminaRefillAdsDisplayedDate() + new TimeSpan(24, 0, 0) < ServerTime.Now)
        {
            refillForAdButton.interactable = true;
            refillForAdValue.text = "+" + Singleton<AdsManager>.Instance.rewardsConfiguration.amountOFReceivedStaminaAfterRefill;
        }
    }

    public override void onConfirm()
    {
        Singleton<SoundManager>.Instance.PlaySound("BUY", false);
        if (Singleton<GameDataManager>.Instance.PlayerStateData.CanAffordBuyingTourTickets())
        {
            Singleton<GameDataManager>.Instance.PlayerStateData.RefillTourTickets();
            Close(null);
        } else
        {
            Close(null);
            OpenNotEnoughGashModal();
        }
        // confirmCallback runs whether the refill happened or the cash modal was opened instead.
        if (confirmCallback != null)
        {
            confirmCallback();
        }
    }

    private void OpenNotEnoughGashModal()
    {
        Close(null);
        // Uses the cash type with the default shop trip, so confirming that modal leads to the
        // shop's cash page.
        NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH);
        ScreenManager.OpenInteractiveElement(NotEnoughCashModal);
    }
}
