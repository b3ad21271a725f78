using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The weekly event's start box: how many of its stages the player has raced, and the button that races the next
// one with the team selected on the weekly screen (a tour ticket each; none left opens the play pass offer).
public class WeeklyEventLaunchStage : MonoBehaviour
{
    public TournamentType TournamentType;

    public WeeklyScreen WeeklyScreen;
    public Button LaunchButton;
    public TextMeshProUGUI ParticipationsLabel;

    public void ForceRefresh()
    {
        MultiEventData data = Singleton<GameDataManager>.Instance.MultiplayerStateData.GetMultiEventData(TournamentType);
        if (data == null)
        {
            return;
        }

        // the participation rewards the stages raced have reached are given as the box shows the participations
        if (data.GetParticipationRewardToClaim() != null)
        {
            data.ClaimParticipationReward(null);
        }
        ParticipationsLabel.text = data.StageParticipations + "/" + data.StaticData.MaxStageParticipations;
        LaunchButton.interactable = data.CanLaunchStage();
        LaunchButton.onClick.RemoveAllListeners();
        LaunchButton.onClick.AddListener(Launch);
    }

    public void Launch()
    {
        // the weekly screen asks for the race, or opens the play pass offer when no tour ticket is left
        if (!WeeklyScreen.toGame())
        {
            return;
        }

        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        MultiplayerStateData multiplayerData = Singleton<GameDataManager>.Instance.MultiplayerStateData;
        MultiEventData data = multiplayerData.GetMultiEventData(TournamentType);
        // the first stage raced starts the player's event: it enters the event's leaderboards with zero scores
        if (data != null && !data.IsStarted)
        {
            multiplayerData.StartEvent(TournamentType);
            data.FetchCurrentLeaderboardsAndRanks(data.SubmitZeroScores);
        }
        multiplayerData.LaunchStage(TournamentType, WeeklyScreen.teamController.currentTeamID);
    }
}
