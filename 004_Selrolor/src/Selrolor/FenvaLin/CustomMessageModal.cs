/*
 * Fills a modal with one custom message: a localized title and body and, when the message grants
 * any reward, a rewards area showing currency, a stamina refill, one randomized bike part and an
 * optional shop pack matched by its name key. Setup picks the layout and button states. When a
 * pack exists, claiming goes through the claim button, which opens a pack-open modal and only then
 * enables the bottom button. Clicking the bottom button grants the rewards if claiming is allowed,
 * merges them into one item collection for the inventory, refills stamina directly, and finally
 * runs the callback passed to Setup.
 */
using Selrolor.Belvinia.Entities;
using System;
using System.Collections.Generic;
using FenvaLin.Localization;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
	public class CustomMessageModal : AbstractModalController
	{
		private const int SOFT_CURRENCY_MULTIPLIER = 2;

		[SerializeField]
		private TextMeshProUGUI titleText;
		[SerializeField]
		private RectTransform bodyTextContainer;
		[SerializeField]
		private GameObject scrollRectContainer;
		[SerializeField]
		private Button bottomButton;
		[SerializeField]
		private TextMeshProUGUI bottomButtonsText;
		[SerializeField]
		private Button claimButton;
		[SerializeField]
		private GameObject softCurrenctContainer;
		[SerializeField]
		private TextMeshProUGUI softCurrencyReward;
		[SerializeField]
		private GameObject hardCurrencyContainer;
		[SerializeField]
		private TextMeshProUGUI hardCurrencyReward;
		[SerializeField]
		private GameObject bikePartsContainer;
		[SerializeField]
		private Image bikePartsImage;
		[SerializeField]
		private TextMeshProUGUI bikepartsRewardCount;
		[SerializeField]
		private TextMeshProUGUI bikePartsLevel;
		[SerializeField]
		private GameObject staminaRefillContainer;
		[SerializeField]
		private GameObject packContainer;
		[SerializeField]
		private Image packImage;
		[SerializeField]
		private TextMeshProUGUI packName;
		[SerializeField]
		private Sprite claimableButtonSprite;
		[SerializeField]
		private Sprite notClaimableButtonSprite;

		/// <summary>
		/// The default is an empty action, so invoking it before Setup does nothing.
		/// </summary>
		private System.Action OnMessageConfirmClick = () => { };
		private bool possibleToClaim = true;
		private CustomMessageData providedData;
		private BikePartItemReward selectedBikePartItemReward;
		private ShopPackItem providedPack;
		private ShopPackReward rewardToClaimFromPack;
		private RectTransform packContainerRectTransform;

		private PackOpenModalController _PackOpenModal;
		public PackOpenModalController PackOpenModal
		{
			get
			{
				// The modal is fetched lazily and the lookup is retried on later reads while it is
				// still null.
				if (_PackOpenModal == null && ModalManager.Instance != null)
				{
					_PackOpenModal = ModalManager.Instance.GetModal<PackOpenModalController>("PackOpenModal");
				}
				return _PackOpenModal;
			}
		}

		/// <summary>
		/// Must run before each display. It re-registers OnConfirmClick on the bottom button, and
		/// that handler removes itself again when clicked.
		/// </summary>
		public void Setup(CustomMessageData messageData, System.Action onMessageConfirmClickCallback, bool _possibleToClaim = true)
		{
			possibleToClaim = _possibleToClaim;

			//title and text
			providedData = messageData;
			// The pack is resolved first because RewardsInAPack reads providedPack.
			providedPack = SetPack(providedData);
			OnMessageConfirmClick = onMessageConfirmClickCallback;
			titleText.text = LocalizationManager.Instance.GetLocalizedString(messageData.title);
			bodyTextMesh.text = LocalizationManager.Instance.GetLocalizedString(messageData.bodyText);
			if (RewardsInAPack())
			{
				//rewards
				if (providedData.bikeConf > -1 && providedData.bikeCount > 0)
				{
					// selectedBikePartItemReward is assigned only here, while SetupRewards and
					// GiveResultRewards use it whenever bikeCount is positive.
					selectedBikePartItemReward = SetBikePartReward(providedData.bikePartConfig);
				}

				bottomButtonsText.text = LocalizationManager.Instance.GetLocalizedString(possibleToClaim ? "ID_CLAIM" : "ID_BUTTON_CONFIRM");

				SetupRewards();
			}
			else
			{
				bottomButtonsText.text = LocalizationManager.Instance.GetLocalizedString("ID_BUTTON_CONFIRM");
				SetupWithoutRewards();
			}

			//answer: claim or confirm button, claim button
			if (providedPack != null)
			{
				// With a pack, confirming is held back until the pack is opened. Without one, the
				// bottom button is usable at once and the claim button is hidden.
				SetupButtonsForHavingPack();
			}
			else
			{
				//only confirm/ gray button
				claimButton.gameObject.SetActive(false);
				bottomButton.image.sprite = claimableButtonSprite;
				bottomButton.interactable = true;
			}
			// This listener is added on every Setup and removed by OnConfirmClick, so each shown
			// message has one registration.
			bottomButton.onClick.AddListener(OnConfirmClick);
		}

		/// <summary>
		/// Matches shop packs by NameLocId against the message's packNameLockID. Find yields null
		/// when nothing matches, and that null is how the rest of the class tells a message without
		/// a pack.
		/// </summary>
		private ShopPackItem SetPack(CustomMessageData providedData)
		{
			List<ShopPackItem> packsList = ItemDatabase.Instance.GetShopPacksList();
			ShopPackItem packItem = packsList.Find(obj => obj.NameLocId == providedData.packNameLockID);
			return packItem;
		}

		/// <summary>
		/// A pack alone counts as a reward, so a message whose only reward is a pack still gets the
		/// rewards layout.
		/// </summary>
		private bool RewardsInAPack()
		{
			if ((providedData.softCurrency > 0) ||
				(providedData.hardCurrency > 0) ||
				(providedData.bikeCount > 0) ||
				(providedPack != null) ||
				(providedData.staminaRefill))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Rolls bikeCount parts from the config but keeps only the first one. The shown count
		/// comes from bikeCount, not from the size of the list.
		/// </summary>
		private BikePartItemReward SetBikePartReward(BikeRewardsConfigsStaticData bikeParttype)
		{
			List<BikePartItemReward> rewardsList = BikeManager.RandomizeBikePartRewards(bikeParttype, providedData.bikeCount);
			return rewardsList[0];
		}

		/// <summary>
		/// While claiming is allowed, the bottom button starts disabled with the grey sprite and
		/// only the claim button is live, so the pack must be opened before confirming. When
		/// claiming is not allowed the roles swap and the claim button gets no listener.
		/// </summary>
		private void SetupButtonsForHavingPack()
		{
			//claim button, init state
			bottomButton.interactable = !possibleToClaim;
			bottomButton.image.sprite = possibleToClaim ? notClaimableButtonSprite : claimableButtonSprite;

			//confirm button
			claimButton.interactable = possibleToClaim;
			claimButton.image.sprite = possibleToClaim ? claimableButtonSprite : notClaimableButtonSprite;

			claimButton.gameObject.SetActive(true);
			// Clearing the listeners first keeps repeated Setup calls from stacking OpenModal.
			claimButton.onClick.RemoveAllListeners();
			if (possibleToClaim)
			{
				claimButton.onClick.AddListener(OpenModal);
			}
		}

		private void SetupWithoutRewards()
		{
			//expands the message text behind the rewards section
			scrollRectContainer.SetActive(false);
			// With no rewards, the body spans 25% to 85% of the parent's height, compared with 61%
			// to 85% in SetupRewards, where the space below holds the rewards scroll area.
			bodyTextContainer.anchorMin = new Vector2(.1f, .25f);
			bodyTextContainer.anchorMax = new Vector2(.9f, .85f);
		}

		private void SetupRewards()
		{
			//there are some rewards
			scrollRectContainer.SetActive(true);
			bodyTextContainer.anchorMin = new Vector2(.1f, .61f);
			bodyTextContainer.anchorMax = new Vector2(.9f, .85f);

			if (providedData.softCurrency > 0)
			{
				softCurrenctContainer.SetActive(true);
				softCurrencyReward.text = providedData.softCurrency.ToString();
			}
			else
			{
				softCurrenctContainer.SetActive(false);
			}

			if (providedData.hardCurrency > 0)
			{
				hardCurrencyContainer.SetActive(true);
				hardCurrencyReward.text = providedData.hardCurrency.ToString();
			}
			else
			{
				hardCurrencyContainer.SetActive(false);
			}

			if (providedData.staminaRefill)
			{
				staminaRefillContainer.SetActive(true);
			}
			else
			{
				staminaRefillContainer.SetActive(false);
			}

			if (providedData.bikeCount > 0)
			{
				bikePartsContainer.SetActive(true);
				bikepartsRewardCount.text = providedData.bikeCount.ToString();
				SpriteLoader.LoadSprite(bikePartsImage, selectedBikePartItemReward.Item.BundleName, selectedBikePartItemReward.Item.ImageName);
				bikePartsLevel.text = selectedBikePartItemReward.Item.Level.ToString() + " lvl";
			}
			else
			{
				bikePartsContainer.SetActive(false);
			}

			if (providedPack != null)
			{
				packContainer.SetActive(true);
				// The pack's contents are generated once, when the message is displayed. That same
				// ShopPackReward is what OpenModal shows and what GiveResultRewards grants.
				rewardToClaimFromPack = new ShopPackReward(providedPack.GenerateCyclistRewardedSlow(), providedPack.GenerateBikePartsReward(), providedPack.GenerateSoftCurrencyReward(), SOFT_CURRENCY_MULTIPLIER);
				SpriteLoader.LoadSprite(packImage, "iap-packs-gfx", providedPack.NameLocId, false, true);
				packName.text = LocalizationManager.Instance.GetLocalizedString(providedPack.NameLocId);
			}
			else
			{
				packContainer.SetActive(false);
			}
		}

		// ----------- CallBack ---------------------------------------------------------------------------------

		private void OnConfirmClick()
		{
			// When claiming is not allowed, confirming grants nothing and only moves on through
			// the callback.
			if (possibleToClaim)
			{
				GiveResultRewards();
			}

			bottomButton.onClick.RemoveListener(OnConfirmClick);
			// In CustomMessageController this callback shows the next message or finishes the
			// sequence.
			OnMessageConfirmClick();
		}

		private void CloseModal()
		{
			bottomButton.onClick.RemoveAllListeners();
			Close();
		}

		private void GiveResultRewards()
		{
			// All rewards except stamina are gathered into one collection so a single AddItems
			// call grants them.
			ItemsCollection rewardItems = new ItemsCollection();
			//soft
			if (providedData.softCurrency > 0)
			{
				rewardItems.Add("C_SOFT", (uint)providedData.softCurrency);
			}
			if (providedData.bikeCount > 0)
			{
				rewardItems = BikeManager.ParseBikeRewardsToItemsCollection(new List<BikePartItemReward>() { selectedBikePartItemReward }, rewardItems);
			}
			if (providedData.hardCurrency > 0)
			{
				rewardItems.Add("C_HARD", (uint)providedData.hardCurrency);
			}

			ItemsCollection rewardsFromPack = null;
			if (providedPack != null)
			{
				rewardsFromPack = rewardToClaimFromPack.GenerateItemCollection();
			}
			if (rewardsFromPack != null)
			{
				// Pack items are merged by key. A key present in both collections gets the sum, so
				// 100 plus 50 gives 150.
				foreach (KeyValuePair<string, uint> item in rewardsFromPack)
				{
					if (rewardItems.ContainsKey(item.Key))
					{
						rewardItems[item.Key] = rewardItems[item.Key] + item.Value;
					}
					else
					{
						rewardItems.Add(item.Key, item.Value);
					}
				}
			}

			if (rewardItems != null && rewardItems.Count > 0)
			{
				// The flag is cleared before the asynchronous grant and set only in its success
				// callback, which then asks CheckIfAllRewardsWereGiven to save the profile.
				resultRewardExeptStamina = false;
				Singleton<PlayerInventory>.Instance.AddItems(rewardItems, delegate (bool success)
				{
					if (success)
					{
						((ScreenManager.Instance as FENVALINScreenManager).MainScreen as MainScreen).GetDailyRewardsContainer().Setup(null);
						resultRewardExeptStamina = true;
						CheckIfAllRewardsWereGiven();
					}
					else
					{
						Debug.LogError("CustomManagerModal::GiveRewards: giving rewards unknown error!");
					}
				}, delegate (Exception ex)
				{
					Debug.LogError("CustomManagerModal::GiveRewards - giving rewards error: " + ex);
				});
			}
			else
			{
				CheckIfAllRewardsWereGiven();
				resultRewardExeptStamina = true;
			}

			if (providedData.staminaRefill)
			{
				// Stamina is refilled to the configured maximum tickets directly on the profile,
				// without waiting for the item grant.
				Singleton<PlayerProfile>.Instance.PlayerStateData.RefillTourTickets(GameDataManager.Instance.TourTicketStaticData.MaxTickets);
			}
		}

		private bool resultRewardExeptStamina = false;
		/// <summary>
		/// UpdateProfile runs only while resultRewardExeptStamina is true. The UI refresh runs in
		/// every case.
		/// </summary>
		private void CheckIfAllRewardsWereGiven()
		{
			if (resultRewardExeptStamina)
			{
				Singleton<PlayerProfile>.Instance.UpdateProfile(delegate
				{
					// nothing to do
				});
			}
			(ScreenManager.Instance as FENVALINScreenManager).refreshUI();
		}

		/// <summary>
		/// After the pack modal opens, the claim button loses its listener and turns grey, and the
		/// bottom button becomes usable, so the pack can be opened once per Setup.
		/// </summary>
		private void OpenModal()
		{
			PackOpenModal.setData(providedPack.NameLocId, providedPack.RarityId, rewardToClaimFromPack);
			PackOpenModal.Open();
			// update buttons state
			claimButton.onClick.RemoveAllListeners();
			claimButton.image.sprite = notClaimableButtonSprite;
			bottomButton.interactable = true;
			bottomButton.image.sprite = claimableButtonSprite;
		}

		//api for tutorial
		public Vector3 GetPositionOfPack(out float widthOfRectangle)
		{
			Vector3[] worldCorners = new Vector3[4];
			if (packContainerRectTransform == null)
			{
				// The RectTransform is looked up once and cached for later calls.
				packContainerRectTransform = packContainer.GetComponent<RectTransform>();
			}
			 packContainerRectTransform.GetWorldCorners(worldCorners);
			Vector3 totalsum = Vector3.zero;
			float minX = float.MaxValue;
			float maxX = float.MinValue;
			for (int i = 0; i < worldCorners.Length; i++)
			{
				totalsum += worldCorners[i];
				if (worldCorners[i].x < minX)
				{
					minX = worldCorners[i].x;
				}
				if (worldCorners[i].x > maxX)
				{
					maxX = worldCorners[i].x;
				}
			}
			widthOfRectangle = (maxX - minX) / Screen.width;
			return totalsum / worldCorners.Length;
		}
	}
}
