/*
 * Tracks sound state for one cyclist. Update drives a looping heartbeat sound that it starts and
 * stops, and three summit-sound flags that each clear themselves four seconds after being set.
 * Update must run once per frame because the timers count down by Time.deltaTime. Reset restores
 * every flag and timer so the handler can be reused within the same race.
 */
using UnityEngine;

public class CyclistSoundsHandler {

	private Cyclist cyclist;
	private bool isHeartbeatSoundPlaying;
	private bool isGenericSummitSoundPlaying;
	private bool isPlayerSpecificSummitSound1Playing;
	private bool isPlayerSpecificSummitSound2Playing;

	private float genericSummitSoundTimer = 4f;
	private float playerSpecificSummitSound1Timer = 4f;
	private float playerSpecificSummitSound2Timer = 4f;

	public CyclistSoundsHandler(Cyclist _cyclist) {
		cyclist = _cyclist;
	}

	public void Setup() {

	}

	// Reset data in order to use it again more than one time in same Vuelta
	public void Reset() {
		isHeartbeatSoundPlaying = false;
		isGenericSummitSoundPlaying = false;
		isPlayerSpecificSummitSound1Playing = false;
		isPlayerSpecificSummitSound2Playing = false;
		genericSummitSoundTimer = 4f;
		playerSpecificSummitSound1Timer = 4f;
		playerSpecificSummitSound2Timer = 4f;
	}

	public void Update() {
	
		// Count down to remove parts like "You only point, they go hard with you" once already said
		if (isGenericSummitSoundPlaying) {
			// When a timer runs out it is reloaded to 4, so the next play gets the full four
			// seconds.
			genericSummitSoundTimer -= Time.deltaTime;
			if (genericSummitSoundTimer <= 0f) {
				genericSummitSoundTimer = 4f;
				isGenericSummitSoundPlaying = false;
			}
		}

		if (isPlayerSpecificSummitSound1Playing) {
			playerSpecificSummitSound1Timer -= Time.deltaTime;
			if (playerSpecificSummitSound1Timer <= 0f) {
				isPlayerSpecificSummitSound1Playing = false;
				playerSpecificSummitSound1Timer = 4f;
			}
		}

		if (isPlayerSpecificSummitSound2Playing) {
			playerSpecificSummitSound2Timer -= Time.deltaTime;
			if (playerSpecificSummitSound2Timer <= 0f) {
				isPlayerSpecificSummitSound2Playing = false;
				playerSpecificSummitSound2Timer = 4f;
			}
		}

		// Start or end heartbeat sound insistently
		if (isHeartbeatSoundPlaying) {
			// The heartbeat stops as soon as any condition fails: the camera follows another
			// cyclist, the heartbeat drops below 120, or the cyclist finishes. Pausing alone does
			// not stop it.
			if (cyclist != GameplayController.Instance.GameCamera.CameraFollowedCyclist || cyclist.Heartbeat < 120f || cyclist.Finished) {
				Singleton<SoundManager>.Instance.StopSound("HEARTBEAT");
				isHeartbeatSoundPlaying = false;
			}
		} else {
			// Starting needs all four conditions, including not being paused. The flag then keeps
			// the looping sound from being restarted every frame.
			if (cyclist == GameplayController.Instance.GameCamera.CameraFollowedCyclist && cyclist.Heartbeat >= 120f && !cyclist.Finished && !GameplayController.Instance.IsPaused()) {
				Singleton<SoundManager>.Instance.PlaySound("HEARTBEAT", true);
				isHeartbeatSoundPlaying = true;
			}
		}
	}

	public void PlayGateSounds(EtapeGateType gateType) {
	}

	public void PlaySoundForPassingSummitByPlayer(EtapeGateData gateData, int aquiredMountainPoints) {

	}
}
