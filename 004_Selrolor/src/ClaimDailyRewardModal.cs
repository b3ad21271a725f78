/*
 * Modal for claiming a daily reward: setData fills the reward container and two localized texts
 * for the current streak day. Confirming plays a sound, swaps the confirm button for a loader,
 * runs confirmCallback and records the claim step on the profile. StopLoadingAndRestoreButton
 * reverses that swap for the caller.
 */
using Assets.Scripts.Managers.GameEvents;
using System;
using System.Collections.Generic;
using FenvaLin.ResourcesManagement;
using FenvaLin.Shop;
using FenvaLin.Player;
using UnityEngine;
using UnityEngine.UI;

public class ClaimDailyRewardModal : AbstractModalController
{

    [SerializeField]
    private GameObject loader;
    [SerializeField]
    private TMPro.TextMeshProUGUI Message;
    [SerializeField]
    private TMPro.TextMeshProUGUI Inducement;
    [SerializeField]
    private DailyRewardsContainer rewardsContainer;

    /// <summary>
    /// Tracks whether a claim is in progress between onConfirm and StopLoadingAndRestoreButton.
    /// </summary>
    private bool thinking = false;

    /// <summary>
    /// Resets button and loader on every open so a loader left from an earlier claim does not
    /// persist.
    /// </summary>
    public override void Open(UnityEngine.Object param = null)
    {
        base.Open(param);

        confirmButton.gameObject.SetActive(true);
        loader.SetActive(false);
    }

    public override void onConfirm()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");

        thinking = true;
        confirmButton.gameObject.SetActive(false);
        loader.SetActive(true);
        // The callback runs before the step is recorded on the profile.
        confirmCallback();

        Singleton<PlayerProfile>.Instance.SetStepDone("DailyRewardClaimed");
    }

    public void StopLoadingAndRestoreButton()
    {
        thinking = false;
        confirmButton.gameObject.SetActive(true);
        loader.SetActive(false);
    }

    /// <summary>
    /// dayInRow must be a key of currentRewards, since GetRewardText indexes the dictionary with
    /// it; from day 7 on the second inducement text is used.
    /// </summary>
    internal void setData(Dictionary<int, DailyRewardData> currentRewards, int dayInRow)
    {
        rewardsContainer.Setup(currentRewards);

        Message.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_DAILY_REWARDS_POPUP_MESSAGE") + " " + GetRewardText(currentRewards, dayInRow);
        Inducement.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(dayInRow < 7 ? "ID_DAILY_REWARDS_POPUP_INDUCEMENT" : "ID_DAILY_REWARDS_POPUP_INDUCEMENT_2");
    }

    /// <summary>
    /// Checks the reward flags in order and the first true one wins; if none is set the text stays
    /// empty.
    /// </summary>
    private string GetRewardText(Dictionary<int, DailyRewardData> currentRewards, int dayInRow)
    {
        DailyRewardData reward = currentRewards[dayInRow];
        string txt = string.Empty;

        if (reward.isBikeParts)
        {
            // The part type comes from the container's active day entry, not the reward; the
            // localization key is the enum name with "_SINGULAR" when the amount is 1, lowercased.
            var bikePart = (BikePartType)rewardsContainer.GetActiveDayEntry(dayInRow).currentBikePartType;
            txt = reward.bikePartsAmount.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(bikePart.ToString() + (reward.bikePartsAmount == 1 ? "_SINGULAR" : string.Empty)).ToLower();
        }
        else if (reward.isCurrency)
        {
            // Shows the larger amount and labels it hard currency only when soft is less than
            // hard: soft 0 and hard 50 gives "50" plus the hard label, while a tie gets the soft
            // label.
            txt = Mathf.Max(reward.softCurrency, reward.hardCurrency) + " " +  Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(reward.softCurrency < reward.hardCurrency ? "ID_SHOP_HARD_CURRENCY" : "ID_SHOP_SOFT_CURRENCY");
        }
        else if (reward.isBikeSlot)
        {
            txt = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_BIKE_SLOT");
        }
        else if (reward.isCyclist)
        {
            // Takes the first cyclist whose CyclistId equals the reward's cyclistId and shows its
            // name.
            CyclistStaticData cyclist = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find((CyclistStaticData c) =>
            {
                return c.CyclistId.Equals(reward.cyclistId);
            });
            txt = cyclist.Name;
        }
        else if (reward.isPack)
        {
            txt = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(reward.packName);
        }

        return txt;
    }
}
