/*
 * Confirms a purchase. SetPriceAndBuyFunction shows the price and stores both the price and the
 * buy action. onConfirm runs the action when the player can afford it; otherwise it closes and
 * opens the not-enough-cash modal.
 */
using Selrolor.Belvinia.Entities;
using Selrolor.Resources;
using FenvaLin.Core.Logging;
using FenvaLin.Localization;
using FenvaLin.Player;
using FenvaLin.Shop;
using TMPro;
using UI.ModalWindows;
using UnityEngine;
using UnityEngine.UI;

public class StandardPurchaseModalController : AbstractModalController {
    public TextMeshProUGUI textField;

    private NotEnoughCashModalController _NotEnoughCashModal;
    private NotEnoughCashModalController NotEnoughCashModal {
        get {
            // Looked up by name on first use and then cached; it stays null while no ModalManager
            // exists.
            if (this._NotEnoughCashModal == null && ModalManager.Instance != null) {
                this._NotEnoughCashModal = ModalManager.Instance.GetModal<NotEnoughCashModalController>("NotEnoughCashModal");
            }
            return this._NotEnoughCashModal;
        }
    }

    private Price purchasePrice;
    private System.Action buyMethod;
    public TextMeshProUGUI ValueLabel;

    public GameObject MoneyIco;
    public GameObject CoinIco;

    public override void onConfirm() {
        if (PlayerInventory.Instance.HasEnoughResourcesForPrice(this.purchasePrice)) {
            if (this.buyMethod != null) {
                Singleton<SoundManager>.Instance.PlaySound("BUY");
                this.buyMethod();
                // Cleared after use so that a second confirm cannot buy again.
                this.buyMethod = null;
            }
            this.Close();
        }
        else {
            this.Close();
            OpenNotEnoughCashModal();
        }

        // Runs in both branches, whether or not the purchase happened.
        if (this.confirmCallback != null) {
            this.confirmCallback();
        }
    }

    void OpenNotEnoughCashModal() {
        this.Close ();
        this.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH);
        this.ScreenManager.OpenInteractiveElement(this.NotEnoughCashModal);
    }

    public void SetPriceAndBuyFunction(Price price, System.Action _buyMethod) {
        string priceValue = string.Empty;
        // Soft currency wins if the price holds both keys; with neither key, the label is empty
        // and the icons keep their state. For example, C_HARD 50 shows MoneyIco and 50.
        if (price.ContainsKey("C_SOFT")) {
            this.MoneyIco.SetActive(false);
            this.CoinIco.SetActive(true);
            priceValue = price["C_SOFT"].ToString();
        }
        else if (price.ContainsKey("C_HARD")) {
            this.MoneyIco.SetActive(true);
            this.CoinIco.SetActive(false);
            priceValue = price["C_HARD"].ToString();
        }

        this.ValueLabel.text = priceValue;

		this.textField.text = LocalizationManager.Instance.GetLocalizedString("ID_BUY_THIS");

        purchasePrice = price;
        buyMethod = _buyMethod;
    }

}
