using UnityEngine;

// Asks to confirm putting a rider into the team in place of another (or swapping two riders of the team)
public class ChangeCardsModalController : AbstractModalController
{
	[SerializeField]
	private CyclistCardView cardOut;
	[SerializeField]
	private CyclistCardView cardIn;

	public bool Swap { get; private set; }

	public void setData(CyclistData cyclistIn, CyclistData cyclistOut, bool swap, int teamId)
	{
		Swap = swap;
		cardIn.buildCard(cyclistIn, true);
		if (cyclistOut != null)
		{
			cardOut.buildCard(cyclistOut, true);
		}
	}
}
