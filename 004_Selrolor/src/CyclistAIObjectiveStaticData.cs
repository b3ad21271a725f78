/*
 * Describes one AI objective: its type, minimum team value, preconditions and network container;
 * IsPossible checks the value threshold, then every precondition.
 */
using Encog.Neural.Networks;
using System.Collections.Generic;

public class CyclistAIObjectiveStaticData
{
	public CyclistAIObjectiveType Type { get; private set; }
	private int minTeamValor;
	public int MinTeamValor { get{return minTeamValor;} }
	private List<AIPreCondition> preConditions = new List<AIPreCondition>();
	public BasicNetworkContainer NeuralNetwork;

	public CyclistAIObjectiveStaticData(CyclistAIObjectiveType type, int minTeamValor, BasicNetworkContainer nn)
	{
		this.Type = type;
		this.minTeamValor = minTeamValor;
		this.NeuralNetwork = nn;
	}

	public void AddPreCondition(AIPreCondition preCondition)
	{
		preConditions.Add(preCondition);
	}

	public bool IsPossible(TeamData team, EtapeData etapeData)
	{
		// The value check runs first and short-circuits: a team value of 40 against minTeamValor
		// 50 returns false before any precondition runs.
		if(team.GetValue() < minTeamValor)
		{
			return false;
		}
		// With no preconditions added, passing the value check alone makes the objective possible.
		for(int i=0;i<preConditions.Count;++i)
		{
			if(!preConditions[i].Validate(team, this, etapeData))
			{
				return false;
			}
		}
		return true;
	}

	public BasicNetworkContainer GetNeuralNetwork()
	{
		return NeuralNetwork;
	}

}
