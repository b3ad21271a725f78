/*
 * Drives one training slot in the UI, showing one of three panels chosen by slotState: a cyclist
 * card, an add panel, or a reach-level panel with an optional hard-currency unlock. Awake creates
 * the card. Update then polls currentTrainingState every frame to run the card timer, refresh the
 * speed-up price and finish the training once time runs out. Speed-up, benefit collection and
 * unlock requests go through TrainingManager or PlayerInventory with success and error callbacks.
 * While a request is pending, startThinking shows a loader and hides the buttons until
 * stopThinking. build fills the slot with a cyclist, and reset turns a NORMAL slot back into ADD.
 */
using System;
using TMPro;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using UnityEngine;
using UnityEngine.UI;

public class TrainingSlot : MonoBehaviour
{
	public enum TrainingSlotState
	{
		NORMAL,
		ADD,
		REACH
	}

	/// <summary>
	/// Read by updateState to pick the visible panel; reset changes NORMAL to ADD but leaves REACH
	/// and ADD alone.
	/// </summary>
	public TrainingSlotState slotState;

	public RectTransform panelCard;

	public RectTransform panelAdd;

	public RectTransform panelReach;

	public RectTransform cardContainer;

	public CyclistStaticData cyclistModel;

	public Button addButton;

	public Button reachButton;

	public Button trainingButton;

	public Button speedUpButton;

	public Button benefitsButton;

	public Button unlockWithHardCurrencyButton;

	private CyclistCardView card;

	public GameObject cardPrefab;

	public TextMeshProUGUI hardCurrency;

	public TextMeshProUGUI reachLabel;

	public TextMeshProUGUI unlockWithHardCurrencyLabel;

	/// <summary>
	/// Passed to TrainingManager calls and compared with the owned training slot count to decide
	/// whether the unlock-now option appears.
	/// </summary>
	public int id;

	public bool inTraining;

	public bool inTrainingComplete;

	private int hardCurrencyTrainingSlotUnlockCost;

	private int levelToReachToUnlock;

	private NotEnoughCashModalController _NotEnoughCashModal;

	private FENVALINScreenManager _FENVALINScreenManager;

	/// <summary>
	/// Cached after the first access; the explicit cast throws if ScreenManager.Instance is another
	/// ScreenManager type.
	/// </summary>
	private FENVALINScreenManager FENVALINScreenManager
	{
		get
		{
			if (_FENVALINScreenManager == null)
			{
				_FENVALINScreenManager = (FENVALINScreenManager)ScreenManager.Instance;
			}
			return _FENVALINScreenManager;
		}
	}

	/// <summary>
	/// Stays null, and is looked up again on the next access, while ModalManager.Instance is null.
	/// </summary>
	private NotEnoughCashModalController NotEnoughCashModal
	{
		get
		{
			if (_NotEnoughCashModal == null && ModalManager.Instance != null)
			{
				_NotEnoughCashModal = ModalManager.Instance.GetModal<NotEnoughCashModalController>("NotEnoughCashModal");
			}
			return _NotEnoughCashModal;
		}
	}

	internal bool thinking;

	internal TrainingState currentTrainingState;

	/// <summary>
	/// Makes Update call finishTraining only once per training; reset clears it.
	/// </summary>
	private bool isFinished;

	public GameObject loader;

	public GameObject addButtonView;

	public GameObject buttonsContainer;

	internal Action speedCallback;

	internal Action seeBenefitsCallback;

	internal Action finishTrainingCallback;

	public bool TutorialActive;

	private bool speedUpClick;

	private void Awake()
	{
		loader.SetActive(false);
		// SetParent with worldPositionStays false keeps the prefab's local layout, and the 0..1
		// anchors stretch the card over the container.
		GameObject cardObject = UnityEngine.Object.Instantiate(cardPrefab, Vector3.zero, Quaternion.identity);
		cardObject.transform.SetParent(cardContainer.transform, false);
		card = cardObject.GetComponent<CyclistCardView>();
		card.actionButton.onClick.AddListener(delegate
		{
			CardTapped();
		});
		RectTransform cardRect = cardObject.GetComponent<RectTransform>();
		cardRect.anchorMin = new Vector2(0f, 0f);
		cardRect.anchorMax = new Vector2(1f, 1f);
	}

	private void Update()
	{
		if (currentTrainingState != null)
		{
			// Zero or negative remaining time ends the training, but only while isFinished is
			// still false.
			if (currentTrainingState.RemainingTimeInSeconds <= 0 && !isFinished)
			{
				finishTraining();
			}
			card.updateTimer(currentTrainingState.RemainingTimeInSeconds);
			// The price label refreshes only when the remaining seconds are a multiple of ten, for
			// example at 120 or 110 but not at 115.
			if (currentTrainingState.RemainingTimeInSeconds % 10 == 0)
			{
				hardCurrency.text = currentTrainingState.CurrentSpeedUpPrice.ToString();
			}
		}
	}

	internal void setReachLevel(int level, InventoryItem trainingSlot, bool possibleToUnlockNow)
	{
		levelToReachToUnlock = level;
		hardCurrencyTrainingSlotUnlockCost = trainingSlot.GetHardCurrencyPrice();
		unlockWithHardCurrencyLabel.text = hardCurrencyTrainingSlotUnlockCost.ToString();
		UpdateUnlockText(possibleToUnlockNow);
	}

	/// <summary>
	/// Builds "reach at level N" from localized words, adding "or" and "unlock now" on separate
	/// lines when showUnlockNow is true.
	/// </summary>
	private void UpdateUnlockText(bool showUnlockNow)
	{
		reachLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_REACH_AT") + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_LEVEL") + " " + levelToReachToUnlock;
		if (showUnlockNow)
		{
			reachLabel.text += "\n" + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_OR") + "\n" + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_UNLOCK_NOW");
		}
	}

	/// <summary>
	/// Success path for finish and speed-up requests: removes the loader, returns the slot to ADD
	/// and refreshes the top UI.
	/// </summary>
	private void finalizeWork()
	{
		stopThinking();
		reset();
		(ScreenManager.Instance as FENVALINScreenManager).topUI.refresh();
	}

	internal void clear()
	{
		stopThinking();
		reset();
	}

	/// <summary>
	/// The cyclist id is captured before the request. On success it is looked up again in the
	/// static data list and queued for a training popup before the slot resets.
	/// </summary>
	private void saveBenefits()
	{
		startThinking();
		int cyclistId = card.cyclistModel.StaticData.CyclistId;
		Singleton<TrainingManager>.Instance.FinishTraining(cyclistId, delegate
		{
			CyclistStaticData cyclistStaticData = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find((CyclistStaticData c) => c.CyclistId == cyclistId);
			CyclistData cyclistData = new CyclistData(cyclistStaticData, null);
			Singleton<TrainingManager>.Instance.TrainingPopupsQueue.Add(cyclistData);
			finalizeWork();
		}, speedUpCallbackError, true, id);
	}

	/// <summary>
	/// Unlike saveBenefits, the slot resets before the server answers and only then shows the
	/// loader.
	/// </summary>
	private void saveSpeedUpBenefits()
	{
		Singleton<TrainingManager>.Instance.FinishTraining(card.cyclistModel.StaticData.CyclistId, finalizeWork, speedUpCallbackError, true, id);
		reset();
		startThinking();
	}

	public void SeeBenefits()
	{
		Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
		// seeBenefitsCallback must be assigned, because it is invoked without a null check.
		seeBenefitsCallback();
		saveBenefits();
	}

	/// <summary>
	/// Returns the centre as the average of the four world corners. The out width is a fraction of
	/// the screen width: x from 100 to 400 on a 1000-pixel screen gives 0.3. It is 0 when the
	/// rectangle reaches or crosses either screen edge.
	/// </summary>
	public Vector3 GetSlotPosition(out float widthOfRectangle)
	{
		Vector3[] corners = new Vector3[4];
		panelCard.GetWorldCorners(corners);
		Vector3 toReturn = Vector3.zero;
		float minWidth = float.MaxValue;
		float maxWidth = float.MinValue;
		for (int i = 0; i < corners.Length; i++)
		{
			toReturn += corners[i];
			if (corners[i].x < minWidth)
			{
				minWidth = corners[i].x;
			}
			if (corners[i].x > maxWidth)
			{
				maxWidth = corners[i].x;
			}
		}
		widthOfRectangle = ((!(maxWidth < Screen.width) || !(minWidth > 0f)) ? 0f : ((maxWidth - minWidth) / Screen.width));
		return toReturn / corners.Length;
	}

	private void finishTraining()
	{
		card.trainingCompleteState();
		isFinished = true;
		speedUpButton.gameObject.SetActive(false);
		benefitsButton.gameObject.SetActive(true);
		speedUpClick = false;
		// finishTrainingCallback must be assigned, because it is invoked without a null check.
		finishTrainingCallback();
		(ScreenManager.Instance as FENVALINScreenManager).topUI.refresh();
	}

	/// <summary>
	/// Makes the same button swap as finishTraining, but does not set isFinished or invoke
	/// finishTrainingCallback.
	/// </summary>
	private void speedUpCallback()
	{
		stopThinking();
		speedUpButton.gameObject.SetActive(false);
		benefitsButton.gameObject.SetActive(true);
		card.trainingCompleteState();
		FENVALINScreenManager.refreshUI();
	}

	internal void startThinking()
	{
		thinking = true;
		loader.SetActive(true);
		addButtonView.SetActive(false);
		buttonsContainer.SetActive(false);
		if (card != null)
		{
			card.startThinking();
		}
	}

	internal void stopThinking()
	{
		thinking = false;
		loader.SetActive(false);
		addButtonView.SetActive(true);
		buttonsContainer.SetActive(true);
		if (card != null)
		{
			card.stopThinking();
		}
	}

	/// <summary>
	/// Calls updateState so the panels match slotState again after a failed request.
	/// </summary>
	private void speedUpCallbackError(Exception exception)
	{
		stopThinking();
		updateState();
		UnityEngine.Debug.LogError("[Training Slot] speed up error");
	}

	public void SpeedUp()
	{
		Singleton<SoundManager>.Instance.PlaySound("TRAINING_SPEEDUP");
		speedUpClick = true;
		// In the tutorial, the training finishes locally, and the cost check and request below
		// still run.
		if (TutorialActive)
		{
			finishTraining();
		}
		if (!Singleton<TrainingManager>.Instance.CanSpeedUpCyclist(card.cyclistModel.StaticData))
		{
			NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH);
			FENVALINScreenManager.OpenInteractiveElement(NotEnoughCashModal);
		}
		else
		{
			startThinking();
			if (card != null)
			{
				// On success, finalizeWork first resets the slot to ADD, then speedUpCallback
				// swaps the buttons and the cyclist is queued for the speed-up popup.
				Singleton<TrainingManager>.Instance.SpeedUpTraining(card.cyclistModel.StaticData.CyclistId, delegate
				{
					finalizeWork();
					speedUpCallback();
					Singleton<TrainingManager>.Instance.TrainingPopupsQueueFromSpeedUp.Add(card.cyclistModel);
				}, speedUpCallbackError, id);
			}
			else
			{
				speedUpCallback();
			}
		}
		// Runs right away in every branch, before any server answer.
		FENVALINScreenManager.refreshUI();
	}

	public void updateState()
	{
		panelCard.gameObject.SetActive(false);
		panelAdd.gameObject.SetActive(false);
		panelReach.gameObject.SetActive(false);
		unlockWithHardCurrencyButton.gameObject.SetActive(false);
		if (slotState == TrainingSlotState.NORMAL)
		{
			panelCard.gameObject.SetActive(true);
		}
		else if (slotState == TrainingSlotState.ADD)
		{
			panelAdd.gameObject.SetActive(true);
		}
		else if (slotState == TrainingSlotState.REACH)
		{
			panelReach.gameObject.SetActive(true);
			// With three slots owned, only the slot whose id is 3 offers the hard-currency unlock.
			bool showUnlockNow = id == Singleton<PlayerInventory>.Instance.GetTrainingSlotsNumber();
			unlockWithHardCurrencyButton.gameObject.SetActive(showUnlockNow);
			UpdateUnlockText(showUnlockNow);
		}
		if (card != null)
		{
			card.update();
		}
	}

	internal void SetHardCurrency(int value)
	{
		hardCurrency.text = value.ToString();
	}

	public void reset()
	{
		isFinished = false;
		currentTrainingState = null;
		if (slotState == TrainingSlotState.NORMAL)
		{
			slotState = TrainingSlotState.ADD;
		}
		inTraining = false;
		inTrainingComplete = false;
		updateState();
	}

	/// <summary>
	/// updateState shows the card panel first; stopThinking then re-enables the buttons, so that
	/// speed-up shows and benefits hides.
	/// </summary>
	public void build(CyclistData cyclistData)
	{
		slotState = TrainingSlotState.NORMAL;
		updateState();
		inTraining = true;
		stopThinking();
		benefitsButton.gameObject.SetActive(false);
		speedUpButton.gameObject.SetActive(true);
		if (card != null)
		{
			card.isAbleToTraining = false;
			card.training = inTraining;
			card.buildCard(cyclistData, true);
		}
		FENVALINScreenManager.refreshUI();
	}

	public void UnlockWithHardCurrencyClick()
	{
		// Hidden first so repeated taps cannot send a second purchase; it stays hidden after a
		// failure until updateState runs.
		unlockWithHardCurrencyButton.gameObject.SetActive(false);
		// The cost comes from setReachLevel, so that must be called before this click.
		if (Singleton<PlayerInventory>.Instance.HardCurrencyAmount >= hardCurrencyTrainingSlotUnlockCost)
		{
			Helpers.ShowWaitingPopup(true);
			Singleton<PlayerInventory>.Instance.UpgradeTrainingSlots(delegate
			{
				slotState = TrainingSlotState.ADD;
				updateState();
				FENVALINScreenManager.refreshUI();
				Singleton<TrainingManager>.Instance.ShouldRefreshUI = true;
				// The currency name is "C_HARD" with its underscores removed.
				GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), hardCurrencyTrainingSlotUnlockCost, "TrainingSlot", "TrainingSlotBought");
				// A second sink event is logged only when the IAP manager's recent-purchase check
				// returns true.
				if (Singleton<FenvaLin.Shop.IAPManager>.Instance.LastIAPMade30MinsAgoIngame())
				{
					GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), hardCurrencyTrainingSlotUnlockCost, "AfterIAP", "TrainingSlot");
				}
				Helpers.ShowWaitingPopup(false);
			}, delegate(Exception ex)
			{
				UnityEngine.Debug.LogError(ex.ToString());
				Helpers.ShowWaitingPopup(false);
			});
		}
		else
		{
			// Uses ScreenManager.Instance's own modal here instead of the cached
			// NotEnoughCashModal property.
			ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH);
			ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
		}
	}

	private void CardTapped()
	{
		// Taps do nothing unless the slot holds a cyclist.
		if (slotState == TrainingSlotState.REACH || slotState == TrainingSlotState.ADD)
		{
			return;
		}
		if (slotState == TrainingSlotState.NORMAL)
		{
			if (benefitsButton.gameObject.activeSelf)
			{
				SeeBenefits();
			}
			else if (speedUpButton.gameObject.activeSelf && currentTrainingState.RemainingTimeInSeconds > 2)
			{
				SpeedUp();
			}
		}
	}
}
