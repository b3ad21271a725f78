/*
 * Computes a bike's four stat totals by summing per-part upgrade influences from ItemDatabase. The
 * levels come either from a level array set on the object or from the levels BikeManager holds for
 * the cyclist label. The constructor and AssignDifferentLevels both lead into RecalculateParams,
 * which zeroes the totals and rebuilds them; the totals are not refreshed on their own when stored
 * levels change elsewhere. GetCurrentLevel, GetOverallUpgradesLevel and AreAllUpgradesDone read
 * levels through the same override-or-manager choice.
 */
using System;
using Selrolor.FenvaLin;
using FenvaLin.ResourcesManagement;

public class BikeData
{
	/// <summary>
	/// These totals are filled only by RecalculateParams and stay 0 when ItemDatabase or its frame
	/// list is missing.
	/// </summary>
	public int FlatEffect { get;  private set; }
	public int MountainEffect { get;  private set; }
	public int FinishingEffect { get;  private set; }
	public int AerodynamicsEffect { get;  private set; }

	private string cyclistLabel;
	/// <summary>
	/// When non-null this array wins over BikeManager data; RecalculateParams reads index 0 as
	/// frame, 1 as handlebar, 2 as pedal, 3 as shifter and 4 as wheel.
	/// </summary>
	private int[] overridenBikeUpgradeLevels;

	public BikeData (string _cyclistLabel = null, bool setEmptyBike = false)
	{
		cyclistLabel = _cyclistLabel;

		// An empty bike gets an override of level 1 in all five slots, so it never consults
		// BikeManager, even when a label is given.
		if (setEmptyBike) {
			AssignDifferentLevels(new int[]{1, 1, 1, 1, 1});
		} else {
			RecalculateParams();
		}
	}
		
	public int GetCurrentLevel(BikePartType part)
	{
		if(overridenBikeUpgradeLevels != null) {
			int partNo = (int)part;
			// Part values outside the override array's bounds fall back to level 1, as does a
			// cyclist with no upgrade data in the branch below.
			if (partNo >= 0 && partNo < overridenBikeUpgradeLevels.Length) {
				return overridenBikeUpgradeLevels [partNo];
			} else {
				return 1;
			}
		} else {
			BikeUpgradeData bikeData = BikeManager.Instance.GetCyclistBikeUpgradeData (cyclistLabel); 

			if (bikeData != null) {
				return bikeData.GetLevelOfBikePart (part);

			} else {
				return 1;
			}
		}
	}

	public void RecalculateParams()
	{	
		FlatEffect=0;
		MountainEffect=0;
		FinishingEffect=0;
		AerodynamicsEffect=0;

		if(ItemDatabase.Instance!=null && ItemDatabase.Instance.I_Frames!=null)

		{
			// With no override and no label the array stays all zeros, so every loop below runs
			// zero times and all four totals remain 0.
			int[] currentUpgradesLevels = overridenBikeUpgradeLevels;
			if (currentUpgradesLevels == null) 
			{
				currentUpgradesLevels = new int[5];
				if (cyclistLabel != null) 
				{
					BikeUpgradeData bikeData = BikeManager.Instance.GetCyclistBikeUpgradeData (cyclistLabel); 
					currentUpgradesLevels [0] = bikeData.FrameLevel;
					currentUpgradesLevels [1] = bikeData.HandlebarLevel;
					currentUpgradesLevels [2] = bikeData.PedalLevel;
					currentUpgradesLevels [3] = bikeData.ShifterLevel;
					currentUpgradesLevels [4] = bikeData.WheelLevel;
				}
			}


			// Level n adds the first n upgrade entries, capped at the item count; for example,
			// frame level 3 with five frames adds entries 0, 1 and 2.
			for(int i=0; i<currentUpgradesLevels[0] && i<ItemDatabase.Instance.I_Frames.Count; ++i)
			{				
				FlatEffect+=(ItemDatabase.Instance.I_Frames_UpgradesDone[i].FlatEffectInfluence);
				MountainEffect+=(ItemDatabase.Instance.I_Frames_UpgradesDone[i].MountainEffectInfluence);
				FinishingEffect+=(ItemDatabase.Instance.I_Frames_UpgradesDone[i].FinishingEffectInfluence);
				AerodynamicsEffect+=(ItemDatabase.Instance.I_Frames_UpgradesDone[i].AerodynamicsEffectInfluence);					
			}      

			for(int i=0; i<currentUpgradesLevels[1] && i<ItemDatabase.Instance.I_Handlebars.Count; ++i)
			{				
				FlatEffect+=(ItemDatabase.Instance.I_Handlebars_UpgradesDone[i].FlatEffectInfluence);                        
				MountainEffect+=(ItemDatabase.Instance.I_Handlebars_UpgradesDone[i].MountainEffectInfluence);
				FinishingEffect+=(ItemDatabase.Instance.I_Handlebars_UpgradesDone[i].FinishingEffectInfluence);
				AerodynamicsEffect+=(ItemDatabase.Instance.I_Handlebars_UpgradesDone[i].AerodynamicsEffectInfluence);					
			}     

			for(int i=0; i<currentUpgradesLevels[2] && i<ItemDatabase.Instance.I_Pedals.Count; ++i)
			{				
				FlatEffect+=(ItemDatabase.Instance.I_Pedals_UpgradesDone[i].FlatEffectInfluence);                       
				MountainEffect+=(ItemDatabase.Instance.I_Pedals_UpgradesDone[i].MountainEffectInfluence);
				FinishingEffect+=(ItemDatabase.Instance.I_Pedals_UpgradesDone[i].FinishingEffectInfluence);
				AerodynamicsEffect+=(ItemDatabase.Instance.I_Pedals_UpgradesDone[i].AerodynamicsEffectInfluence);					
			}     

			for(int i=0; i<currentUpgradesLevels[3] && i<ItemDatabase.Instance.I_Shifters.Count; ++i)
			{				
				FlatEffect+=(ItemDatabase.Instance.I_Shifters_UpgradesDone[i].FlatEffectInfluence);                       
				MountainEffect+=(ItemDatabase.Instance.I_Shifters_UpgradesDone[i].MountainEffectInfluence);
				FinishingEffect+=(ItemDatabase.Instance.I_Shifters_UpgradesDone[i].FinishingEffectInfluence);
				AerodynamicsEffect+=(ItemDatabase.Instance.I_Shifters_UpgradesDone[i].AerodynamicsEffectInfluence);					
			}     

			for(int i=0; i<currentUpgradesLevels[4] && i<ItemDatabase.Instance.I_Wheels.Count; ++i)
			{				
				FlatEffect+=(ItemDatabase.Instance.I_Wheels_UpgradesDone[i].FlatEffectInfluence);                
				MountainEffect+=(ItemDatabase.Instance.I_Wheels_UpgradesDone[i].MountainEffectInfluence);
				FinishingEffect+=(ItemDatabase.Instance.I_Wheels_UpgradesDone[i].FinishingEffectInfluence);
				AerodynamicsEffect+=(ItemDatabase.Instance.I_Wheels_UpgradesDone[i].AerodynamicsEffectInfluence);					
			}      
		}        
	}

	public int GetOverallUpgradesLevel()
	{
		int overallUpgradeLevel = 0;

		foreach (BikePartType partType in Enum.GetValues(typeof(BikePartType)))
		{
			overallUpgradeLevel += GetCurrentLevel (partType);
		}

		// Sums the level of every BikePartType value, then subtracts 4; for example, five parts
		// all at level 1 give 5 - 4 = 1.
		return overallUpgradeLevel - 4;
	}

	public void AssignDifferentLevels(int[] levels)
	{
		// Stores the caller's array itself, not a copy, so later edits to it change
		// GetCurrentLevel at once but change the totals only after another RecalculateParams.
		overridenBikeUpgradeLevels = levels;
		RecalculateParams();
	}

	public void AssignDifferentLevels(int allLevelsUpgradeValue)
	{
		AssignDifferentLevels (new int[] {allLevelsUpgradeValue, allLevelsUpgradeValue, allLevelsUpgradeValue, allLevelsUpgradeValue, allLevelsUpgradeValue});
	}

	public string GetCyclistLabelThatHasThisBike()
	{
		return cyclistLabel;
	}

	public bool AreAllUpgradesDone()
	{
		// Requires each part's level to equal its ItemDatabase item count exactly, so a level
		// above the count also yields false.
		if (GetCurrentLevel (BikePartType.FRAME) == ItemDatabase.Instance.I_Frames.Count &&
			GetCurrentLevel (BikePartType.WHEEL) == ItemDatabase.Instance.I_Wheels.Count &&
			GetCurrentLevel (BikePartType.PEDAL) == ItemDatabase.Instance.I_Pedals.Count &&
			GetCurrentLevel (BikePartType.HANDLEBAR) == ItemDatabase.Instance.I_Handlebars.Count &&
			GetCurrentLevel (BikePartType.SHIFTER) == ItemDatabase.Instance.I_Shifters.Count) {
			return true;
		} else {
			return false;
		}
	}
}
