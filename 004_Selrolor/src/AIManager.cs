/*
 * Static helpers that pick and drive AI objectives. SelectObjectiveForTeam scans GameDataManager's
 * objective list and returns the first objective whose IsPossible passes. IsPossible evaluates the
 * AIPreCondition rules that CreatePreConditions attaches per objective type.
 * SelectStrategyExecutor chooses the team's leader. During a race, GetPointOfInterest and GetRival
 * give that executor a target gate and an opposing cyclist for the objective type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AIManager
{
	/// <summary>
	/// List order sets priority: when several objectives are possible, the earliest wins; null
	/// means none fit.
	/// </summary>
	public static CyclistAIObjectiveStaticData SelectObjectiveForTeam(TeamData team, EtapeData etapeData)
	{
		for(int i=0;i<Singleton<GameDataManager>.Instance.AIObjectiveStaticDataList.Count;++i)
		{
			CyclistAIObjectiveStaticData objective = Singleton<GameDataManager>.Instance.AIObjectiveStaticDataList[i];
			if(objective.IsPossible(team, etapeData))
			{
				return objective;
			}
		}
		return null;
	}

	/// <summary>
	/// Types without a case get no preconditions, leaving only the minimum team value check in
	/// IsPossible.
	/// </summary>
	public static void CreatePreConditions(CyclistAIObjectiveStaticData objective)
	{
		switch(objective.Type)
		{
			case CyclistAIObjectiveType.WIN_BY_ESCAPE:
				// Both rules must hold: TeamId 3 passes both on any stage, while TeamId 9 passes
				// the second (9 % 3 == 0) but fails the first unless the stage is NORMAL_MOUNTAIN;
				// a null StaticData fails the second.
				objective.AddPreCondition(new AIPreCondition( (t,o,e)=> (e.StaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN) || (t.StaticData!=null && t.StaticData.TeamId % 9 != 0) ) );
				objective.AddPreCondition(new AIPreCondition( (t,o,e)=> (t.StaticData!=null && t.StaticData.TeamId % 3 == 0) ) );
				break;
			case CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT:
				objective.AddPreCondition(new AIPreCondition( (t,o,e)=> (e.StaticData.SubType != EtapeSubType.NORMAL_MOUNTAIN) ) );
				// Mirrors the escape rule: on non-mountain stages, TeamIds divisible by 3 can only
				// escape, all others can only sprint.
				objective.AddPreCondition(new AIPreCondition( (t,o,e)=> (t.StaticData!=null && t.StaticData.TeamId % 3 != 0) ) );
				break;
			case CyclistAIObjectiveType.FOCUS_ON_POINTS:
				objective.AddPreCondition(new AIPreCondition( (t,o,e)=> (e.StaticData.SubType != EtapeSubType.NORMAL_MOUNTAIN) ) );
				break;
			case CyclistAIObjectiveType.FOCUS_ON_MOUNTAIN_POINTS:
				objective.AddPreCondition(new AIPreCondition( (t,o,e)=> (e.StaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN) ) );
				break;
		}
	}

	public static CyclistData SelectStrategyExecutor(CyclistAIObjectiveStaticData objective, List<CyclistData> cyclists)
	{
		// Returns null when no cyclist reports IsLeader; with several leaders, the first in list
		// order is used.
		return cyclists.Find(c=>c.IsLeader());
	}

	public static Gate GetPointOfInterest(CyclistAIObjectiveStaticData obj, Cyclist c)
	{
		switch(obj.Type)
		{
			case CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT:
			case CyclistAIObjectiveType.WIN_BY_ESCAPE:
				return GameplayController.Instance.Map.FinishingLine;
			case CyclistAIObjectiveType.FOCUS_ON_POINTS:
			case CyclistAIObjectiveType.FOCUS_ON_MOUNTAIN_POINTS:
				if(GameplayController.Instance != null &&
					GameplayController.Instance.Map != null && 
						GameplayController.Instance.Map.Gates != null)
				{
					if(c.PrefersMountainPoints)
					{
						// Only valid mountain gates strictly ahead on x count; sorting by x and
						// taking the first gives the nearest, e.g. gates at x 300 and 120 with the
						// cyclist at 100 yield 120.
						List<Gate> orderedGates = GameplayController.Instance.Map.Gates.FindAll(g=>g.Data.StaticData.IsMountainGate() && g.Data.IsValid() && g.Position.x > c.Position.x);
						if(orderedGates!=null && orderedGates.Count > 0)
						{
							return orderedGates.OrderBy(g=>g.Position.x).ToList()[0];
						}
					}
					else
					{
						List<Gate> orderedGates = GameplayController.Instance.Map.Gates.FindAll(g=>g.Data.StaticData.IsSprintGate() && g.Data.IsValid() && g.Position.x > c.Position.x);
						if(orderedGates!=null && orderedGates.Count > 0)
						{
							return orderedGates.OrderBy(g=>g.Position.x).ToList()[0];
						}
					}
				}
				return null;
			default:
				return null;
		}
	}

	public static Cyclist GetRival(CyclistAIObjectiveStaticData obj, Cyclist c)
	{
		switch(obj.Type)
		{
			case CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT:
			case CyclistAIObjectiveType.WIN_BY_ESCAPE:
			case CyclistAIObjectiveType.FOCUS_ON_POINTS:
			case CyclistAIObjectiveType.FOCUS_ON_MOUNTAIN_POINTS:
				// Rival choice depends only on list order; a null c or a list with no other team
				// falls through to null.
				for(int j=0;j<GameplayController.Instance.Cyclists.Count; ++j)
				{
					Cyclist r = GameplayController.Instance.Cyclists[j];
					// Return first cyclist that is not on the same team
					if(c != null && r != null && r != c && r.Team != c.Team)
						return r;
				}
				break;
		}
		return null;
	}
}

/// <summary>
/// Wraps one predicate over team, objective and stage; IsPossible requires every registered
/// predicate to return true.
/// </summary>
public class AIPreCondition
{
	public Func<TeamData, CyclistAIObjectiveStaticData, EtapeData, bool> Validation;

	public AIPreCondition(Func<TeamData, CyclistAIObjectiveStaticData, EtapeData, bool> validationMethod)
	{
		Validation = validationMethod;
	}

	public bool Validate(TeamData team, CyclistAIObjectiveStaticData objective, EtapeData etapeData)
	{
		return Validation(team, objective, etapeData);
	}
}
