using UnityEngine;

// The team screen: its pages (team, training, morale...), opened on CURRENT_PAGE; shows the benefits of each finished training in turn
public class TeamManagmentScreen : AbstractScreen
{
	public static int CURRENT_PAGE = 0;

	public PageView TeamPageView;

	public ReplacementController trainingController;

	public MoraleController moraleController;

	private BenefitsTrainingModalController _BenefitsTrainingModal;
	private BenefitsTrainingModalController BenefitsTrainingModal
	{
		get
		{
			if (_BenefitsTrainingModal == null && ModalManager.Instance != null)
			{
				_BenefitsTrainingModal = ModalManager.Instance.GetModal<BenefitsTrainingModalController>("BenefitsTrainingModal");
			}
			return _BenefitsTrainingModal;
		}
	}

	public override void TransitionIn()
	{
		base.TransitionIn();
		TeamPageView.GoTo(CURRENT_PAGE);
	}

	void Update()
	{
		TrainingManager trainingManager = Singleton<TrainingManager>.Instance;
		System.Collections.Generic.List<CyclistData> queue = trainingManager.TrainingPopupsQueueFromSpeedUp.Count > 0 ? trainingManager.TrainingPopupsQueueFromSpeedUp : trainingManager.TrainingPopupsQueue;
		if (queue.Count > 0 && BenefitsTrainingModal != null && !BenefitsTrainingModal.gameObject.activeInHierarchy)
		{
			BenefitsTrainingModal.setData(queue[0]);
			queue.RemoveAt(0);
			ScreenManager.Instance.OpenInteractiveElement(BenefitsTrainingModal);
		}
	}
}
