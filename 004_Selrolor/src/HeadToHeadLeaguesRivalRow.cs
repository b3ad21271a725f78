/*
 * Shows one row of the head-to-head rivals list: the player and the rival side by side, with
 * avatars, team parameters, matches played, wins, fans gained or lost, time since the last turn
 * and a live expiration countdown. Build stores the rival and the play callback and fills every
 * label once. Wins and fans are taken from the starting or the challenged side, depending on
 * whether the local profile started the match. Update refreshes only the countdown, about once per
 * second. Refresh swaps only the callback, and PlayTapped passes the stored rival to it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using EasyMobile;
using TMPro;
using System;

public class HeadToHeadLeaguesRivalRow : MonoBehaviour {

    [SerializeField]
    private Color backgroundColor1;

    [SerializeField]
    private Color backgroundColor2;

    [SerializeField]
    private Image backgroundImage;

    [SerializeField]
    private Image playerAvatarImage;

    [SerializeField]
    private TextMeshProUGUI playerNameLabel;

    [SerializeField]
    private TextMeshProUGUI playerParamsLabel;

    [SerializeField]
    private Image rivalAvatarImage;

    [SerializeField]
    private TextMeshProUGUI rivalNameLabel;

    [SerializeField]
    private TextMeshProUGUI rivalParamsLabel;

    [SerializeField]
    Button playButton;

    [SerializeField]
    private TextMeshProUGUI matchesCountLabel;

    [SerializeField]
    private TextMeshProUGUI winsCountLabel;

    [SerializeField]
    private TextMeshProUGUI lastTurnLabel;
    
    [SerializeField]
    private TextMeshProUGUI expirationLabel;

    [SerializeField]
    private TextMeshProUGUI fansEarnedOrLostLabel;

    /// <summary>
    /// Set by Build and read every second by the countdown, so Build must run before the row's
    /// first Update.
    /// </summary>
    private HeadToHeadRivalData rivalReference;

    private Action<HeadToHeadRivalData> startGameCallback;

    /// <summary>
    /// Seconds left before the countdown text is recomputed.
    /// </summary>
    private float expirationLabelUpdateTimer;

    
    public void Build(int index, HeadToHeadRivalData _rivalReference, string faceboookId, Action<HeadToHeadRivalData> _startGameCallback) {


        this.rivalReference = _rivalReference;
        this.startGameCallback = _startGameCallback;

        // Rows alternate colours: even indexes use the first colour, odd indexes the second.
        this.backgroundImage.color = index % 2 == 0 ? this.backgroundColor1 : this.backgroundColor2;

        // Both avatars load asynchronously, and each callback fills its own image through the
        // leagues screen's helper.
        Singleton<FacebookManager>.Instance.LoadProfilePictureWithoutFacebookAPI(faceboookId, delegate (Texture texture)
        {
            HeadToHeadLeaguesScreen.FacebookAvatarLoaded(texture, this.playerAvatarImage);
        });
        Singleton<FacebookManager>.Instance.LoadProfilePictureWithoutFacebookAPI(this.rivalReference.FacebookId, delegate (Texture texture)
        {
            HeadToHeadLeaguesScreen.FacebookAvatarLoaded(texture, this.rivalAvatarImage);
        });

        this.playerNameLabel.text = Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamName;
        this.rivalNameLabel.text = this.rivalReference.Name;
        HeadToHeadLeaguesScreen.SetParamsText(playerParamsLabel, Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeam.GetValueAsInteger(), Selrolor.FenvaLin.BikeManager.GetAverageBikeLevelOfTeam(Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeam),
            Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetLeagueInternalName(), Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetLeagueScore(), true);
        HeadToHeadLeaguesScreen.SetParamsText(rivalParamsLabel, this.rivalReference.TeamRating, Selrolor.FenvaLin.BikeManager.GetAverageBikeLevelOfTeam(this.rivalReference.Team), this.rivalReference.LeagueInternalName, this.rivalReference.FansCount, true);

        // Decides which side of the match data belongs to the local player, which drives the wins
        // and fans shown below.
        bool isPlayerTheFirstToPlay = rivalReference.MatchData.PlayerIdThatStarted.Equals(Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().Id);


        // Counts the matches of both players together. For example, 2 by the starter and 1 by the
        // challenged player against a rematch count of 5 shows 3/5.
        int remachesPlayedCount = rivalReference.MatchData.MatchesPlayedByPlayerThatStarted + rivalReference.MatchData.MatchesPlayedByPlayerThatWasChallenged;

        matchesCountLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_MATCHES") + "\n" + remachesPlayedCount.ToString() + "/" + Singleton<GameDataManager>.Instance.HeadToHeadStaticData.RemachesCount.ToString();

        int playerWinsCount = isPlayerTheFirstToPlay ? rivalReference.MatchData.MatchesWonByPlayerThatStarted : rivalReference.MatchData.MatchesWonByPlayerThatWasChallenged;
        int rivalWinsCount = !isPlayerTheFirstToPlay ? rivalReference.MatchData.MatchesWonByPlayerThatStarted : rivalReference.MatchData.MatchesWonByPlayerThatWasChallenged;
        
        // The rival's wins are written first and the player's wins last.
        winsCountLabel.text = rivalWinsCount.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_WINS") + " " + playerWinsCount.ToString() ;

        bool isPlayerTurn = rivalReference.MatchData.IsPlayerTurn();
        // The play button appears only on the player's turn.
        playButton.gameObject.SetActive(isPlayerTurn);

        TimeSpan timeSinceLastTurn = ServerTime.Now - rivalReference.MatchData.LastTurnDate;
            
        // Whole days are folded into the hours, so 1 day and 3 hours shows 27h.
        lastTurnLabel.text = string.Format("{0}h", Mathf.Abs(timeSinceLastTurn.Hours + (timeSinceLastTurn.Days * 24))) + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_AGO");
        
        // Zeroing the timer makes the call below refresh the countdown at once instead of waiting
        // a second.
        expirationLabelUpdateTimer = 0;
        UpdateExpirationLabel();

        int earnedOrLost = 0;
        if (isPlayerTheFirstToPlay)
        {
            earnedOrLost = rivalReference.MatchData.FansWonOrLostByPlayerThatStarted;
        }
        else
        {
            earnedOrLost = rivalReference.MatchData.FansWonOrLostByPlayerThatWasChallenged;
        }

        // Zero shows a bare 0. Otherwise the earned or lost text is followed by the absolute
        // amount in a green or red rich-text colour tag, so -40 shows the lost text and 40 in red.
        if(earnedOrLost == 0)
        {
            fansEarnedOrLostLabel.text = "0";
        }
        else
        {
            string fansWonOrLostString = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(earnedOrLost > 0 ? "ID_EARNED" : "ID_LOST");
            string colorHexCode = earnedOrLost > 0 ? "green" : "red";

            fansEarnedOrLostLabel.text = fansWonOrLostString + " <color=" + colorHexCode + ">" + Mathf.Abs(earnedOrLost) + "</color>";
        }
    }

    /// <summary>
    /// Only the callback is replaced; the labels keep what Build wrote.
    /// </summary>
    public void Refresh (Action<HeadToHeadRivalData> _startGameCallback)
    {
        this.startGameCallback = _startGameCallback;
    }

    private void Update()
    {
        UpdateExpirationLabel();
    }

    private void UpdateExpirationLabel()
    {
        // The timer counts down by frame time and is reset to 1 second, which limits the text to
        // one refresh per second.
        expirationLabelUpdateTimer -= Time.deltaTime;

        if(expirationLabelUpdateTimer <= 0)
        {
            expirationLabelUpdateTimer = 1;

            TimeSpan timeToExpiration = rivalReference.MatchData.ExpirationDate - ServerTime.Now;
            if (timeToExpiration.TotalSeconds > 0)
            {
                // Days are folded into the hours, so 1 day, 2 hours, 5 minutes and 9 seconds reads
                // 26:05:09.
                expirationLabel.text = string.Format("{0}:{1:D2}:{2:D2}", Mathf.Abs(timeToExpiration.Hours + (timeToExpiration.Days * 24)), Mathf.Abs(timeToExpiration.Minutes), Mathf.Abs(timeToExpiration.Seconds));
            }
            else
            {
                expirationLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_EXPIRED");
            }
        }
    }

    
    /// <summary>
    /// Hands this row's rival to the callback most recently set by Build or Refresh.
    /// </summary>
    public void PlayTapped ()
    {
        startGameCallback(rivalReference);
    }
    
    public void SimulateRivalPlaying ()
    {
   
    }
}
