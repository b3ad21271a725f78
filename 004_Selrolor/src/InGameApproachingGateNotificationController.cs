/*
 * Plays an approaching-gate notice once for each mountain or sprint gate as the gates come up
 * along the course. It records the highest tile handled, so a gate at or behind that tile is
 * ignored. For a new gate it plays the animation, may advance a tutorial step, shows the gate's
 * category icon, drops fast-forward back to speed 1 and, in performance mode, stops the particles.
 */
using Tutorial;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;

public class InGameApproachingGateNotificationController : MonoBehaviour
{
	[SerializeField]
	private Image icon;
	[SerializeField]
	private Sprite defaultIcon;
	[SerializeField]
	private Animator animator;
	[SerializeField]
	private CanvasParticleEmitter particles;

	/// <summary>
	/// Starts below any tile position, so a first gate at tile 0 still passes. After tile 120 is
	/// handled, gates at tile 120 or lower are skipped.
	/// </summary>
	private int gatesHandledForTile = -1;

	public void ShowNotification(EtapeGateData forGate)
	{
		if (forGate == null || forGate.StaticData == null)
		{
			return;
		}

		if (gatesHandledForTile < forGate.StaticData.TilePosition)
		{
			if (!forGate.StaticData.IsMountainGate() && !forGate.StaticData.IsSprintGate())
			{
				return;
			}

			gatesHandledForTile = forGate.StaticData.TilePosition;

			animator.Play("ApproachingGate");

			var tutorialData = Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData;
			if (tutorialData != null && tutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE && tutorialData.CurrentStep == 18)
			{
				tutorialData.NextStep();
			}
			icon.sprite = defaultIcon;
			string spriteBankName = GameplayController.Instance.CompetitionType == CompetitionType.FENVALIN ? "minimapgates-fenvalin" : "minimapgates-lv";
			string spriteName = null;
			switch (forGate.StaticData.Type)
			{
			case EtapeGateType.GATE_TYPE_MOUNTAIN_4:
				spriteName = "4";
				break;
			case EtapeGateType.GATE_TYPE_MOUNTAIN_3:
				spriteName = "3";
				break;
			case EtapeGateType.GATE_TYPE_MOUNTAIN_2:
				spriteName = "2";
				break;
			case EtapeGateType.GATE_TYPE_MOUNTAIN_1:
				spriteName = "1";
				break;
			case EtapeGateType.GATE_TYPE_MOUNTAIN_HC:
				spriteName = "5";
				break;
			}
			// Types outside the switch above keep the default icon set earlier.
			if (spriteName != null)
			{
				SpriteLoader.LoadSprite(icon, spriteBankName, spriteName, false, false);
			}

			// Only a speed above 1 is reset, and the bottom bar's label is refreshed to show the
			// new speed.
			if (GameplayController.Instance.GetFastForwardingSpeed() > 1f)
			{
				GameplayController.Instance.SetFastForwardingSpeed(1f);
				GameplayUI.Instance.BottomUI.SetFastForwardingLabel();
			}

			if (Singleton<Controller>.Instance.ShouldOptimizePerformance)
			{
				particles.StopEmitter();
			}
		}
	}
}
