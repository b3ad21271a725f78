using FenvaLin.Localization;
using TMPro;
using UnityEngine;

// Shows what a finished training gave a rider: his level and skills before and after
public class BenefitsTrainingModalController : AbstractModalController
{
	public TextMeshProUGUI titleLabel;
	[SerializeField]
	private CyclistTraningModalRider riderBefore;
	[SerializeField]
	private CyclistTraningModalRider riderNow;
	[SerializeField]
	private CyclistTrainingModalStats flatStats;
	[SerializeField]
	private CyclistTrainingModalStats mountainStats;

	public void setData(CyclistData cyclist)
	{
		CyclistStaticData data = cyclist.StaticData;
		TrainingBenefits current = TrainingManager.Instance.GetCurrentBenefitsForCyclist(data.CyclistId);
		TrainingBenefits previous = TrainingManager.Instance.GetPrevLevelBenefitsForCyclist(data.CyclistId);
		if (current == null || previous == null)
		{
			return;
		}

		titleLabel.text = data.Name + " " + LocalizationManager.Instance.GetLocalizedString("ID_LEVEL") + " " + current.CardLevel;
		int overallNow = Mathf.RoundToInt(cyclist.GetOverallValue());
		riderBefore.SetValues(data, (int)data.LeagueLevel - 1, previous.CardLevel, overallNow - Mathf.RoundToInt((current.FlatBenefit + current.MountainBenefit) / 2f - (previous.FlatBenefit + previous.MountainBenefit) / 2f));
		riderNow.SetValues(data, (int)data.LeagueLevel - 1, current.CardLevel, overallNow);
		flatStats.SetValues("ID_CYCLIST_FLAT", cyclist.StatFlatEaseWithTraining - current.FlatBenefit + previous.FlatBenefit, cyclist.StatFlatEaseWithTraining);
		mountainStats.SetValues("ID_CYCLIST_MOUNTAIN", cyclist.StatMountainEaseWithTraining - current.MountainBenefit + previous.MountainBenefit, cyclist.StatMountainEaseWithTraining);
	}
}
