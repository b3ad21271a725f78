/*
 * Tracks one cyclist's race energy (VirtualEnergy, 0–10000) and heartbeat, and holds static
 * helpers that share out energy points before a stage. Reset seeds energy and supplies from
 * CyclistData and must run before Update, which is called per frame and first applies a one-time
 * AI refill, then per-frame consumption or regeneration. Race-time deltas are scaled by the
 * fast-forward speed, so time passes faster while fast-forwarding. The static helpers convert
 * between energy and points at 1000 energy per point and never raise a cyclist above 10000.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CyclistConditionHandler
{
	private Cyclist cyclist;

	public float WaterSupply = 1f;

	public int WaterBottleCount = 1;

	public int ConsumableGelCount = 1;

	private float consumedEnergyLastUpdate;

	public float VirtualEnergy;

	public float WaterBottleDrinkingTimer = -1f;

	public float ConsumableGelEatingTimer = -1f;

	public float WaterBottleRequestCooldownTimer = -1f;

	public float ConsumableGelRequestCooldownTimer = -1f;

	public float Heartbeat;

	public bool RefilledEnergyAlready;

	private int mapLenghtInTilesCache;

	/// <summary>
	/// These statics are overwritten from GameDataManager by every constructor call, so all
	/// handlers share the values read most recently.
	/// </summary>
	private static float genericEnergyModifier;

	private static float energyRegenerationModifierFlat;

	private static float energyRegenerationModifierHardAsc;

	private static float energyRegenerationModifierHardDesc;

	private static float energyRegenerationModifierLightAsc;

	private static float energyRegenerationModifierLightDesc;

	private static float ingameClimbersEnergyImpactOnFlat;

	public float MaxPossibleForce => 1f;

	public bool PassedRestockZone
	{
		get;
		private set;
	}

	public CyclistConditionHandler(Cyclist _cyclist)
	{
		cyclist = _cyclist;
		genericEnergyModifier = Singleton<GameDataManager>.Instance.EnergyConsumationModifier;
		energyRegenerationModifierFlat = Singleton<GameDataManager>.Instance.EnergyRegenerationModifierFlat;
		energyRegenerationModifierHardAsc = Singleton<GameDataManager>.Instance.EnergyRegenerationModifierHardAsc;
		energyRegenerationModifierHardDesc = Singleton<GameDataManager>.Instance.EnergyRegenerationModifierHardDesc;
		energyRegenerationModifierLightAsc = Singleton<GameDataManager>.Instance.EnergyRegenerationModifierLightAsc;
		energyRegenerationModifierLightDesc = Singleton<GameDataManager>.Instance.EnergyRegenerationModifierLightDesc;
		ingameClimbersEnergyImpactOnFlat = Singleton<GameDataManager>.Instance.IngameClimbersEnergyImpactOnFlat;
	}

	public void Setup()
	{
	}

	/// <summary>
	/// A null data argument leaves every field unchanged.
	/// </summary>
	public void Reset(CyclistData data)
	{
		if (data != null)
		{
			// Tutorials start at full energy; other modes use the saved energy unless the
			// multiplayer branch below overrides it.
			VirtualEnergy = ((!GameplayController.Instance.IsTutorial) ? data.Energy : 10000f);
			if (GameplayController.Instance.IsMultiplayer && (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode || Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode))
			{
				bool earlyOneOnOneTutorial = false;
				if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
				{
					TutorialData currentTutorialData = Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData;
					earlyOneOnOneTutorial = (currentTutorialData != null && currentTutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE && currentTutorialData.CurrentStep <= 15);
				}
				// Head-to-head and daily challenge start between 1200 and 3500 energy, or between
				// 2500 and 3500 up to step 15 of the one-on-one tutorial.
				VirtualEnergy = 10000f * Random.Range(earlyOneOnOneTutorial ? 0.25f : 0.12f, 0.35f);
			}
			Heartbeat = 60f;
			WaterBottleCount = 1;
			ConsumableGelCount = 1;
			WaterBottleDrinkingTimer = -1f;
			ConsumableGelEatingTimer = -1f;
			WaterBottleRequestCooldownTimer = -1f;
			ConsumableGelRequestCooldownTimer = -1f;
			PassedRestockZone = false;
			mapLenghtInTilesCache = GameplayController.Instance.Map.LengthInTiles;
		}
	}

	public void Update()
	{
		UpdateDrinkingAndEating();
		UpdateHeartbeatAndEnergyConsumption();
	}

	private void UpdateDrinkingAndEating()
	{
		// AI cyclists whose team objective is a final-sprint win get a single +3500 once they drop
		// below 6500; for example 6000 becomes 9500.
		if (!cyclist.IsPlayerCyclist && !RefilledEnergyAlready && VirtualEnergy < 6500f && cyclist.Team.StrategyExecutor != null && cyclist.Team.StrategyExecutor.ExecutorStrategy.Objective.Type == CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT)
		{
			RefilledEnergyAlready = true;
			VirtualEnergy = Mathf.Min(VirtualEnergy + 3500f, 10000f);
		}
	}

	private void UpdateHeartbeatAndEnergyConsumption()
	{
		float raceDeltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
		float correctSkillSetEnergyModificator = Helpers.GetCorrectSkillSetEnergyModificator(cyclist);
		float energyConsumption = 0f;
		// Cyclists in the peloton whose x position is not past GroupBegining regenerate according
		// to road type; everyone else pays for force above 200.
		if (cyclist.Group.Type == GroupType.PELOTON && cyclist.Position.x <= cyclist.Group.GroupBegining)
		{
			float regenerationModifier = 0f;
			switch (cyclist.GetCurrentRoadType())
			{
			case MapRoadType.HARD_ASC:
				regenerationModifier = energyRegenerationModifierHardAsc;
				break;
			case MapRoadType.HARD_DESC:
				regenerationModifier = energyRegenerationModifierHardDesc;
				break;
			case MapRoadType.LIGHT_ASC:
				regenerationModifier = energyRegenerationModifierLightAsc;
				break;
			case MapRoadType.LIGHT_DESC:
				regenerationModifier = energyRegenerationModifierLightDesc;
				break;
			default:
				regenerationModifier = energyRegenerationModifierFlat;
				break;
			}
			// A positive modifier becomes negative consumption (a gain), and a negative modifier
			// is clamped to zero so it never drains energy.
			energyConsumption = 0f - regenerationModifier * 2f;
			if (energyConsumption > 0f)
			{
				energyConsumption = 0f;
			}
		}
		else
		{
			energyConsumption = cyclist.ForceCurrentlyBeingApplied - 200f;
		}
		// With force 600 and a race delta of 0.02, this gives (600 − 200) × 0.02 × 0.5 = 4 before
		// the multipliers.
		energyConsumption = energyConsumption * raceDeltaTime * 0.5f / 1f;
		if (energyConsumption > 0f)
		{
			// Costs are multiplied by the skill, player and generic modifiers, while gains are
			// divided by them, so a modifier above 1 both raises costs and slows regeneration.
			energyConsumption = energyConsumption * correctSkillSetEnergyModificator * cyclist.PlayerEnergyMultiplier * genericEnergyModifier;
		}
		else
		{
			energyConsumption = energyConsumption / correctSkillSetEnergyModificator / cyclist.PlayerEnergyMultiplier / genericEnergyModifier;
		}
		if (cyclist.Data.StaticData.Type == CyclistType.CLIMBER && cyclist.Group.Type != GroupType.PELOTON && cyclist.ForceCurrentlyBeingAppliedPercent > 0.7f && cyclist.GetCurrentRoadType() == MapRoadType.FLAT && energyConsumption > 0f)
		{
			// Climbers outside the peloton who push above 70% force on flat roads pay extra; at
			// 0.8 force and an impact of 0.5 the cost rises by 40%.
			energyConsumption += energyConsumption * cyclist.ForceCurrentlyBeingAppliedPercent * ingameClimbersEnergyImpactOnFlat;
		}
		if (energyConsumption < 0f)
		{
			// Gains are halved again after all scaling, so regeneration runs at half the rate of
			// an equal cost.
			energyConsumption /= 2f;
		}
		VirtualEnergy = Mathf.Max(0f, Mathf.Min(10000f, VirtualEnergy - energyConsumption));
		// Exponential smoothing toward this frame's consumption: from 0 toward 4 with a delta of
		// 0.02, the stored value becomes 0.4.
		consumedEnergyLastUpdate -= (consumedEnergyLastUpdate - energyConsumption) * raceDeltaTime * 5f;
	}

	public float GetConsumedEnergyLastUpdate()
	{
		return consumedEnergyLastUpdate;
	}

	public bool DrinkWater()
	{
		return false;
	}

	public bool EatConsumableGel()
	{
		return false;
	}

	/// <summary>
	/// Adds 3500 energy, capped at 10000.
	/// </summary>
	public void GiveSupplies()
	{
		VirtualEnergy = Mathf.Min(VirtualEnergy + 3500f, 10000f);
	}

	/// <summary>
	/// Takes effect once per Reset: restocks one bottle and one gel, and in solo time trials also
	/// calls DrinkWater and EatConsumableGel.
	/// </summary>
	public void OnPassedRestockZone()
	{
		if (!PassedRestockZone)
		{
			PassedRestockZone = true;
			WaterBottleCount = 1;
			ConsumableGelCount = 1;
			if (GameplayController.Instance.IsTimeTrial && !GameplayController.Instance.IsTeamTimeTrial)
			{
				DrinkWater();
				EatConsumableGel();
			}
		}
	}

	/// <summary>
	/// Each cyclist needs ceil((10000 − Energy) / 1000) points. While the team needs more than is
	/// available, one point is removed from each nonzero entry in turn. For example, needs [3,1,0]
	/// with 2 available become [2,1,0], then [2,0,0].
	/// </summary>
	public static List<int> GetListOfEnergyPointsForEachCyclist(TeamData teamData, CompetitionStateData competition)
	{
		List<int> list = new List<int>();
		for (int i = 0; i < teamData.Cyclists.Count; i++)
		{
			list.Add(Mathf.CeilToInt((10000f - teamData.Cyclists[i].Energy) / 1000f));
		}
		int pointsNeeded = list.Sum();
		int pointsAvailable = competition.EnergyPointsAvailable;
		int cyclistIndex = 0;
		while (pointsAvailable < pointsNeeded)
		{
			if (list[cyclistIndex] > 0)
			{
				list[cyclistIndex]--;
				pointsNeeded--;
			}
			cyclistIndex++;
			cyclistIndex = ((cyclistIndex >= teamData.Cyclists.Count) ? 0 : cyclistIndex);
		}
		return list;
	}

	/// <summary>
	/// The do-while runs at least once; it stops when no teammate is below full or no points
	/// remain, and returns the unspent points.
	/// </summary>
	public static int AutoAssignCyclistEnergy(TeamData teamData, EtapeData etapeData, int energyPoints)
	{
		CyclistData cyclistData = null;
		do
		{
			cyclistData = GetTeammateWithLowestAndNotFullEnergy(teamData, etapeData);
			energyPoints = AddEnergyForCyclist(cyclistData, energyPoints);
		}
		while (cyclistData != null && energyPoints > 0);
		return energyPoints;
	}

	/// <summary>
	/// Prefers the strategy executor if not full; otherwise picks the non-full teammate with the
	/// lowest TotalTime minus points/1000, using mountain points on mountain stages and sprint
	/// points elsewhere. TotalTime 100 with 2000 mountain points scores 98.
	/// </summary>
	private static CyclistData GetTeammateWithLowestAndNotFullEnergy(TeamData teamData, EtapeData etapeData)
	{
		CyclistData executor = AIManager.SelectStrategyExecutor(AIManager.SelectObjectiveForTeam(teamData, etapeData), teamData.Cyclists);
		if (executor.Energy < 10000f)
		{
			return executor;
		}
		List<CyclistData> list = teamData.Cyclists.FindAll((CyclistData c) => c.Energy < 10000f).ToList();
		if (list != null && list.Count > 0)
		{
			if (etapeData.StaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN)
			{
				list = list.OrderBy((CyclistData c) => c.TotalTime - (float)c.MountainPoints / 1000f).ToList();
			}
			else
			{
				list = list.OrderBy((CyclistData c) => c.TotalTime - (float)c.SprintPoints / 1000f).ToList();
			}
			if (list != null && list.Count > 0)
			{
				return list[0];
			}
		}
		return null;
	}

	/// <summary>
	/// Spends one point from the competition pool to add 1000 energy, capped at 10000; false when
	/// no points remain, the cyclist is null or energy is exactly 10000.
	/// </summary>
	public static bool AddEnergyForCyclist(CyclistData cyclistData, CompetitionStateData competition)
	{
		if (competition.EnergyPointsAvailable > 0 && cyclistData != null && cyclistData.Energy != 10000f)
		{
			cyclistData.Energy = Mathf.Min(cyclistData.Energy + 1000f, 10000f);
			competition.EnergyPointsAvailable--;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Same as the pool overload but spends from a caller-held count and returns the remaining
	/// count unchanged if nothing was added.
	/// </summary>
	public static int AddEnergyForCyclist(CyclistData cyclistData, int energyPoints)
	{
		if (energyPoints > 0 && cyclistData != null && cyclistData.Energy != 10000f)
		{
			cyclistData.Energy = Mathf.Min(cyclistData.Energy + 1000f, 10000f);
			energyPoints--;
		}
		return energyPoints;
	}
}
