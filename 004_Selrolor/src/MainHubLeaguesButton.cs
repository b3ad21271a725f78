/*
 * Drives a main-hub button that shows the player's league name, badge and fan score, or a locked
 * panel with a countdown to the next league assignment. Update refreshes the display at most once
 * per second, and only once server time and both league and head-to-head data are ready; until
 * then it shows loading text and retries every frame. Outside that throttle it also asks
 * BelviniaManager to check for season end and update head-to-head on every frame. Clicked forwards
 * to the callback stored by Setup only after both data sets are initialized.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using TMPro;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class MainHubLeaguesButton : MonoBehaviour
{
    [Header("Locked State")]
    [SerializeField]
    private GameObject lockedStateParent;

    [SerializeField]
    private TextMeshProUGUI timerLabel;

    [SerializeField]
    private TextMeshProUGUI timerValue;

    [Header("Default State")]
    [SerializeField]
    private GameObject defaultStateParent;

    [SerializeField]
    private TextMeshProUGUI leagueLabel;

    [SerializeField]
    private Image leagueBadgeImage;

    [SerializeField]
    private TextMeshProUGUI fansLabel;

    private Action clickCallbackDelegate;

    /// <summary>
    /// Seconds until the next refresh; it starts at zero, so the first Update refreshes at once.
    /// </summary>
    private float timerUpdateTimer;

    private void Update()
    {
        timerUpdateTimer -= Time.deltaTime;
        if (timerUpdateTimer <= 0f)
        {
            if (ServerTime.IsUpdated && Singleton<BelviniaManager>.Instance.AllLeaguesDataInitialized() && Singleton<BelviniaManager>.Instance.AllHeadToHeadDataInitialized())
            {
                // Reset only on this branch; the loading branch leaves the timer at or below zero,
                // so readiness is rechecked on every following frame.
                timerUpdateTimer = 1f;
                var leagueData = Singleton<BelviniaManager>.Instance.GetPlayerLeague();
                var leagueRank = Singleton<BelviniaManager>.Instance.GetPlayerLeagueRank();

                // Exactly one panel is visible: the default panel with league info when the player
                // has a league, the locked panel otherwise.
                defaultStateParent.SetActive(leagueData != null);
                lockedStateParent.SetActive(leagueData == null);

                if (leagueData != null)
                {
                    leagueLabel.text = BelviniaLeaguesManager.GetLeagueLocalizedName(leagueData.Name);
                    fansLabel.text = Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetLeagueScore().ToString();
                    FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(leagueBadgeImage, "leagues-badges-gfx", leagueData.Name);
                }

                TimeSpan timeLeft = Singleton<BelviniaManager>.Instance.GetLeagueSeasonEndTime();
                // Removes the {1} placeholder and line breaks from the localized text; the
                // remaining time itself goes in timerValue.
                timerLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_NEXT_ASSIGNMENT_TIME").Replace("{1}", string.Empty).Replace("\n", string.Empty);
                timerValue.text = Helpers.GetTimeLeftString(timeLeft);
                // A negative remaining time means the season end has passed; both labels then show
                // the loading text instead of the countdown.
                if (timeLeft.TotalSeconds < 0.0)
                {
                    timerLabel.text = timerValue.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_LOADING");
                }
            }
            else
            {
                defaultStateParent.SetActive(false);
                lockedStateParent.SetActive(true);
                timerValue.text = timerLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_LOADING");
            }            
        }

        // These run every frame, outside the one-second throttle and whether or not the data is
        // ready.
        Singleton<BelviniaManager>.Instance.CheckLeagueSeasonEnd();
        Singleton<BelviniaManager>.Instance.UpdateHeadToHead();
    }

    public void Setup(Action clickCallback)
    {
        clickCallbackDelegate = clickCallback;
    }

    public void Clicked()
    {
        // Clicks are ignored until both data sets are initialized and Setup has supplied a
        // callback.
        if (Singleton<BelviniaManager>.Instance.AllLeaguesDataInitialized() && Singleton<BelviniaManager>.Instance.AllHeadToHeadDataInitialized() && clickCallbackDelegate != null)
            clickCallbackDelegate();
    }
}
