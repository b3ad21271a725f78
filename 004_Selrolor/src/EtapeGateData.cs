/*
 * Keeps one gate's runtime results, the ranking and the cyclist times. IsValid returns false once
 * FlagNoMorePoints is set.
 */
using System.Collections.Generic;

public class EtapeGateData
{
	public EtapeGateStaticData StaticData;

	public bool FlagNoMorePoints;

	public List<int> Ranking = new List<int>();

	public List<float> CyclistsTime = new List<float>();

	private int competitionRawTypeCache = -1;

	public EtapeGateData(EtapeGateStaticData data)
	{
		StaticData = data;
	}

	public bool IsValid()
	{
		return !FlagNoMorePoints;
	}
}
