/// <summary>
/// Pairs a stage's static definition with per-gate runtime data. One EtapeGateData is built for
/// each static gate, once, when the object is constructed, and Reset clears the gates' results
/// while keeping the same gate objects.
/// </summary>
public class EtapeData
{
	public EtapeStaticData StaticData;

	public EtapeGateData[] EtapeGatesData;

	public EtapeData(EtapeStaticData etapeData)
	{
		StaticData = etapeData;
		InitIfNeeded();
	}

	public void Reset()
	{
		for (int i = 0; i < EtapeGatesData.Length; i++)
		{
			EtapeGateData etapeGateData = EtapeGatesData[i];
			etapeGateData.CyclistsTime.Clear();
			etapeGateData.Ranking.Clear();
			etapeGateData.FlagNoMorePoints = false;
		}
	}

	private void InitIfNeeded()
	{
		// Builds the gates only when the array is null or empty, and leaves it null when the
		// static data defines no gates.
		if (EtapeGatesData == null || EtapeGatesData.Length <= 0)
		{
			if (StaticData.EtapeGatesStaticData.Length > 0)
			{
				EtapeGatesData = new EtapeGateData[StaticData.EtapeGatesStaticData.Length];
				for (int i = 0; i < StaticData.EtapeGatesStaticData.Length; i++)
				{
					EtapeGatesData[i] = new EtapeGateData(StaticData.EtapeGatesStaticData[i]);
				}
			}
		}
	}
}
