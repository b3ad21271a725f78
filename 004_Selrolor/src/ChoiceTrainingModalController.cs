using System;
using FenvaLin.Localization;
using TMPro;
using UnityEngine;

// Asks to confirm training a rider: the rider now and after the training, the skills he gains, the price and the time it takes
public class ChoiceTrainingModalController : AbstractModalController
{
	public Action closeCallback;

	[SerializeField]
	private TextMeshProUGUI titleLabel;
	[SerializeField]
	private TextMeshProUGUI priceLabel;
	[SerializeField]
	private TextMeshProUGUI timeLabel;
	[SerializeField]
	private CyclistTraningModalRider riderNow;
	[SerializeField]
	private CyclistTraningModalRider riderAfter;
	[SerializeField]
	private CyclistTrainingModalStats flatStats;
	[SerializeField]
	private CyclistTrainingModalStats mountainStats;

	public void setData(CyclistData cyclist)
	{
		CyclistStaticData data = cyclist.StaticData;
		TrainingBenefits current = TrainingManager.Instance.GetCurrentBenefitsForCyclist(data.CyclistId);
		TrainingBenefits next = TrainingManager.Instance.GetNextLevelBenefitsForCyclist(data.CyclistId);
		if (current == null || next == null)
		{
			return;
		}

		titleLabel.text = data.Name + " " + LocalizationManager.Instance.GetLocalizedString("ID_TRAIN");
		riderNow.SetValues(data, (int)data.LeagueLevel - 1, current.CardLevel, Mathf.RoundToInt(cyclist.GetOverallValue()));
		riderAfter.SetValues(data, (int)data.LeagueLevel - 1, next.CardLevel, Mathf.RoundToInt(cyclist.GetOverallValueAfterTraining(current, next)));
		flatStats.SetValues("ID_CYCLIST_FLAT", cyclist.StatFlatEaseWithTraining, cyclist.StatFlatEaseWithTraining + next.FlatBenefit - current.FlatBenefit);
		mountainStats.SetValues("ID_CYCLIST_MOUNTAIN", cyclist.StatMountainEaseWithTraining, cyclist.StatMountainEaseWithTraining + next.MountainBenefit - current.MountainBenefit);

		priceLabel.text = TrainingManager.Instance.GetCostOfTraining(data).ToString();
		TrainingStaticData training = TrainingManager.Instance.TrainingStaticDataList[(int)data.LeagueLevel - 1][next.CardLevel - 1];
		timeLabel.text = Helpers.GetTimeLeftString((int)training.DurationInSeconds);
	}

	public override void Close(UnityEngine.Object param = null)
	{
		if (!opened)
		{
			return;
		}
		base.Close(param);
		if (closeCallback != null)
		{
			closeCallback();
		}
	}
}
