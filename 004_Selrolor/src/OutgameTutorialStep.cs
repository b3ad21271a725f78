/// <summary>
/// Names five outgame tutorial steps, valued in ascending multiples of three.
/// </summary>
public enum OutgameTutorialStep
{
	OUTGAME_I = 3,
	OUTGAME_II = 6,
	OUTGAME_III = 9,
	OUTGAME_IV = 12,
	OUTGAME_V = 15
}
