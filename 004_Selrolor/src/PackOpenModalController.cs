/*
 * Shows the result of opening a pack. setData sets the title and passes the reward and a click
 * callback to every reward card. OnRewardCardClick shows the confirm button once every active card
 * has been pressed. Pressing the cyclist card stores a message in visibleContent, which Update
 * reveals one character per frame, and closing refreshes the screen manager's top UI.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.Localization;
using Selrolor.Belvinia.Entities;

public class PackOpenModalController : AbstractModalController
{
    [Header("Animation")]
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Content;
    public List<ShopPackRewardCardView> RewardCards;

    private ShopPackReward packReward;
    private string visibleContent;

    public override void Open(UnityEngine.Object param = null)
    {
        base.Open(param);

        confirmButton.gameObject.SetActive(false);
        // The callback is cleared, and the button stays hidden until OnRewardCardClick finds all
        // active cards pressed.
        confirmCallback = null;
    }

    public override void Close(UnityEngine.Object param = null)
    {
        base.Close(param);
        (ScreenManager.Instance as FENVALINScreenManager).topUI.refresh();
    }

    protected override void Update()
    {
        base.Update();
        // Adds one character per frame, so a 40-character message takes 40 frames. This relies on
        // setData first resetting Content to empty.
        if (visibleContent != null && visibleContent.Length > Content.text.Length)
            Content.text = visibleContent.Substring(0, Content.text.Length + 1);
    }

    #region data setup

    internal void setData(string name, uint rarityId, ShopPackReward _packReward)
    {
        packReward = _packReward;
        Title.text = Singleton<LocalizationManager>.Instance.GetLocalizedString(name);
        Content.text = visibleContent = string.Empty;
        confirmButton.gameObject.SetActive(false);
        for (int i = 0; i < RewardCards.Count; i++)
        {
            // Each card receives its position as a uint index along with the shared reward and
            // rarity.
            RewardCards[i].Init(packReward, (uint)i, rarityId, OnRewardCardClick);
        }
    }

    #endregion

    #region callbacks

    public void OnRewardCardClick()
    {
        bool canClose = true;
        Singleton<SoundManager>.Instance.PlaySound("REPLACE_CYCLIST");
        for (int i = 0; i < RewardCards.Count; i++)
        {
            // Inactive cards count as done; with two of three cards active, the button appears
            // after both active ones are pressed.
            canClose = canClose && (RewardCards[i].IsPressed || !RewardCards[i].GameObject.activeSelf);
            if (RewardCards[i].Type == ShopPackRewardCardView.RewardCardViewType.Cyclist && RewardCards[i].IsPressed)
            {
                // With no cyclist data a fixed message is shown; otherwise the key is built from
                // the cyclist id and formatted with the cyclist's name.
                visibleContent = packReward.cyclistData == null ? 
                    Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_NO_CYCLIST_IN_PACK") : 
                    string.Format(Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_PACK_REWARD_CYCLIST_" + packReward.cyclistData.CyclistId), packReward.cyclistData.Name);
            }
        }
        confirmButton.gameObject.SetActive(canClose);
    }
    #endregion

}
