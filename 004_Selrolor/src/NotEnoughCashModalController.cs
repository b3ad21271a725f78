/*
 * Modal shown when the player lacks cash, coins or bike parts. SetModalType picks the localized
 * title, text and button label for that currency and decides whether confirming leads to the shop.
 * onConfirm then switches to the shop screen at the place matching the currency.
 */
using FenvaLin.Localization;
using TMPro;
using UnityEngine;

public class NotEnoughCashModalController : AbstractModalController
{
    public enum CashModalType { CASH, COIN, BIKE_PARTS }

    public ShopScreen shopScreen;
    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI buttonLabel;
    public TextMeshProUGUI contentLabel;

    private CashModalType modalType;
    
    /// <summary>
    /// Reset to true after every confirm, so a caller that does not want the shop trip must pass
    /// false on each SetModalType call.
    /// </summary>
    private bool goToShopAfterConfirm = true;

    public override void Start()
    {
        base.Start();
    }

    public void SetModalType(CashModalType type, bool _goToShopAfterConfirm = true)
    {
        goToShopAfterConfirm = _goToShopAfterConfirm;
        modalType = type;
        // A value outside the three cases leaves the labels as they were.
        switch (type)
        {
            case CashModalType.CASH:
                titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_NOT_CASH");
                contentLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_CASH_NEEDED");
                buttonLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_GET_MORE_CASH");
                break;
            case CashModalType.COIN:
                titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_NOT_COINS");
                contentLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_COINS_NEEDED");
                buttonLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_GET_MORE_COINS");
                break;
            case CashModalType.BIKE_PARTS:
                titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_NOT_ENOUGH_BIKE_PARTS_TITLE");
                contentLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_NOT_ENOUGH_BIKE_PARTS_DESCRIPTION");
                buttonLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_NOT_ENOUGH_BIKE_PARTS_BUTTON");
                break;
            default: break;
        }
    }

    public override void onConfirm()
    {
        base.onConfirm();

        // The base confirm runs first, then the shop screen is entered with directEnter off. Cash
        // opens page 1 of the shop's page view, while coins and bike parts instead set the starter
        // content id on the shop screen held by the screen manager.
        if (goToShopAfterConfirm)
        {
            shopScreen.directEnter = false;
            shopScreen.screenManager.Change(shopScreen);
            if(modalType == CashModalType.CASH)
            {
                shopScreen.pageView.GoTo(1);
            } else
            {
                ((FENVALINScreenManager)ScreenManager.Instance).ShopScreen.OverrideStarterContentId = 3;
            }
        }
        
        goToShopAfterConfirm = true;
    }
}
