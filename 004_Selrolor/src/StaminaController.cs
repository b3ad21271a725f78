/*
 * Shows tour tickets as "current/max", the time until the next ticket, and a refill progress bar.
 * Update refreshes this once per second, and MainHUD.RefreshCurrency also calls
 * UpdateStaminaCounter directly. Localized texts are fetched once in Start and kept in static
 * fields.
 */
using M2H.Utils;
using Selrolor.FenvaLin.Analytics;
using Selrolor.FenvaLin.GameResources;
using FenvaLin.Localization;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using FenvaLin.Core.Synchronization.Events;
using FenvaLin.LeaderboardDisplayPreparation;
using ModestTree;
using Selrolor.Belvinia.Request;
using Selrolor.Belvinia.Services;
using Selrolor.FenvaLin.Network;
using Selrolor.FenvaLin.Promotions;
using FenvaLin.Monetary;
using Selrolor.FenvaLin;
using Selrolor.Common;
using Zenject;
using Facebook.Unity;
using Selrolor.Belvinia.Entities;
using Persistence;
using Selrolor.Authentication;
using VoxelBusters.CoreLibrary;
using Selrolor.Resources.Networking;
using Persistence.Entities;
using FenvaLin.Core.Time;
using FenvaLin.Prototype;
using Selrolor.FenvaLin.Competition.Rewarding;
using Selrolor.Belvinia.Entities.Requests;
using Selrolor.FenvaLin.Competition.CompetitionData;
using Selrolor.FenvaLin.EnergySystem;

public class StaminaController : MonoBehaviour{    
	/// <summary>
	/// Seconds until the next refresh. It starts at 0, so the first Update refreshes at once.
	/// </summary>
	float timer;
	
	[SerializeField] TextMeshProUGUI labelCounter;
	[SerializeField] TextMeshProUGUI labelTimer;
    
	[SerializeField] Image progressBarImage;
	
	/// <summary>
	/// These stay empty until Start runs, so a refresh before then shows no prefix or "full" text.
	/// </summary>
	private static string ID_FULL_STRING = string.Empty;
	private static string ID_LEAGUE_GROUP_TOP_REWARDS_TIMER_STRING_WITH_PLUS1 = string.Empty;

void Start(){
		ID_FULL_STRING = LocalizationManager.Instance.GetLocalizedString("ID_FULL");
		ID_LEAGUE_GROUP_TOP_REWARDS_TIMER_STRING_WITH_PLUS1 = "+1 "+LocalizationManager.Instance.GetLocalizedString("ID_LEAGUE_GROUP_TOP_REWARDS_TIMER")+" ";
	}

	void Update(){
		timer -= Time.deltaTime;
		if (timer <= 0){
			// The timer resets to 1 rather than adding 1, so after a long frame missed seconds are
			// not caught up with several refreshes.
			timer = 1;
			UpdateStaminaCounter();
		}
	}

	public void UpdateStaminaCounter(){
		Controller.Instance.InitCheck();
		var currentTickets = Singleton<PlayerProfile>.Instance.PlayerStateData.TourTickets;
		var maxTickets = Singleton<GameDataManager>.Instance.TourTicketStaticData.MaxTickets;

		// For example, 3 tickets with a maximum of 5 shows "3/5".
		labelCounter.text = currentTickets + "/" + maxTickets;

		// When full, the label shows only the localized "full" text. Otherwise it shows "+1 ", the
		// timer label, a space, and the time left.
		if (Singleton<PlayerProfile>.Instance.PlayerStateData.IsTickesFull())
			labelTimer.text = ID_FULL_STRING;
		else labelTimer.text = ID_LEAGUE_GROUP_TOP_REWARDS_TIMER_STRING_WITH_PLUS1 + Singleton<PlayerProfile>.Instance.PlayerStateData.GetTimeLeftForNextTourTicket();

		// The refill percentage becomes the bar's right anchor, and zeroing anchoredPosition
		// removes any offset from the anchors.
		progressBarImage.rectTransform.anchorMax = new Vector2(Singleton<PlayerProfile>.Instance.PlayerStateData.GetTicketsRefillTimePercentage(), 1);
		progressBarImage.rectTransform.anchoredPosition = new Vector2(0, 0);

	}
}
