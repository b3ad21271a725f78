/*
 * Player-controlled cyclist that marks itself as the player's, takes the camera when it holds the
 * followed cyclist's data, and adds point and summit feedback at gates.
 */
using UnityEngine;

public class CyclistPlayer : Cyclist {
    protected override void Awake() {
        // Set before base.Awake so the flag already holds from Awake onward, including in
        // SetupBikeData.
        IsPlayerCyclist = true;
        base.Awake();
    }

    protected override void Start() {
        base.Start();

        // When the camera's followed cyclist carries this Data, the camera switches to this
        // instance.
        if (GameplayController.Instance.GameCamera.CameraFollowedCyclist.Data == Data) {
            GameplayController.Instance.GameCamera.SetCameraFollowedCyclist(this, true, false);
        }
    }

    public override void OnGatePassed(EtapeGateData gateData, int rank, int aquiredMountainPoints, int aquiredSprintPoints) {
        base.OnGatePassed(gateData, rank, aquiredMountainPoints, aquiredSprintPoints);
        // Shows mountain points for mountain gates and sprint points for all other gate types.
        cyclistAnimationHandler.ShowPointsAquiredAnimation(gateData.StaticData.Type, gateData.StaticData.IsMountainGate() ? aquiredMountainPoints : aquiredSprintPoints);
        cyclistSoundsHandler.PlaySoundForPassingSummitByPlayer(gateData, aquiredMountainPoints);
    }
}
