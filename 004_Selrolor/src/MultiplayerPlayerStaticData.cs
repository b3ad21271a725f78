/*
 * Describes a multiplayer opponent as five cyclist ids with training levels plus five bike part
 * upgrade levels, and computes a team value from them. GetTeamValue looks up each cyclist in
 * GameDataManager's list, sums its flat and mountain stats plus the training benefits from
 * TrainingManager, and divides the total by ten. The result is cached on the first call, so later
 * changes to the ids or training levels do not change it.
 */
using Selrolor.FenvaLin;
using FenvaLin.Localization;

public class MultiplayerPlayerStaticData
{		
	public int		Id = 1;
	public string	Name = "Error";

	public int		Cyclist1Id = 1;		public int		Cyclist1TrainingLevel;
	public int		Cyclist2Id = 1;		public int		Cyclist2TrainingLevel;
	public int		Cyclist3Id = 1;		public int		Cyclist3TrainingLevel;
	public int		Cyclist4Id = 1;		public int		Cyclist4TrainingLevel;
	public int		Cyclist5Id = 1;		public int		Cyclist5TrainingLevel;

	public int		BikePart1UpgradeLevel = 1;
	public int		BikePart2UpgradeLevel = 1;
	public int		BikePart3UpgradeLevel = 1;
	public int		BikePart4UpgradeLevel = 1;
	public int		BikePart5UpgradeLevel = 1;

	/// <summary>
	/// A negative value marks the cache as not yet computed.
	/// </summary>
	private float teamValueCache = -1.0f;
	
	public float GetTeamValue()
	{
		if (teamValueCache < 0.0f)
		{
			// Resetting to 0 before summing means a missing cyclist still produces a cached value
			// of 0.
			teamValueCache = 0.0f;
			CyclistStaticData cyclist1 = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == Cyclist1Id);
			CyclistStaticData cyclist2 = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == Cyclist2Id);
			CyclistStaticData cyclist3 = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == Cyclist3Id);
			CyclistStaticData cyclist4 = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == Cyclist4Id);
			CyclistStaticData cyclist5 = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == Cyclist5Id);
			// All five cyclists must be found. If any is missing, nothing is added, an assertion
			// error is reported, and the value ends at 0.
			if (cyclist1 != null && 
			    cyclist2 != null && 
			    cyclist3 != null && 
			    cyclist4 != null && 
			    cyclist5 != null)
			{
				teamValueCache += cyclist1.StatFlatEase + cyclist1.StatMountainEase;
				teamValueCache += cyclist2.StatFlatEase + cyclist2.StatMountainEase;
				teamValueCache += cyclist3.StatFlatEase + cyclist3.StatMountainEase;
				teamValueCache += cyclist4.StatFlatEase + cyclist4.StatMountainEase;
				teamValueCache += cyclist5.StatFlatEase + cyclist5.StatMountainEase;
				
				// Benefits depend on each card's league level and this opponent's training level
				// for that slot.
				TrainingBenefits benefits1 = TrainingManager.Instance.GetBenefitsForCyclistCard(cyclist1.LeagueLevel, Cyclist1TrainingLevel);
				TrainingBenefits benefits2 = TrainingManager.Instance.GetBenefitsForCyclistCard(cyclist2.LeagueLevel, Cyclist2TrainingLevel);
				TrainingBenefits benefits3 = TrainingManager.Instance.GetBenefitsForCyclistCard(cyclist3.LeagueLevel, Cyclist3TrainingLevel);
				TrainingBenefits benefits4 = TrainingManager.Instance.GetBenefitsForCyclistCard(cyclist4.LeagueLevel, Cyclist4TrainingLevel);
				TrainingBenefits benefits5 = TrainingManager.Instance.GetBenefitsForCyclistCard(cyclist5.LeagueLevel, Cyclist5TrainingLevel);
				
				teamValueCache += benefits1.FlatBenefit;
				teamValueCache += benefits1.MountainBenefit;
				teamValueCache += benefits2.FlatBenefit;
				teamValueCache += benefits2.MountainBenefit;
				teamValueCache += benefits3.FlatBenefit;
				teamValueCache += benefits3.MountainBenefit;
				teamValueCache += benefits4.FlatBenefit;
				teamValueCache += benefits4.MountainBenefit;
				teamValueCache += benefits5.FlatBenefit;
				teamValueCache += benefits5.MountainBenefit;
			}
			else
			{
				Helpers.AssertError(false, "TournamentFakePlayerStaticData::GetTeamValue - couldnt found one or more cyclists!(" + Cyclist1Id + (cyclist1 != null ? "-OK" : "-NULL") + ")("+
				                           Cyclist2Id + (cyclist2 != null ? "-OK" : "-NULL") + ")("+
				                           Cyclist3Id + (cyclist3 != null ? "-OK" : "-NULL") + ")("+
				                           Cyclist4Id + (cyclist4 != null ? "-OK" : "-NULL") + ")("+
				                           Cyclist5Id + (cyclist5 != null ? "-OK" : "-NULL") + ")");
			}

			// Example: five cyclists, each with flat plus mountain 60 and benefits 10, sum to 350,
			// which gives 35.
			teamValueCache = teamValueCache / 10.0f;
		}
		
		return teamValueCache;
	}
}
