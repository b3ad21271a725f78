/*
 * Holds one cyclist's bike: the item label and level of each of five parts, plus at most one
 * pending part upgrade with its grant time, mechanic and price factor. Each level is derived from
 * its label as the label's position in the matching ItemDatabase list plus one. RefreshParams
 * recomputes the levels whenever labels are set. Starting, shortening and claiming an upgrade
 * update these fields and then pass the object to BikeManager.UpdateCyclistBikesData.
 * RemainingTimeInSeconds and SpeedUpPrice derive from the grant time measured against
 * ServerTime.Now.
 */
using System;
using UnityEngine;
using FenvaLin.ResourcesManagement;
using FenvaLin.Player;

namespace Selrolor.FenvaLin
{
	public class BikeUpgradeData
	{
		/// <summary>
		/// These factors are static and shared by every instance; SpeedUpFactorB defaults to 0,
		/// which makes the power term equal 1.
		/// </summary>
		public static float SpeedUpFactorA = 0f;
		public static float SpeedUpFactorB;
		public static float SpeedUpFactorC = 0f;


		private string _CyclistItemLabel;
		private int cyclistId = -1;

		public DateTime DateOfGrantingUpgrade;

		private string _partToBeGranted;

		public int MechanicIndex;

		public string FrameLabel;
		public string HandlebarLabel;
		public string PedalLabel;
		public string ShifterLabel;
		public string WheelLabel;

		public int FrameLevel = 1;
		public int HandlebarLevel = 1;
		public int PedalLevel = 1;
		public int ShifterLevel = 1;
		public int WheelLevel = 1;

		public BikePartType BikePartToBeGranted;
		public float SpeedUpPriceFactor = 1f;

		/// <summary>
		/// Omitted part labels default to the first item of each list.
		/// </summary>
		public BikeUpgradeData (string _cyclistItemLabel, int _mechanicIndex, DateTime _dateOfGrantingUpgrade, float _speedUpPriceFactor = 1f, string _partToBeGranted = null, string _frameLabel = null, string _handlebarLabel = null, string _pedalLabel = null, string _shifterLabel = null, string _wheelLabel = null)
		{
			CyclistItemLabel = _cyclistItemLabel;
			MechanicIndex = _mechanicIndex;
			DateOfGrantingUpgrade = _dateOfGrantingUpgrade;
			PartToBeGranted = _partToBeGranted;
			SpeedUpPriceFactor = _speedUpPriceFactor;

			FrameLabel = (_frameLabel != null ? _frameLabel : ItemDatabase.Instance.I_Frames [0].label);
			HandlebarLabel = (_handlebarLabel != null ? _handlebarLabel : ItemDatabase.Instance.I_Handlebars [0].label);
			PedalLabel = (_pedalLabel != null ? _pedalLabel : ItemDatabase.Instance.I_Pedals [0].label);
			ShifterLabel = (_shifterLabel != null ? _shifterLabel : ItemDatabase.Instance.I_Shifters [0].label);
			WheelLabel = (_wheelLabel != null ? _wheelLabel : ItemDatabase.Instance.I_Wheels [0].label);

			// Passes the original, possibly null arguments, so a defaulted label gets level 1, the
			// same as index 0 plus one.
			RefreshParams (_frameLabel, _handlebarLabel, _pedalLabel, _shifterLabel, _wheelLabel);
		}

		public string CyclistItemLabel
		{
			get
			{
				return _CyclistItemLabel;
			}

			set
			{
				_CyclistItemLabel = value;
				// Keeps the cached cyclist id in step with the label.
				cyclistId = BikeManager.GetCyclistIdFromCyclistItemLabel (_CyclistItemLabel);
			}
		}

		public string PartToBeGranted 
		{
			get
			{
				return _partToBeGranted;
			}

			set 
			{
				_partToBeGranted = value;

				// Setting null clears the pending label but leaves BikePartToBeGranted at its
				// previous value.
				if (_partToBeGranted != null) {
					BikePartToBeGranted = BikeManager.FindBikePartTypeFromLabel (_partToBeGranted);
				}
			}
		}

		public int RemainingTimeInSeconds
		{
			get
			{
				if (PartToBeGranted != null) {
					// Gives the seconds until the grant date by server time, truncated and clamped
					// at 0 once the date has passed.
					return Math.Max ((int)DateOfGrantingUpgrade.Subtract (ServerTime.Now).TotalSeconds, 0);
				} else {
					return 0;
				}
			}
		}

		public int SpeedUpPrice
		{
			get
			{		
				int remainingTimeInSeconds = RemainingTimeInSeconds;

				if (remainingTimeInSeconds == 0) {
					
					return 0;

				} else {
					
					// Example: A = 2, B = 0.5, C = 10, 100 s left and a factor of 1.5 give 2 × 10
					// + 10 = 30, floored to 30, times 1.5 for a price of 45.
					return Mathf.RoundToInt (Mathf.FloorToInt (SpeedUpFactorA * Mathf.Pow (remainingTimeInSeconds, SpeedUpFactorB) + SpeedUpFactorC) * SpeedUpPriceFactor);
				}
			}
		}

		public int GetLevelOfBikePart (BikePartType part)
		{
			switch (part) {
			case BikePartType.FRAME:
				return FrameLevel;
			case BikePartType.HANDLEBAR:
				return HandlebarLevel;
			case BikePartType.PEDAL:
				return PedalLevel;
			case BikePartType.SHIFTER:
				return ShifterLevel;
			case BikePartType.WHEEL:
				return WheelLevel;

			// Unknown part values report level 1.
			default:
				return 1;
			}
		}

		public int GetLevelOfUpgradingBikePart()
		{
			return GetLevelOfBikePart (BikePartToBeGranted);
		}

		public void SetNewBikeUpgrade (BikePartType part, int mechanicIndex, string label, float speedupPriceFactor, DateTime dateOfGrantingUpgrade, Action callback, Action<Exception> errorCallback)
		{			
			MechanicIndex = mechanicIndex;
			DateOfGrantingUpgrade = dateOfGrantingUpgrade;
			PartToBeGranted = label;
			SpeedUpPriceFactor = speedupPriceFactor;

			// Persisted with the last argument true, then the BikeUpgradeStart step is marked in
			// the player profile.
			BikeManager.Instance.UpdateCyclistBikesData (this, callback, errorCallback, true);
			PlayerProfile.Instance.SetStepDone("BikeUpgradeStart");
		}

		private void RefreshParams(string _frameLabel = null, string _handlebarLabel = null, string _pedalLabel = null, string _shifterLabel = null, string _wheelLabel = null)
		{		
			// A label missing from its list gives FindIndex -1 plus one, so level 0.
			FrameLevel = (_frameLabel != null ? ItemDatabase.Instance.I_Frames.FindIndex (i => i.label.Equals (_frameLabel)) + 1 : 1);
			HandlebarLevel = (_handlebarLabel != null ? ItemDatabase.Instance.I_Handlebars.FindIndex (i => i.label.Equals (_handlebarLabel)) + 1 : 1);
			PedalLevel = (_pedalLabel != null ? ItemDatabase.Instance.I_Pedals.FindIndex (i => i.label.Equals (_pedalLabel)) + 1 : 1);
			ShifterLevel = (_shifterLabel != null ? ItemDatabase.Instance.I_Shifters.FindIndex (i => i.label.Equals (_shifterLabel)) + 1 : 1);
			WheelLevel = (_wheelLabel != null ? ItemDatabase.Instance.I_Wheels.FindIndex (i => i.label.Equals (_wheelLabel)) + 1 : 1);
		}

		public void ReduceUpgradeTime(TimeSpan reductionTime, Action callback, Action<Exception> errorCallback, bool save = true)
		{
			// Moves the grant date earlier, which lowers RemainingTimeInSeconds and SpeedUpPrice;
			// the save flag is passed through unchanged.
			DateOfGrantingUpgrade -= reductionTime;
			BikeManager.Instance.UpdateCyclistBikesData (this, callback, errorCallback, save);
		}

		public void ClaimUpgrade(Action callback, Action<Exception> errorCallback)
		{
			switch (BikePartToBeGranted)
			{
			case BikePartType.FRAME:
				FrameLabel = PartToBeGranted;
				break;

			case BikePartType.HANDLEBAR:
				HandlebarLabel = PartToBeGranted;
				break;

			case BikePartType.PEDAL:
				PedalLabel = PartToBeGranted;
				break;

			case BikePartType.SHIFTER:
				ShifterLabel = PartToBeGranted;
				break;

			case BikePartType.WHEEL:
				WheelLabel = PartToBeGranted;
				break;
			}
			// Recomputes all five levels from the labels, so only the claimed part's level
			// changes.
			RefreshParams(FrameLabel, HandlebarLabel, PedalLabel, ShifterLabel, WheelLabel);

			// Clearing the pending state makes RemainingTimeInSeconds and SpeedUpPrice return 0.
			PartToBeGranted = null;
			DateOfGrantingUpgrade = ServerTime.Now;
			MechanicIndex = -1;

			// Here the last argument is false, unlike when an upgrade starts.
			BikeManager.Instance.UpdateCyclistBikesData (this, callback, errorCallback, false);
			PlayerProfile.Instance.SetStepDone("BikeUpgradeFinish");
		}

		public int GetCyclistId()
		{
			// Recomputes a negative cached id lazily when a label is present.
			if (cyclistId < 0 && CyclistItemLabel != null) {
				cyclistId = BikeManager.GetCyclistIdFromCyclistItemLabel (CyclistItemLabel);
			}

			return cyclistId;
		}

		public bool IsUpgradeInQueue()
		{
			BikeUpgradeItem bikeUpgradeItem = BikeManager.Instance.GetBikeUpgradeItemFromUpgradeData (this);

			// True only when more time remains than the upgrade item's UpgradeTime; for example,
			// an UpgradeTime of 3600 with 5000 left gives true. A missing item gives false.
			if (bikeUpgradeItem != null && RemainingTimeInSeconds > bikeUpgradeItem.UpgradeTime) {
				return true;
			} else {
				return false;
			}
		}
	}
}
