/*
 * Decides when to offer a spin-token pack promotion after the player leaves the wheel screen. Init
 * runs once: it stores the price text and spin count for the modal, requests server settings that
 * may change the offer length and repeat interval, and subscribes to screen-leave events. Each
 * time the wheel screen is left, the handler checks timing and the player's tokens. When the check
 * passes, it saves the promotion end time, sets up the promotion modal and logs an analytics
 * event.
 */
using GameAnalyticsSDK;
using Selrolor.Belvinia.Entities;
using System;
using System.Collections.Generic;
using FenvaLin.Player;

namespace Selrolor.FenvaLin
{
    public class WoFPromotionHandler
	{
		private const string WOF_SETTINGS_NAME = "WoF_TokenPackSettings";

		private bool initialized;
		/// <summary>
		/// Values in hours, used until OnWoFPromotionSettingsReceived overwrites them from the
		/// offer_length and repeat_after keys.
		/// </summary>
		private int promotionLengthHours = 47;
		private int repeatPromotionAfterHours = 119;
		private int spinsAmount = 10;
		private string priceLocalizedString = "4.99$";

		public void Init(string _priceLocalizedString, int _spinsAmount)
		{
			if (!initialized)
			{
				priceLocalizedString = _priceLocalizedString;
				spinsAmount = _spinsAmount;
				BelviniaManager.Instance.GetSettingsByName(WOF_SETTINGS_NAME, OnWoFPromotionSettingsReceived, null);
				ScreenManager.Instance.SubscribeToScreenLeave(ScreenLeaveDetected, false);
				initialized = true;
			}
		}

		private void ScreenLeaveDetected(AbstractScreen screen)
		{
			if (screen != null && screen.Equals(((FENVALINScreenManager)ScreenManager.Instance).WheelOfFortuneScreen))
			{
				PromotionTriggerCheck();
			}
		}

		private void OnWoFPromotionSettingsReceived(IList<Setting> settings)
		{
			if (settings != null && settings.Count > 0)
			{
				foreach (Setting setting in settings)
				{
					if (setting.Label.Equals(WOF_SETTINGS_NAME) && setting != null && setting.Content != null && setting.Content.Data != null)
					{
						var data = setting.Content.Data as Dictionary<string, object>;
						foreach(KeyValuePair<string, object> kvp in data)
						{
							if(kvp.Key.Equals("offer_length"))
							{
								promotionLengthHours = Convert.ToInt32(kvp.Value);
							}
							else if (kvp.Key.Equals("repeat_after"))
							{
								repeatPromotionAfterHours = Convert.ToInt32(kvp.Value);
							}
						}
					}
				}
			}
		}

		private void PromotionTriggerCheck()
		{
			DateTime dateOfLastPromotion = PlayerProfile.Instance.GetLastWoFPromotionDate();
			// The saved date is the end of the previous offer, so the repeat counts from that end.
			// Example: with the defaults, an offer shown at hour 0 ends at hour 47, and the next
			// one becomes possible only after hour 166.
			bool rightDateTimeDifference = dateOfLastPromotion < ServerTime.Now - new TimeSpan(repeatPromotionAfterHours, 0, 0);

			// No promotion while the player holds any spin token, or within six hours after a
			// token was last used.
			if(WoFSpinTokenHandler.GetAmountOfSpinTokens() > 0 || (PlayerProfile.Instance.GetDateOfLastWoFTokenUsed() + new TimeSpan(6, 0, 0)) > ServerTime.Now)
			{
				rightDateTimeDifference = false;
			}

			if (rightDateTimeDifference)
			{
				DateTime newDateTime = ServerTime.Now + new TimeSpan(promotionLengthHours, 0, 0);
				PlayerProfile.Instance.SetLastWoFPromotionDate(newDateTime);
				ScreenManager.Instance.WheelOfFortunePromotionModal.Setup(priceLocalizedString, spinsAmount, newDateTime);
				GameAnalytics.NewDesignEvent("WoF:IAP:TokenPackPromotionShown");
				((FENVALINScreenManager)ScreenManager.Instance).topUI.ShowShopNotificationIfNeeded(false);
			}
		}
	}
}
