using UnityEngine;
using UnityEngine.UI;

// The daily challenge's team page: the team to race with (its replacements on the same page) and the button that
// races the challenge with it (a tour ticket; none left opens the play pass offer).
public class DailyChallengeTeamSelectionScreen : MonoBehaviour
{
    public DailyChallengeScreen DailyChallengeScreen;
    public TeamController TeamController;
    public Button PlayButton;

    public bool InReplace { get; private set; }

    private NotEnoughStaminaModalController _NotEnoughStaminaModal;
    private NotEnoughStaminaModalController NotEnoughStaminaModal
    {
        get
        {
            if (_NotEnoughStaminaModal == null && ModalManager.Instance != null)
            {
                _NotEnoughStaminaModal = ModalManager.Instance.GetModal<NotEnoughStaminaModalController>("NotEnoughStaminaModal");
            }
            return _NotEnoughStaminaModal;
        }
    }

    public void Build()
    {
        TeamController.changeEnvironmentCallback = TeamPageChanged;
    }

    public void ForceRefresh()
    {
        DailyChallengeData challenge = Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentDailyChallengeData;
        // the participation rewards the races of the day have reached are given as the page shows them
        if (challenge != null && challenge.GetParticipationRewardToClaim() != null)
        {
            challenge.ClaimParticipationReward(null);
        }
        PlayButton.interactable = challenge != null && challenge.CanLaunchStage();
        PlayButton.onClick.RemoveAllListeners();
        PlayButton.onClick.AddListener(Play);
    }

    public void ToTeamManagement()
    {
        TeamController.ToTeamManagment(true);
    }

    public void BackToTeamManagement()
    {
        TeamController.ToTeamManagment(false);
    }

    public void OpenPlaypassModal()
    {
        NotEnoughStaminaModal.SetModalType();
        ScreenManager.Instance.OpenInteractiveElement(NotEnoughStaminaModal);
    }

    private void TeamPageChanged(TeamController teamController)
    {
        InReplace = teamController.inReplace;
        DailyChallengeScreen.ShowButtons(!InReplace);
    }

    private void Play()
    {
        // the daily challenge screen asks for the race, or opens the play pass offer when no tour ticket is left
        if (!DailyChallengeScreen.ToGame())
        {
            return;
        }

        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        MultiplayerStateData multiplayerData = Singleton<GameDataManager>.Instance.MultiplayerStateData;
        // the first race of the day's challenge starts it: the player enters its leaderboard with a zero score
        if (!multiplayerData.CurrentDailyChallengeData.IsStarted)
        {
            multiplayerData.StartDailyChallenge();
            multiplayerData.CurrentDailyChallengeData.FetchCurrentLeaderboardsAndRanks(multiplayerData.CurrentDailyChallengeData.SubmitZeroScores);
        }
        multiplayerData.LaunchDailyChallenge(TeamController.currentTeamID);
    }
}
