/*
 * Lays out the four reward tiers of a pack event and the player's score against the top tier's
 * threshold. Setup walks the tiers from level 4 down to level 1 so the highest tier already
 * reached is highlighted and every tier below it is greyed out. It also clears the progress bars
 * of unreached tiers above the next target. PackTapped opens the shop purchase modal for the
 * tapped tier's pack.
 */
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
	public class PackEventPacksView : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI pointsLabel;
		
		[SerializeField]
		private PackEventPackView reward1;

		[SerializeField]
		private PackEventPackView reward2;

		[SerializeField]
		private PackEventPackView reward3;

		[SerializeField]
		private PackEventPackView reward4;

		private PackEventStaticData staticData;

		public void Setup(PackEventStaticData _staticData, int currentScore)
		{
			if (_staticData != null)
			{
				staticData = _staticData;
				if (pointsLabel != null)
				{
					// {1} becomes the coloured current score and {2} the level 4 threshold, which
					// is shown as the event's maximum.
					pointsLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_PACK_EVENT_YOUR_POINTS")
						.Replace("{1}", "<color=#E2B503FF>" + currentScore + "</color>")
						.Replace("{2}", staticData.RewardLevel4.PointsNeededToGetReward.ToString());
				}
				
				bool packFound = false;

				// Example with thresholds 100, 200, 300 and 400 and a score of 150. Level 4 fills
				// 0.375 and level 3 fills 0.5, and both bars are then hidden. Level 2 fills 0.75
				// and stays visible because level 1, at 150 or more, is highlighted and sets
				// packFound.
				packFound = SetupPackView(reward4, staticData, staticData.RewardLevel4, currentScore, packFound);
				packFound = SetupPackView(reward3, staticData, staticData.RewardLevel3, currentScore, packFound);
				if (!packFound)
				{
					reward4.HideProgressBar();
				}
				packFound = SetupPackView(reward2, staticData, staticData.RewardLevel2, currentScore, packFound);
				if (!packFound)
				{
					reward3.HideProgressBar();
				}
				packFound = SetupPackView(reward1, staticData, staticData.RewardLevel1, currentScore, packFound);
				if (!packFound)
				{
					reward2.HideProgressBar();
				}
			}
			else
			{
				Debug.LogError("PackEventPacksView::Setup - staticData is null!");
			}
		}

		private bool SetupPackView(PackEventPackView packView,
			PackEventStaticData staticData,
			PackRewardStaticData packRewardStaticData,
			int currentScore,
			bool highlightedPackFoundAlready)
		{
			// Only the first tier met in top-down order is highlighted. The incoming flag doubles
			// as the deactivate argument, so every later, lower tier is greyed.
			bool highlight = !highlightedPackFoundAlready &&
			                 (currentScore >= packRewardStaticData.PointsNeededToGetReward);
			
			packView.Setup(
				ItemDatabase.Instance.GetShopPacksList().Find(p => p.NameLocId.Equals(packRewardStaticData.RewardPackName)),
				packRewardStaticData,
				highlight,
				highlightedPackFoundAlready,
				Mathf.Min(1, Mathf.Max(0, (float)currentScore / (float)packRewardStaticData.PointsNeededToGetReward)));

			// Once set, the flag stays true for the rest of the walk.
			return highlightedPackFoundAlready || highlight;
		}
		
		public void PackTapped(int index)
		{
			if (staticData != null)
			{
				// The index goes straight to GetPackReward; the modal opens only when both the
				// tier and a shop pack with a matching name id exist.
				PackRewardStaticData packRewardStaticData = staticData.GetPackReward(index);
				if (packRewardStaticData != null)
				{
					ShopPackItem packEventRewardPack =
						ItemDatabase.Instance.GetShopPacksList()
							.Find(p => p.NameLocId.Equals(packRewardStaticData.RewardPackName));
					if (packEventRewardPack != null)
					{
						ScreenManager.Instance.BuyShopPackModal.setData(packEventRewardPack, true);
						ScreenManager.Instance.BuyShopPackModal.Open();
					}
				}
			}
		}
	}
}
