/*
 * Keeps a cyclist's morale points during a stage. Reset seeds them from saved morale data for the
 * player's cyclists or from skill for AI cyclists. ApplyInfluence adds points at once and counts
 * each influence type. UseMoraleBooster spends every point for energy and starts a timer that
 * Update runs down. StageFinished writes the counted influences back to saved data, and for player
 * cyclists only.
 */
using System.Collections.Generic;
using UnityEngine;

public class CyclistMoraleHandler
{
	public int MoralePoints;

	private Cyclist cyclist;

	private float moraleUsageTimer;

	private CyclistActionType actionOfCyclistWhenStartedBooster;

	private bool toResetMoraleAfterStage;

	private float startingMoraleBoosterTime;

	private CyclistActionType previousCyclistAction;

	private static float energyRefillWhenUsingMorale;

	/// <summary>
	/// Counts how many times each influence was applied since Reset or the last booster, replayed
	/// into saved data by StageFinished.
	/// </summary>
	public Dictionary<MoraleInfluenceType, int> notSavedMoraleInfluencesQuantities = new Dictionary<MoraleInfluenceType, int>();

	/// <summary>
	/// The first group check happens after 1 second of race time, then every 5 seconds.
	/// </summary>
	private float groupTypeChangeUpdateTimer = 1f;

	private GroupType previousGroupType = GroupType.PELOTON;

	public CyclistMoraleHandler(Cyclist _cyclist)
	{
		cyclist = _cyclist;
		energyRefillWhenUsingMorale = Singleton<GameDataManager>.Instance.EnergyRefillWhenUsingMorale;
	}

	public void Setup()
	{
	}

	public void Reset()
	{
		notSavedMoraleInfluencesQuantities.Clear();
		if (cyclist.IsPlayerCyclist)
		{
			MoralePoints = Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(cyclist.Data.StaticData.CyclistId).GetMoraleTotalValue();
		}
		else
		{
			float skillRatio = Mathf.Min(cyclist.Data.GetOverallValue() / CyclistData.MAX_SKILL_VALUE, 1f);
			// AI morale is half the league maximum scaled by skill: a maximum of 100 and a skill
			// ratio of 0.8 give 40.
			MoralePoints = (int)((float)Singleton<GameDataManager>.Instance.MoraleMaxValue[cyclist.Data.StaticData.LeagueLevel] * skillRatio * 0.5f);
		}
		previousGroupType = GroupType.PELOTON;
		CheckProfileCompatibilityWithCyclistSpeciality();
	}

	public void Update()
	{
		CheckIfGroupChanged();
		if (moraleUsageTimer > 0f)
		{
			moraleUsageTimer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
			// The booster ends early as soon as the cyclist's action differs from the one that
			// started it.
			if (actionOfCyclistWhenStartedBooster != cyclist.State.GetActionType())
			{
				MoraleBoosterEnded();
			}
			else if (moraleUsageTimer <= 0f)
			{
				MoraleBoosterEnded();
			}
		}
		if (!cyclist.IsPlayerCyclist && !GameplayController.Instance.MoraleUsageBlocked)
		{
			CyclistActionType actionType = cyclist.State.GetActionType();
			// AI cyclists try the booster only when they switch into OFFENSIVE_GIVE_ALL_YOU_HAVE,
			// with 80% chance for sprinters and certainty for others.
			if (actionType == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE && previousCyclistAction != actionType)
			{
				float boosterChance = (cyclist.Data.StaticData.Type != CyclistType.SPRINTER) ? 1f : 0.8f;
				if (Random.Range(0f, 1f) < boosterChance)
				{
					UseMoraleBooster();
				}
			}
			previousCyclistAction = actionType;
		}
	}

	public void StageFinished(bool isMultiplayer)
	{
		if (!cyclist.IsPlayerCyclist)
		{
			return;
		}
		CyclistMoraleData cyclistMoraleData = Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(cyclist.Data.StaticData.CyclistId);
		// Zero or negative morale wipes all saved influences and records nothing.
		if (MoralePoints <= 0)
		{
			cyclistMoraleData.ClearAllInfluences();
			return;
		}
		// After a booster, saved influences are cleared first, so only influences counted after
		// the booster are kept.
		if (toResetMoraleAfterStage)
		{
			cyclistMoraleData.ClearAllInfluences();
		}
		foreach (KeyValuePair<MoraleInfluenceType, int> notSavedMoraleInfluencesQuantity in notSavedMoraleInfluencesQuantities)
		{
			for (int i = 0; i < notSavedMoraleInfluencesQuantity.Value; i++)
			{
				cyclistMoraleData.ApplyInfluence(notSavedMoraleInfluencesQuantity.Key, false);
			}
		}
	}

	public void UseMoraleBooster()
	{
		CyclistActionType actionType = cyclist.State.GetActionType();
		// Works only during the four offensive actions; otherwise morale is kept.
		if (actionType == CyclistActionType.OFFENSIVE_TRY_ESCAPE || actionType == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE || actionType == CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD || actionType == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE)
		{
			int max = Mathf.Min(MoralePoints, Singleton<GameDataManager>.Instance.MoraleMaxValue[cyclist.Data.StaticData.LeagueLevel]);
			// Duration is half the usable points, capped by the league maximum: 40 points last 20
			// seconds and add 20/15 × refill × 10000 energy, for example 1333 with a refill of
			// 0.1.
			startingMoraleBoosterTime = (float)max / 2f * 1f;
			cyclist.VirtualEnergy += startingMoraleBoosterTime / 15f * energyRefillWhenUsingMorale * 10000f;
			moraleUsageTimer = startingMoraleBoosterTime;
			actionOfCyclistWhenStartedBooster = actionType;
			notSavedMoraleInfluencesQuantities.Clear();
			MoralePoints = 0;
			toResetMoraleAfterStage = true;
		}
	}

	public bool IsUsingMoraleBooster()
	{
		return moraleUsageTimer > 0f;
	}

	private void MoraleBoosterEnded()
	{
		moraleUsageTimer = 0f;
	}

	public float GetMoralePointsPercentage()
	{
		// Capped at 1, so 150 points against a maximum of 100 read as 1.
		return Mathf.Min((float)MoralePoints / (float)Singleton<GameDataManager>.Instance.MoraleMaxValue[cyclist.Data.StaticData.LeagueLevel], 1f);
	}

	private void CheckIfGroupChanged()
	{
		groupTypeChangeUpdateTimer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
		if (groupTypeChangeUpdateTimer <= 0f)
		{
			groupTypeChangeUpdateTimer = 5f;
			// Relies on enum order: moving from BREAKAWAY or below to above it counts as a
			// successful escape, and the reverse as being caught. Only samples taken 5 seconds
			// apart are compared, so changes in between go unseen.
			if (previousGroupType <= GroupType.BREAKAWAY && cyclist.Group.Type > GroupType.BREAKAWAY)
			{
				ApplyInfluence(MoraleInfluenceType.SUCCESSFUL_ESCAPE);
			}
			else if (previousGroupType > GroupType.BREAKAWAY && cyclist.Group.Type <= GroupType.BREAKAWAY)
			{
				ApplyInfluence(MoraleInfluenceType.ESCAPE_CACHED);
			}
			previousGroupType = cyclist.Group.Type;
		}
	}

	public void CheckProfileCompatibilityWithCyclistSpeciality()
	{
		// Adds one influence when the stage subtype suits the cyclist's type; other subtypes add
		// nothing.
		switch (GameplayController.Instance.Map.EtapeData.StaticData.SubType)
		{
		case EtapeSubType.NORMAL_BUMPY:
		case EtapeSubType.CLOBBERSTONE:
			if (cyclist.Data.StaticData.Type == CyclistType.BAROUDEUR)
			{
				ApplyInfluence(MoraleInfluenceType.PROFILE_OF_STAGE_COMPATIBLE_WITH_SPECIALITY);
			}
			break;
		case EtapeSubType.NORMAL_MOUNTAIN:
			if (cyclist.Data.StaticData.Type == CyclistType.CLIMBER)
			{
				ApplyInfluence(MoraleInfluenceType.PROFILE_OF_STAGE_COMPATIBLE_WITH_SPECIALITY);
			}
			break;
		case EtapeSubType.NORMAL_FLAT:
		case EtapeSubType.TEAM_TIME_TRIAL:
			if (cyclist.Data.StaticData.Type == CyclistType.ROULEUR || cyclist.Data.StaticData.Type == CyclistType.SPRINTER)
			{
				ApplyInfluence(MoraleInfluenceType.PROFILE_OF_STAGE_COMPATIBLE_WITH_SPECIALITY);
			}
			break;
		case EtapeSubType.TIME_TRIAL:
			if (cyclist.Data.StaticData.Type == CyclistType.SPRINTER)
			{
				ApplyInfluence(MoraleInfluenceType.PROFILE_OF_STAGE_COMPATIBLE_WITH_SPECIALITY);
			}
			break;
		}
	}

	public void OnGatePassed(int rank)
	{
		if (rank == 1)
		{
			ApplyInfluence(MoraleInfluenceType.FIRST_ON_GATE);
		}
	}

	private void ApplyInfluence(MoraleInfluenceType moraleType)
	{
		int influence = Singleton<GameDataManager>.Instance.MoraleInfluences[moraleType];
		if (notSavedMoraleInfluencesQuantities.ContainsKey(moraleType))
		{
			notSavedMoraleInfluencesQuantities[moraleType]++;
		}
		else
		{
			notSavedMoraleInfluencesQuantities.Add(moraleType, 1);
		}
		MoralePoints += influence;
	}

	public void DebugApplyInfluence(MoraleInfluenceType moraleType)
	{
		Debug.LogError("DebugApplyInfluence");
		ApplyInfluence(moraleType);
	}
}
