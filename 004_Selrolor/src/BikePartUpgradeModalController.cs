using System;
using FenvaLin.Localization;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using Selrolor.FenvaLin;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Shows a finished bike upgrade (the part before and after, the bike's level and the rider's overall), or, when every
// upgrade slot is busy, how many are in use and the next slot to unlock
public class BikePartUpgradeModalController : AbstractModalController
{
	public Action closeCallback;

	[SerializeField]
	private GameObject partsParent;
	[SerializeField]
	private Image previousPartImage;
	[SerializeField]
	private Image nextPartImage;
	[SerializeField]
	private TextMeshProUGUI partNameLabel;
	[SerializeField]
	private TextMeshProUGUI partLevelLabel;
	[SerializeField]
	private TextMeshProUGUI cyclistNameLabel;
	[SerializeField]
	private TextMeshProUGUI bikeLevelLabel;
	[SerializeField]
	private TextMeshProUGUI overallLabel;

	[SerializeField]
	private GameObject slotsParent;
	[SerializeField]
	private TextMeshProUGUI slotsLabel;
	[SerializeField]
	private GameObject unlockSlotParent;
	[SerializeField]
	private TextMeshProUGUI unlockSlotPriceLabel;
	[SerializeField]
	private Button unlockSlotButton;

	private BikeSlotStaticData slotToUnlock;

	public void BuildParts(BikePartItem previousPart, BikePartItem nextPart, BikeUpgradeItem upgrade, CyclistData cyclist, int oldBikeLevel, int oldValue, int newValue)
	{
		partsParent.SetActive(true);
		slotsParent.SetActive(false);

		SpriteLoader.LoadSprite(previousPartImage, previousPart.BundleName, previousPart.ImageName);
		SpriteLoader.LoadSprite(nextPartImage, nextPart.BundleName, nextPart.ImageName);
		partNameLabel.text = nextPart.Name;
		partLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LEVEL") + " " + upgrade.Level + "/" + GameDataManager.Instance.BikeStaticData.GetMaximumLevel(nextPart.Type);
		cyclistNameLabel.text = cyclist.StaticData.Name;
		bikeLevelLabel.text = oldBikeLevel + " > " + (oldBikeLevel + 1);
		overallLabel.text = oldValue + " > " + newValue;
	}

	public void CheckUpgradesSlotsState()
	{
		partsParent.SetActive(false);
		slotsParent.SetActive(true);

		int unlockedSlots = PlayerInventory.Instance.GetLastUnlockedBikeUpgradeSlotIndex() + 1;
		slotsLabel.text = BikeManager.Instance.GetOngoingUpgrades().Count + "/" + unlockedSlots;

		slotToUnlock = PlayerInventory.Instance.GetNextBikeSlotToUnlock();
		unlockSlotParent.SetActive(slotToUnlock != null);
		if (slotToUnlock != null)
		{
			unlockSlotPriceLabel.text = slotToUnlock.GetPrintableUnlockPrice();
			unlockSlotButton.onClick.RemoveAllListeners();
			unlockSlotButton.onClick.AddListener(UnlockSlotClicked);
		}
	}

	private void UnlockSlotClicked()
	{
		if (!PlayerInventory.Instance.HasEnoughResourcesForPrice(slotToUnlock.GetUnlockPrice()))
		{
			Close();
			ScreenManager.Instance.NotEnoughCashModal.SetModalType(slotToUnlock.ShouldDisplayCurrencyIconAsCash() ? NotEnoughCashModalController.CashModalType.CASH : NotEnoughCashModalController.CashModalType.COIN, true);
			ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
			return;
		}
		BikeManager.Instance.BuyNewBikeSlot(slotToUnlock.Number, () => Close());
	}

	public override void Close(UnityEngine.Object param = null)
	{
		if (!opened)
		{
			return;
		}
		base.Close(param);
		if (closeCallback != null)
		{
			closeCallback();
		}
	}
}
