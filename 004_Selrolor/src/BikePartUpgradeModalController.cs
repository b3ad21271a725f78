using TMPro;
using UnityEngine;
using UnityEngine.UI;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;

// The bike part upgrade modal: a finished (or sped up) upgrade shows the part before and after, the upgrade's level
// and the rider's bike level and rating before and after; when every upgrade slot is busy it says so instead.
public class BikePartUpgradeModalController : AbstractModalController
{
	public System.Action closeCallback;

	public GameObject UpgradeContent;
	public GameObject SlotsBusyContent;
	public Image OldPartImage;
	public Image NewPartImage;
	public TextMeshProUGUI OldPartLabel;
	public TextMeshProUGUI NewPartLabel;
	public TextMeshProUGUI UpgradeLevelLabel;
	public TextMeshProUGUI CyclistNameLabel;
	public TextMeshProUGUI BikeLevelLabel;
	public TextMeshProUGUI OldValueLabel;
	public TextMeshProUGUI NewValueLabel;

	public void BuildParts(BikePartItem oldPart, BikePartItem newPart, BikeUpgradeItem upgrade, CyclistData cyclist, int oldBikeLevel, int oldValue, int newValue)
	{
		UpgradeContent.SetActive(true);
		SlotsBusyContent.SetActive(false);

		SpriteLoader.LoadSprite(OldPartImage, oldPart.BundleName, oldPart.ImageName);
		SpriteLoader.LoadSprite(NewPartImage, newPart.BundleName, newPart.ImageName);
		OldPartLabel.text = oldPart.ItemName;
		NewPartLabel.text = newPart.ItemName;
		UpgradeLevelLabel.text = upgrade.Level.ToString();
		CyclistNameLabel.text = cyclist.StaticData.Name;
		BikeLevelLabel.text = oldBikeLevel + " > " + (oldBikeLevel + 1);
		OldValueLabel.text = oldValue.ToString();
		NewValueLabel.text = newValue.ToString();
	}

	public void CheckUpgradesSlotsState()
	{
		UpgradeContent.SetActive(false);
		SlotsBusyContent.SetActive(true);
	}

	public override void onConfirm()
	{
		base.Close();
		if (confirmCallback != null)
		{
			confirmCallback();
		}
	}

	public override void Close(UnityEngine.Object param = null)
	{
		if (!opened)
			return;

		base.Close(param);
		if (closeCallback != null)
		{
			closeCallback();
		}
	}
}
