using UnityEngine;

// The team screen: its pages (team, training, morale...), opened on CURRENT_PAGE
public class TeamManagmentScreen : AbstractScreen
{
	public static int CURRENT_PAGE = 0;

	public PageView TeamPageView;

	public ReplacementController trainingController;

	public MoraleController moraleController;

	public override void TransitionIn()
	{
		base.TransitionIn();
		TeamPageView.GoTo(CURRENT_PAGE);
	}
}
