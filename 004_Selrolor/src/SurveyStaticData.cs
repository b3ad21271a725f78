/*
 * Holds one survey's dates, rewards and per-language links. GetCorrectSurveyLink picks the link
 * for the current UI language. GiveRewards opens the reward modal, and the modal's confirm
 * callback grants both currencies, refreshes the UI, logs analytics and marks the survey id as
 * rewarded.
 */
using UnityEngine;
using System;
using FenvaLin.Player;
using FenvaLin.ServerItems;
using FenvaLin.Localization.Enums;

public class SurveyStaticData  {

    public int Id;
    public DateTime StartDate;
    public DateTime EndDate;
    public int SoftCurrencyReward;
    public int HardCurrencyReward;

    public string SurveyLinkEnglish;
    public string SurveyLinkFrench;
    public string SurveyLinkPolish;
    public string SurveyLinkPortuguese;
    public string SurveyLinkSpanish;
    public string SurveyLinkGerman;
    public string SurveyLinkDanish;
    public string SurveyLinkItalian;
    public string SurveyLinkNorwegian;

    /// <summary>
    /// Languages without a case of their own fall through default, so they get the English link.
    /// </summary>
    public string GetCorrectSurveyLink()
    {
        switch (FenvaLin.Localization.LocalizationManager.Instance.CurrentLanguage)
        {
            case Language.FRENCH:
                return SurveyLinkFrench;
            case Language.DANISH:
                return SurveyLinkDanish;
            case Language.GERMAN:
                return SurveyLinkGerman;
            case Language.ITALIAN:
                return SurveyLinkItalian;
            case Language.NORWEGIAN:
                return SurveyLinkNorwegian;
            case Language.POLISH:
                return SurveyLinkPolish;
            case Language.PORTUGUESE:
                return SurveyLinkPortuguese;
            case Language.SPANISH:
                return SurveyLinkSpanish;
            default:
            case Language.ENGLISH:
                return SurveyLinkEnglish;
        }
    }

    /// <summary>
    /// Fields are copied into locals so the callbacks use the values from when GiveRewards was
    /// called, even if the fields change before the player confirms.
    /// </summary>
    public void GiveRewards()
    {
        int softReward = SoftCurrencyReward;
        int hardReward = HardCurrencyReward;
        int id = Id;

        (ScreenManager.Instance as FENVALINScreenManager).SurveyRewardModal.Setup(() =>
        {
            // Stays up while the grant runs and is hidden in the AddCurrencies callback.
            Helpers.ShowWaitingPopup(true);
            PlayerInventory.Instance.AddCurrencies(softReward, hardReward, (allOk) =>
            {
                Helpers.ShowWaitingPopup(false);
                (ScreenManager.Instance as FENVALINScreenManager).refreshUI();

                // Removing the underscore sends the names CSOFT and CHARD, and both events are
                // logged even when an amount is zero.
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "C_SOFT".Replace("_", String.Empty), softReward, "Reward", "SurveyFilledReward");
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "C_HARD".Replace("_", String.Empty), hardReward, "Reward", "SurveyFilledReward");

                // Comes last, inside the grant callback, so the survey is recorded only after
                // AddCurrencies has answered.
                PlayerProfile.Instance.SetSurveyRewardsGiven(id);


            });
        }, softReward, hardReward);
    }
}
