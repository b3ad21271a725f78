/*
 * Runs a main-hub button that alternates between the daily-rewards panel and promotion offers,
 * tracked by currentPromotionId: -1 for daily rewards, 0 for the wheel-of-fortune token pack, a
 * positive promotion id otherwise. Every exchangeContentTime seconds SetNewContent picks the next
 * entry in the order daily rewards, token pack, ongoing promotions by ascending id, then daily
 * rewards again, and a change plays the Flip animation before SetContent fills title, price,
 * countdown target and cyclist or bike-parts details. Update also redraws the countdown each
 * unscaled second, and clicking the promotion panel buys the shown offer and forces a rotation.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using FenvaLin.Localization;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement.Loading;

namespace Selrolor.FenvaLin
{
    public class MainHubPromotionsAndDailyRewardButton : MonoBehaviour
    {
        [SerializeField]
        private GameObject dailyRewardsContainer;

        [SerializeField]
        private GameObject promotionContainer;

		[SerializeField]
		[Range(1.0f, 100.0f)]
		private float exchangeContentTime;

		[SerializeField]
		private GameObject woFPromotionParent;

		[SerializeField]
		private GameObject cyclistPromotionParent;

		[SerializeField]
		private GameObject bikePartsPromotionParent;

		[SerializeField]
		private TextMeshProUGUI promotionNameLabel;

		[SerializeField]
		private TextMeshProUGUI promotionTimerLabel;

		[SerializeField]
		private Text promotionPriceLabel;

		[SerializeField]
		private TextMeshProUGUI promotionPriceIngameCurrencyLabel;

		[SerializeField]
		private Image promotionPriceIconImage;

		[SerializeField]
		private Sprite coinSprite;

		[SerializeField]
		private Sprite cashSprite;

		[SerializeField]
		private TextMeshProUGUI promotionCyclistNameLabel;

		[SerializeField]
		private TextMeshProUGUI promotionCyclistLevelLabel;

		[SerializeField]
		private TextMeshProUGUI promotionCyclistSpecialityLabel;

		[SerializeField]
		private Image cyclistRarityImageLeft;

		[SerializeField]
		private Image cyclistRarityImageRight;

		[SerializeField]
		private Image cyclistSpecialityImage;

		[SerializeField]
		private Sprite goldSprite;

		[SerializeField]
		private Sprite silverSprite;

		[SerializeField]
		private Sprite bronzeSprite;

		[SerializeField]
		private Sprite sprinterIcon;

		[SerializeField]
		private Sprite climberIcon;

		[SerializeField]
		private Sprite roulerIcon;

		[SerializeField]
		private Sprite baroudeurIcon;

		[SerializeField]
		private Image cyclistPortraitImage;

		[SerializeField]
		private GameObject woFImageContainer;

		[SerializeField]
		private TextMeshProUGUI promotionDescriptionLabel;

		[SerializeField]
		private GameObject bikePartsPromotionItemsParent;

		/// <summary>
		/// Slots filled one per distinct bike-part level by SetupSpecialBikeParts; levels beyond
		/// the slot count are not shown.
		/// </summary>
		[SerializeField]
		private List<BikePartRewardViewWithLevel> bikePartElements;

		[SerializeField]
		private GameObject topBikePartsLine;

		[SerializeField]
		private GameObject bottomBikePartsLine;

        private Animator animatorComponent;

        private float exchangeContentTimer;

		/// <summary>
		/// Starts at -1, the daily-rewards code, so the first rotation considers the token pack and
		/// then the promotions.
		/// </summary>
		private int currentPromotionId = -1;
		/// <summary>
		/// Target moment of the countdown; SetContent sets it to the token pack date or the
		/// promotion end time and leaves it unchanged when daily rewards are shown.
		/// </summary>
		private DateTime dateTimeToUpdateTimer;

		/// <summary>
		/// Seconds until the next countdown redraw, driven by unscaled time so it keeps ticking
		/// when Time.timeScale changes.
		/// </summary>
		private float updateTimerTimer;

        private void Awake()
        {
            // The listener sits on the promotion panel, which is inactive while daily rewards are
            // shown, so clicks reach ClickedPromotion only when an offer is visible.
            promotionContainer.GetComponent<Button>().onClick.AddListener(ClickedPromotion);
            animatorComponent = gameObject.GetComponent<Animator>();
            // The first rotation waits a full interval.
            exchangeContentTimer = exchangeContentTime;
        }

        private void Update()
        {
            exchangeContentTimer -= Time.deltaTime;
            if (exchangeContentTimer <= 0f)
            {
                // Adding the interval keeps the cadence when a frame overshoots; after
                // ClickedPromotion sets the timer to 0, this fires on the next frame.
                exchangeContentTimer += exchangeContentTime;
                SetNewContent();
            }

			updateTimerTimer -= Time.unscaledDeltaTime;
			if (updateTimerTimer <= 0f)
			{
				// Adds one second rather than resetting, so redraws stay about a second apart even
				// after a long frame.
				updateTimerTimer++;

				TimeSpan timeleft = this.dateTimeToUpdateTimer.Subtract(ServerTime.Now);
				// Once the target has passed, or before any target is set (the default DateTime
				// lies far in the past), the label shows zeros.
				if(timeleft >= TimeSpan.Zero)
				{
					this.promotionTimerLabel.text = Helpers.GetTimeLeftString(timeleft);
				}
				else
				{
					this.promotionTimerLabel.text = "00:00:00";
				}
			}
        }

        private void SetNewContent()
        {
            // Defaults to -1, so any branch that finds nothing falls back to daily rewards.
            int promotionId = -1;
            //If no promo was being displayed
            if (currentPromotionId == -1)
            {
				// The token pack gets slot 0 only right after daily rewards, and only when the
				// shop reports it should be displayed.
				if(MoraleItemsShop.ShouldDisplayWoFTokenPackPromotion())
				{
					promotionId = 0;
				}
				else
				{
	                promotionId = GetFirstPromotionAvailable();
				}
            }
            else if (currentPromotionId == 0)
            {
                promotionId = GetFirstPromotionAvailable();    
            }
            else //If another promo was being displayed, get next one. If there is none, show daily rewards
            {
                List<PromotionData> promotions = Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions.FindAll(p => p.PromotionStillOngoing());
                if (promotions != null && promotions.Count > 0)
                {
                    //Get promotions in order by id
                    promotions = promotions.OrderBy(p => p.PromotionId).ToList();

                    //Get the first one with an Id higher than the actual one, if it doesnt exist it means the current was the last one.
                    for (int i = 0; i < promotions.Count; i++)
                    {
                        // Trace: with ongoing promotions 3 and 7, showing 3 picks 7; showing 7
                        // finds nothing higher and leaves -1, returning to daily rewards. A
                        // promotion that ended while shown still leads to the next higher id.
                        if (promotions[i].PromotionId > currentPromotionId)
                        {
                            promotionId = promotions[i].PromotionId;
                            break;
                        }
                    }
                }
            }

            // When the choice equals what is shown, such as daily rewards with no token pack and
            // no ongoing promotion, nothing flips.
            if (currentPromotionId != promotionId)
            {
                animatorComponent.Play("Flip");
                StartCoroutine(ExchangeContent(promotionId));
            }
        }

        /// <summary>
        /// Returns the lowest id among ongoing promotions, or -1 when none is ongoing.
        /// </summary>
        private int GetFirstPromotionAvailable()
        {
            List<PromotionData> promotions = Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions.FindAll(p => p.PromotionStillOngoing());
            if (promotions != null && promotions.Count > 0)
            {
                //Get promotions in order by id
                promotions = promotions.OrderBy(p => p.PromotionId).ToList();

                return promotions[0].PromotionId;
            }
            else
            {
                return -1;
            }
        }

        private IEnumerator ExchangeContent(int promotionId)
        {
            yield return new WaitForSeconds(0.25f);
			// Zeroing the countdown timer makes the next Update redraw the label against the new
			// target at once.
			this.updateTimerTimer = 0;
			this.SetContent(promotionId);
            yield return null;
        }

        private bool TournamentAvailable(TournamentType type)
        {
            return Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiEventsData.ContainsKey(type) && Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiEventsData[type] != null;
        }

        private bool IsPackEventAvailable()
        {
            return Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentPackEventData != null;
        }

        private void SetContent(int promotionId)
        {
			this.currentPromotionId = promotionId;
			//-1 = Daily reward is being offered
			//0 = wof pack pack is being offered
			//> 0 = Other promotions
			if (this.currentPromotionId == -1)
			{
				this.dailyRewardsContainer.SetActive(true);
				this.promotionContainer.SetActive(false);
				
			}
			else if (this.currentPromotionId == 0)
			{
				this.dailyRewardsContainer.SetActive(false);
				this.promotionContainer.SetActive(true);
				promotionDescriptionLabel.gameObject.SetActive(true);
				woFImageContainer.gameObject.SetActive(true);

				this.promotionNameLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_WOF_TOKEN_PACK_SPECIAL_OFFER_TITLE");
				this.dateTimeToUpdateTimer = PlayerProfile.Instance.GetLastWoFPromotionDate();
				this.promotionDescriptionLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_WOF_TOKEN_PACK_DESCRIPTION");
				// Passing 0 as the in-game price makes SetupPrice show the real-money price string
				// from the wheel-of-fortune screen.
				SetupPrice(0, null, ((ScreenManager.Instance as FENVALINScreenManager).WheelOfFortuneScreen as WheelOfFortuneScreen).GetTokenPackIAPPriceString());
				
				this.woFPromotionParent.SetActive(true);
				this.cyclistPromotionParent.SetActive(false);
				this.bikePartsPromotionParent.SetActive(false);	
				woFImageContainer.gameObject.SetActive(true);
			}
			else
			{
				this.dailyRewardsContainer.SetActive(false);
				this.promotionContainer.SetActive(true);

				this.woFPromotionParent.gameObject.SetActive(false);
				this.cyclistPromotionParent.SetActive(false);
				this.bikePartsPromotionParent.SetActive(false);
				
				PromotionData promotionData = Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions.Find(p => p.PromotionId == this.currentPromotionId);
				
				// The promotion is looked up by PromotionId; its static data supplies the title,
				// price and amounts.
				this.promotionNameLabel.text = LocalizationManager.Instance.GetLocalizedString(promotionData.StaticData.TitleLocalizationId);
				this.dateTimeToUpdateTimer = promotionData.PromotionEndTime;
				// SetupPrice shows the in-game price when PriceQuantity is positive, otherwise the
				// real-money price.
				SetupPrice(promotionData.StaticData.PriceQuantity, promotionData.StaticData.PriceItemType, promotionData.GetRealMoneyPrice());
				
				// A matching cyclist in the static list makes this a cyclist offer, otherwise bike
				// parts are shown if there are any; with neither, only title, price and countdown
				// appear, since all three detail parents were hidden above.
				CyclistStaticData cyclistData =  Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == promotionData.CyclistIdDataToGive);
				
				this.promotionDescriptionLabel.gameObject.SetActive(false);
				woFImageContainer.gameObject.SetActive(false);
				if(cyclistData != null)
				{
					this.cyclistPromotionParent.gameObject.SetActive(true);
					this.bikePartsPromotionItemsParent.gameObject.SetActive(false);
								
					SpriteLoader.LoadSprite(cyclistPortraitImage, "portraits-gfx", cyclistData.Portrait);
					this.promotionCyclistNameLabel.text = cyclistData.Name;
					// The level text is the localized ID_LEVEL word, a space, then
					// CyclistTrainingData converted to a string.
					this.promotionCyclistLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LEVEL") + " " + promotionData.CyclistTrainingData.ToString();
					// Types not listed leave the label and icon of the previously shown cyclist.
					switch (cyclistData.Type)
					{
						case CyclistType.SPRINTER:
							this.promotionCyclistSpecialityLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_SPRINTER");
							this.cyclistSpecialityImage.sprite = this.sprinterIcon;
							break;
						case CyclistType.BAROUDEUR:
							this.promotionCyclistSpecialityLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BAROUDEUR");
							this.cyclistSpecialityImage.sprite = this.baroudeurIcon;
							break;
						case CyclistType.ROULEUR:
							this.promotionCyclistSpecialityLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_ROULEUR");
							this.cyclistSpecialityImage.sprite = this.roulerIcon;
							break;
						case CyclistType.CLIMBER:
							this.promotionCyclistSpecialityLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_CLIMBER");
							this.cyclistSpecialityImage.sprite = this.climberIcon;
							break;
					}
					// GOLD and SILVER get their own rarity sprites; every other league level shows
					// bronze.
					if (cyclistData.LeagueLevel == LeagueCategory.GOLD)
					{
						cyclistRarityImageLeft.sprite = goldSprite;
						cyclistRarityImageRight.sprite = goldSprite;
					}
					else if (cyclistData.LeagueLevel == LeagueCategory.SILVER)
					{
						cyclistRarityImageLeft.sprite = silverSprite;
						cyclistRarityImageRight.sprite = silverSprite;
					}
					else
					{
						cyclistRarityImageLeft.sprite = bronzeSprite;
						cyclistRarityImageRight.sprite = bronzeSprite;
					}
					
				}
				else if(promotionData.BikePartsSpecialData != null && promotionData.BikePartsSpecialData.Count > 0)
				{
					this.bikePartsPromotionParent.gameObject.SetActive(true);
					this.bikePartsPromotionItemsParent.gameObject.SetActive(true);
					// BikePartsAmountToGive only gates the display; the quantities shown come from
					// BikePartsSpecialData.
					SetupSpecialBikeParts(promotionData.StaticData.BikePartsAmountToGive, promotionData.BikePartsSpecialData);
				}
			}
        }

		private void SetupPrice(int ingameCurrencyPrice, string ingameCurrencyPriceType, string realMoneyPriceText)
		{
			// A positive in-game price shows the amount with the coin icon for C_SOFT or the cash
			// icon for any other type; zero or a negative price shows the real-money text instead.
			if(ingameCurrencyPrice > 0)
			{
				this.promotionPriceIngameCurrencyLabel.gameObject.SetActive(true);
				this.promotionPriceIconImage.gameObject.SetActive(true);
				this.promotionPriceLabel.gameObject.SetActive(false);
				
				this.promotionPriceIngameCurrencyLabel.text = ingameCurrencyPrice.ToString();
				this.promotionPriceIconImage.sprite = (ingameCurrencyPriceType.Equals("C_SOFT")) ? this.coinSprite : this.cashSprite;
			}
			else
			{
				this.promotionPriceIngameCurrencyLabel.gameObject.SetActive(false);
				this.promotionPriceIconImage.gameObject.SetActive(false);
				this.promotionPriceLabel.gameObject.SetActive(true);
				
				this.promotionPriceLabel.text = realMoneyPriceText;
			}
		}

		private int SetupSpecialBikeParts(int amountToGive, List<BikePartItemReward> bikePartsList)
		{
			int totalAmountOfBikeParts = 0;
			if(amountToGive > 0 && bikePartsList != null && bikePartsList.Count > 0)
			{
				// Groups parts by level and sums quantities: levels 3 (2), 5 (1) and 3 (4) give
				// {3: 6, 5: 1} and fill two slots.
				Dictionary<int, int> levelsDictionary = new Dictionary<int, int>();
				for(int i=0; i < bikePartsList.Count; i++)
				{
					if(levelsDictionary.ContainsKey(bikePartsList[i].Item.Level))
					{
						levelsDictionary[bikePartsList[i].Item.Level] += bikePartsList[i].Quantity;
					}
					else
					{
						levelsDictionary.Add(bikePartsList[i].Item.Level, bikePartsList[i].Quantity);
					}
				}
				this.topBikePartsLine.SetActive(true);
				// The second row appears only with more than four distinct levels.
				this.bottomBikePartsLine.SetActive(levelsDictionary.Count > 4);

				// Every slot is hidden first so none from an earlier promotion stays visible.
				for(int i=0; i < this.bikePartElements.Count; i++)
					this.bikePartElements[i].SetActive(false);

				int j = 0;

				foreach(KeyValuePair<int, int> entry in levelsDictionary)
				{
					// Levels beyond the number of slots are skipped and not counted in the total.
					if(this.bikePartElements.Count > j)
					{
						// Each slot shows a FRAME part with its level and summed quantity.
						this.bikePartElements[j].SetData(BikePartType.FRAME, entry.Key, entry.Value, true, true);
						totalAmountOfBikeParts += entry.Value;
						j++;
					}
				}
			}
			// Returns 0 when nothing qualifies; in that case the slots and row lines keep their
			// previous state.
			return totalAmountOfBikeParts;
		}

        private void ClickedPromotion()
        {
			if(this.currentPromotionId > 0)
			{
				// Finds the promotion whose StaticData.Id equals the shown id; when none matches,
				// nothing is bought.
				PromotionData promotionData = Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions.Find(p => p.StaticData.Id == this.currentPromotionId);
				if (promotionData != null)
					promotionData.PurchaseConfirmed(null, false, false, true);
			}
			else if(this.currentPromotionId == 0)
			{
				((ScreenManager.Instance as FENVALINScreenManager).WheelOfFortuneScreen as WheelOfFortuneScreen).PurchaseTokenPack(null);
			}

            // Resetting the rotation timer makes the next Update pick new content straight away,
            // whatever was clicked.
            exchangeContentTimer = 0f;
        }
    }
}
