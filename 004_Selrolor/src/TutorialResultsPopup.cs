/*
 * Shows the reward popup at the end of a tutorial match, counts the granted amounts up on screen
 * and advances the tutorial. Setup stores the step, reads that step's soft currency, XP and
 * bike-part amounts (falling back to 500, 5 and 0), picks one random part type and opens the
 * popup. CustomClose starts a coroutine that begins the count-up in Update and sends each grant to
 * the inventory or player data. Each grant's callback sets its saved flag and calls
 * CheckIfAllRewardsWereGiven. That method closes the popup and saves the next tutorial step only
 * once all three flags and animationFinished are true.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Selrolor.ComponentModel;
using Selrolor.FenvaLin;

public class TutorialResultsPopup : AbstractModalController
{
	[SerializeField] private TMPro.TextMeshProUGUI softLabel = null;
	[SerializeField] private TMPro.TextMeshProUGUI softRewardLabel = null;
	[SerializeField] private TMPro.TextMeshProUGUI xpLabel = null;
	[SerializeField] private TMPro.TextMeshProUGUI xpRewardLabel = null;
	[SerializeField] private TMPro.TextMeshProUGUI bikePartsLabel = null;
	[SerializeField] private TMPro.TextMeshProUGUI bikePartsRewardLabel = null;
	[SerializeField] private Image bikePartsRewardIcon = null;
	[SerializeField] private Image bikePartsRewardIcon2 = null;

	[SerializeField] private GameObject softRewardParent = null;
	[SerializeField] private GameObject xpRewardParent = null;
	[SerializeField] private GameObject bikePartsRewardParent = null;
	[SerializeField] private TMPro.TextMeshProUGUI buttonLabel = null;
	[SerializeField] private GameObject button = null;
	[SerializeField] private GameObject loadingIndicator = null;

	/// <summary>
	/// These keys are read from the step's setting data. All three must be present, because
	/// SetupRewards indexes the dictionary with each of them directly.
	/// </summary>
	private const string SOFT_CURRENCY_FIELD_NAME = "soft_c";
	private const string XP_REWARD_FIELD_NAME = "XP";
	private const string BIKE_PARTS_FIELD_NAME = "bike_parts";
    private const float REWARDS_ANIMATION_TIME = 2.2f;

	/// <summary>
	/// The player's totals before the reward, captured in SetupRewards; -1 means SetupRewards has
	/// not run yet.
	/// </summary>
	private int softAmount = -1;
	private int xpAmount = -1;
	private int bikePartsAmount = -1;

	/// <summary>
	/// The amounts to grant for the current step. A value of 0 or less skips that grant, and its
	/// flag is set at once.
	/// </summary>
	private int softAmountToGive = -1;
	private int xpAmountToGive = -1;
	private int bikePartsAmountToGive = -1;

	private bool animateRewards = false;
	private bool animationFinished = false;
	private float animatingRewardsTimer = 0.0f;

	/// <summary>
	/// The part of each reward still shown in the "+N" labels during the count-up; it starts at the
	/// full amount and falls to 0.
	/// </summary>
	private int softAmountStillToAnimate = -1;
	private int xpAmountStillToAnimate = -1;
	private int bikePartsAmountStillToAnimate = -1;

    private bool continueClicked = false;
    private int tutorialStep = 0;
	/// <summary>
	/// Each flag becomes true when its grant has completed or was skipped, and
	/// CheckIfAllRewardsWereGiven waits for all three.
	/// </summary>
	private bool resultRewardSoftSaved = false;
	private bool resultRewardXpSaved = false;
	private bool resultRewardBikeSaved = false;
	private BikePartType bikePartTypeBeingGiven;
    private List<BikePartItemReward> bikePartsToGive = new List<BikePartItemReward>();

	private TutorialController tutorialController
	{
		get
		{
			return (global::ScreenManager.Instance as FENVALINScreenManager).TutorialController;
		}
	}

	protected override void Update()
	{
		// Spins the loading indicator at 200 degrees per second. Using unscaledDeltaTime keeps
		// both the spinner and the count-up moving when Time.timeScale is 0.
		loadingIndicator.transform.localEulerAngles += new Vector3(0.0f, 0.0f, Time.unscaledDeltaTime * 200.0f);

		if (animateRewards == true)
		{
			float theDeltaTime = Time.unscaledDeltaTime;
			animatingRewardsTimer -= theDeltaTime;
			if (animatingRewardsTimer >= 0.0f)
			{
				// Each frame subtracts the share of the full amount that matches this frame's
				// slice of the 2.2 seconds, rounded up so any nonzero reward drops by at least 1.
				// For example, with 500 soft currency and a 0.016 s frame, 500 × 0.00727 ≈ 3.64,
				// so 4 is subtracted.
				float percentageOfTimePassed = Mathf.Max(0.0f, Mathf.Min(1.0f, theDeltaTime / REWARDS_ANIMATION_TIME));
				softAmountStillToAnimate -= Mathf.CeilToInt(softAmountToGive * percentageOfTimePassed);
				xpAmountStillToAnimate -= Mathf.CeilToInt(xpAmountToGive * percentageOfTimePassed);
				bikePartsAmountStillToAnimate -= Mathf.CeilToInt(bikePartsAmountToGive * percentageOfTimePassed);

				// Rounding up can overshoot near the end, so each remainder is clamped to 0. The
				// count-up stops once all three remainders reach 0 or the timer runs below zero.
				if (softAmountStillToAnimate < 0)
					softAmountStillToAnimate = 0;
				if (xpAmountStillToAnimate < 0)
					xpAmountStillToAnimate = 0;
				if (bikePartsAmountStillToAnimate < 0)
					bikePartsAmountStillToAnimate = 0;
				if (softAmountStillToAnimate == 0 && xpAmountStillToAnimate == 0 && bikePartsAmountStillToAnimate == 0)
					animateRewards = false;

				// Each total shows the old amount plus the part already counted, so it ends at old
				// amount + reward when the remainder reaches 0.
				softLabel.text = (softAmount + softAmountToGive - softAmountStillToAnimate).ToString();
				xpLabel.text = (xpAmount + xpAmountToGive - xpAmountStillToAnimate).ToString();
				bikePartsLabel.text = (bikePartsAmount + bikePartsAmountToGive - bikePartsAmountStillToAnimate).ToString();

				softRewardLabel.text = "+" + softAmountStillToAnimate.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_SHOP_SOFT_CURRENCY").ToLower();
				xpRewardLabel.text = "+" + xpAmountStillToAnimate.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_XP_POINTS").ToLower();
				// The _SINGULAR suffix is added to the part-type localisation key only when
				// exactly one part remains.
				bikePartsRewardLabel.text = "+" + bikePartsAmountStillToAnimate.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(bikePartTypeBeingGiven.ToString() + (bikePartsAmountStillToAnimate == 1 ? "_SINGULAR" : string.Empty)).ToLower();
			}
		}
	}

	public void CustomClose()
	{
		// continueClicked stops a second press from starting the grants twice; Setup clears it
		// again.
		if (continueClicked == false)
		{
			continueClicked = true;
				
			Coroutiner.StartCoroutine(StartGivingRewards());
			loadingIndicator.SetActive(true);
			button.SetActive(false);
		}
	}
	
	/// <summary>
	/// Resets the button, spinner, click guard and count-up state from any earlier use, then
	/// computes the rewards before Open so the labels are already filled when the popup appears.
	/// </summary>
	public void Setup(int _tutorialStep)
	{
		tutorialStep = _tutorialStep;
		continueClicked = false;
		loadingIndicator.SetActive(false);
		button.SetActive(true);
		buttonLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_CONTINUE");
		animateRewards = false;

		SetupRewards();
		
		Open(null);
	}
	
	private void SetupRewards()
	{
		Selrolor.Belvinia.Entities.Setting setting = GetCorrectRewardSettings();
		
		// These defaults apply when no setting matches the step; a matching setting replaces all
		// three values.
		softAmountToGive = 500;
		xpAmountToGive = 5;
		bikePartsAmountToGive = 0;

		if (setting != null)
		{
			softAmountToGive = Convert.ToInt32((setting.Content.Data as Dictionary<string, object>)[SOFT_CURRENCY_FIELD_NAME]);
			xpAmountToGive = Convert.ToInt32((setting.Content.Data as Dictionary<string, object>)[XP_REWARD_FIELD_NAME]);
			bikePartsAmountToGive = Convert.ToInt32((setting.Content.Data as Dictionary<string, object>)[BIKE_PARTS_FIELD_NAME]);
		}
		
		//A class randomica eh de 0 a 100, para decidir entre frame, handlebar, pedal, shifter ou wheel
		bikePartTypeBeingGiven = (BikePartType)Mathf.FloorToInt(UnityEngine.Random.Range(0f, 100f) * 0.05f);
		
		//Neste caso esta com uma quantidade apenas
		bikePartsToGive = new List<BikePartItemReward>();
		
		// The part type was drawn above by scaling a 0–100 roll by 0.05 and flooring it; for
		// example, 37.2 gives 1.86, which floors to 1. Only when parts are given is a single
		// reward entry built, for that type's database item at index level − 1, and its sprite
		// loaded into both icons.
		if (bikePartsAmountToGive > 0)
		{
			//Adiciona um lote de itens com mesmo peso
			bikePartsToGive.Add(new Selrolor.FenvaLin.BikePartItemReward(GetListOfBikeParts(bikePartTypeBeingGiven)[GetBikePartLevel() - 1], bikePartsAmountToGive));
			
			//Muda icon do item aleatorio
			global::FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(bikePartsRewardIcon, bikePartsToGive[0].Item.BundleName, bikePartsToGive[0].Item.ImageName, false, false);
			global::FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(bikePartsRewardIcon2, bikePartsToGive[0].Item.BundleName, bikePartsToGive[0].Item.ImageName, false, false);
		}
		
		bikePartsRewardLabel.text = "+" + bikePartsAmountToGive.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(bikePartTypeBeingGiven.ToString() + (bikePartsAmountToGive == 1 ? "_SINGULAR" : string.Empty)).ToLower();
		// The player's current count of that exact item is the starting value for the count-up.
		// With no parts given, it is 0 and the bike-part row is hidden.
		bikePartsAmount = (bikePartsToGive.Count > 0 ? Singleton<global::FenvaLin.Player.PlayerInventory>.Instance.GetAmountOfItemsPlayerHas(bikePartsToGive[0].Item.belviniaItem) : 0);
		bikePartsLabel.text = bikePartsAmount.ToString();
		bikePartsRewardParent.SetActive(bikePartsToGive.Count > 0);
		
		// The soft currency and XP rows are always shown, even when their amount is 0.
		softRewardParent.SetActive(true);
		softRewardLabel.text = "+" + softAmountToGive.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_SHOP_SOFT_CURRENCY").ToLower();
		softAmount = Singleton<global::FenvaLin.Player.PlayerInventory>.Instance.SoftCurrencyAmount;
		softLabel.text = softAmount.ToString();
		
		xpRewardParent.SetActive(true);
		xpRewardLabel.text = "+" + xpAmountToGive.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_XP_POINTS").ToLower();
		xpAmount = Singleton<GameDataManager>.Instance.PlayerStateData.XP;
		xpLabel.text = xpAmount.ToString();
	}
	
	/// <summary>
	/// Maps a part type to its database list; any type other than the first four falls through to
	/// the wheel list.
	/// </summary>
	private List<global::FenvaLin.ResourcesManagement.BikePartItem> GetListOfBikeParts(BikePartType bikePartTypeBeingGiven)
	{
		if (bikePartTypeBeingGiven == BikePartType.FRAME)
		{
			return Singleton<global::FenvaLin.ResourcesManagement.ItemDatabase>.Instance.I_Frames;
		}
		else if (bikePartTypeBeingGiven == BikePartType.HANDLEBAR)
		{
			return Singleton<global::FenvaLin.ResourcesManagement.ItemDatabase>.Instance.I_Handlebars;
		}
		else if (bikePartTypeBeingGiven == BikePartType.PEDAL)
		{
			return Singleton<global::FenvaLin.ResourcesManagement.ItemDatabase>.Instance.I_Pedals;
		}
		else if (bikePartTypeBeingGiven == BikePartType.SHIFTER)
		{
			return Singleton<global::FenvaLin.ResourcesManagement.ItemDatabase>.Instance.I_Shifters;
		}
		else
		{
			return Singleton<global::FenvaLin.ResourcesManagement.ItemDatabase>.Instance.I_Wheels;
		}
	}
	
	private int GetBikePartLevel()
	{
		return Selrolor.FenvaLin.BikePartsRewardGenerator.GetBikePartLevel();
	}
	
	/// <summary>
	/// Returns the tutorial's reward setting for this step, or null so SetupRewards uses its
	/// defaults. The list needs more than three entries because index 3 is the highest one read,
	/// and the BREAK_I and OUTGAME_I result steps share entry 0.
	/// </summary>
	private Selrolor.Belvinia.Entities.Setting GetCorrectRewardSettings()
	{
		if (tutorialController != null && tutorialController.tutorialRewards != null && tutorialController.tutorialRewards.Count > 3)
		{
			switch ((GlobalTutorialStep) (tutorialStep))
			{
			case GlobalTutorialStep.BREAK_I_RESULT_SCREEN: 
			case GlobalTutorialStep.OUTGAME_I_RESULT_SCREEN: 
				return tutorialController.tutorialRewards[0];
			case GlobalTutorialStep.OUTGAME_II_RESULT_SCREEN:
				return tutorialController.tutorialRewards[1];
			case GlobalTutorialStep.OUTGAME_III_RESULT_SCREEN: 
				return tutorialController.tutorialRewards[2];
			case GlobalTutorialStep.OUTGAME_IV_RESULT_SCREEN: 
				return tutorialController.tutorialRewards[3];
			default: 
				return null;
			}
		}
		
		return null;
	}
	
	private IEnumerator StartGivingRewards()
	{
		// The count-up starts only when something is granted. animationFinished is set true first,
		// so when nothing is granted, the check at the end of GiveResultRewards finds every flag
		// true and closes the popup at once.
		if (softAmountToGive > 0 || xpAmountToGive > 0 || bikePartsAmountToGive > 0)
		{
			animateRewards = true;
			softAmountStillToAnimate = softAmountToGive;
			xpAmountStillToAnimate = xpAmountToGive;
			bikePartsAmountStillToAnimate = bikePartsAmountToGive;
			animatingRewardsTimer = REWARDS_ANIMATION_TIME;
		}

		animationFinished = true;

		GiveResultRewards();

		if (softAmountToGive > 0 || xpAmountToGive > 0 || bikePartsAmountToGive > 0)
		{
			// When something is granted, closing waits until the 2.2-second count-up has elapsed.
			// The check after the wait covers grants whose callbacks all arrived during it.
			animationFinished = false;
			yield return new WaitForSeconds(REWARDS_ANIMATION_TIME);
			animationFinished = true;

			CheckIfAllRewardsWereGiven();
		}
		
		yield return null;
	}
	
	private void CheckIfAllRewardsWereGiven()
	{
		if (resultRewardSoftSaved == true &&
		    resultRewardXpSaved == true &&
		    resultRewardBikeSaved == true &&
			animationFinished == true)
		{
			FENVALINScreenManager fenvalinScreenManager = ScreenManager as FENVALINScreenManager;
			fenvalinScreenManager.refreshUI();
			
			// Saves tutorialStep + 1 as the new step. After step 12, it also asks for a team name
			// before the popup closes.
			Singleton<global::FenvaLin.Player.PlayerProfile>.Instance.SetTutorialStep(tutorialStep + 1, true);

			if (tutorialStep > 12)
			{
				(global::ScreenManager.Instance as FENVALINScreenManager).SelectTeamName();
			}

			Close(null);
		}
	}

	private void GiveResultRewards()
	{
		if (softAmountToGive > 0)
		{
			// Each saved flag is cleared before its request and set again by that request's
			// callback.
			resultRewardSoftSaved = false;
			
			int tempSoftAmount = softAmountToGive;
			Singleton<global::FenvaLin.Player.PlayerInventory>.Instance.AddCurrencies(softAmountToGive, 0, delegate(bool success)
            {
                SoftRewardGranted(success);
            }, null, null);
		
			// The analytics resource name is the literal with its underscore removed, giving
			// CSOFT.
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "C_SOFT".Replace("_", string.Empty), tempSoftAmount, "Reward", "Tutorial");
		}
		else
		{
			resultRewardSoftSaved = true;
		}
		
		if (xpAmountToGive > 0)
		{
			resultRewardXpSaved = false;
			
			int tempXPAmount = xpAmountToGive;
			Singleton<GameDataManager>.Instance.PlayerStateData.GrantXP(xpAmountToGive, delegate() {
				XPGranted();
			}, true);

			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, XP_REWARD_FIELD_NAME, tempXPAmount, "Reward", "Tutorial");
		}
		else
		{
			resultRewardXpSaved = true;
		}
		
		if (bikePartsAmountToGive > 0 &&
		    bikePartsToGive.Count > 0)
		{
			resultRewardBikeSaved = false;
			// The failure callback below also marks the parts as given, so an error is logged but
			// still lets the popup close.
			Singleton<global::FenvaLin.Player.PlayerInventory>.Instance.AddItems(BikeManager.ParseBikeRewardsToItemsCollection(bikePartsToGive),
			                                                      delegate(bool bikeRewardsSuccess) {
				BikePartsGiven();
				
				//This must log every kind of item with every level that was given, for instance, 
				//we can give at the same moment 2 frames level 12 and 1 wheel level 16 and log each one of them
				for (int i = 0; i < bikePartsToGive.Count; i++)
				{
					// Logs one design event per reward entry with the player's new count at that
					// type and level. For example, frame parts at level 12 produce an event named
					// BikeParts:Quantity:FRAME12.
					int level = bikePartsToGive[i].Item.Level;
					
					//Now we have to check the amount of every item we have to log it
					int inventoryCurrentValueWithLevel = Singleton<global::FenvaLin.Player.PlayerInventory>.Instance.GetAmountOfBikeParts(bikePartsToGive[i].Item.Type, level);
					
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeParts:Quantity:" + bikePartsToGive[i].Item.Type.ToString() + level.ToString(), inventoryCurrentValueWithLevel);
				}
			},
			                                                      delegate(Exception ex) {
				BikePartsGiven();
				Debug.LogError("ResultsPopup::GiveResultRewards - giving bike parts error: " + ex.ToString());
			},
			                                                      Helpers.GenerateIdempotencyId());
		}
		else
		{
			resultRewardBikeSaved = true;
		}
		
		// This check closes the popup when every grant was skipped or every callback has already
		// run; otherwise the last callback to arrive triggers the close.
		CheckIfAllRewardsWereGiven();
	}
	
	private void SoftRewardGranted(bool success)
	{
		// The flag is set whatever success reports, and completion is then rechecked.
		resultRewardSoftSaved = true;
		
		CheckIfAllRewardsWereGiven();
	}
	
	private void XPGranted()
	{
		resultRewardXpSaved = true;
		
		CheckIfAllRewardsWereGiven();
	}
	
	private void BikePartsGiven()
	{
		resultRewardBikeSaved = true;
		
		CheckIfAllRewardsWereGiven();
	}
}
