/*
 * Shows the end-of-season league result in a modal. Setup picks one of four title and description
 * pairs by outcome. It fills {1} with the coloured league name and {2} with a fans value read from
 * league static data. It then loads the league badge, shows or hides each currency reward, toggles
 * the laurels and opens the modal. The click callback stored by Setup is run later by
 * CustomConfirm, after the base confirm handler.
 */
using UnityEngine;
using System;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.Localization;
using Selrolor.Belvinia.Entities;
using TMPro;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class LeagueRewardsModal : AbstractModalController
{
	[SerializeField] private TextMeshProUGUI titleLabel;
	[SerializeField] private TextMeshProUGUI descriptionLabel;
	[SerializeField] private TextMeshProUGUI softCurrencyLabel;
	[SerializeField] private TextMeshProUGUI hardCurrencyLabel;
	[SerializeField] private GameObject laurels;
	[SerializeField] private Image badge;

	/// <summary>
	/// Set by Setup and invoked by CustomConfirm; it stays null if Setup was never called or was
	/// given null.
	/// </summary>
	private Action clickCallbackDelegate;

    public void Setup (Action clickCallback, League playerLeague, BelviniaLeagueReward rewardData, bool isBetterReward, bool wasDemoted, bool noLeagueBefore = false)
    {
        clickCallbackDelegate = clickCallback;

        // Stays 0 when the player has no league or no static entry has a LeagueInternalName equal
        // to the league's Name.
        int minPlayerFansToConsiderPromotion = 0;
        if (playerLeague != null)
        {
            BelviniaLeagueStaticData group = Singleton<GameDataManager>.Instance.LeagueStaticDataList.Find(l => l.LeagueInternalName.Equals(playerLeague.Name));
            minPlayerFansToConsiderPromotion = (group != null) ? group.HeadToHeadMatchFansReward : 0;
        }

        // Demotion is checked first, so it wins even when isBetterReward is also true.
        if (wasDemoted)
        {
            titleLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString ("ID_LEAGUE_DEMOTED_POPUP_TITLE");
            descriptionLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString ("ID_LEAGUE_DEMOTED_POPUP_DESCRIPTION").Replace("{1}", GetColouredLeagueName(playerLeague)).Replace("{2}", minPlayerFansToConsiderPromotion.ToString());
        }
        else if (isBetterReward && rewardData.SoftCurrencyReward <= 0 && rewardData.HardCurrencyReward <= 0 && !noLeagueBefore)
        {
            titleLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_PROMOTED_BACK_NEW_LEAGUE_POPUP_TITLE");
            descriptionLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_PROMOTED_BACK_NEW_LEAGUE_POPUP_DESCRIPTION").Replace("{1}", GetColouredLeagueName(playerLeague)).Replace("{2}", minPlayerFansToConsiderPromotion.ToString());
        }
        else if (isBetterReward)
        {
            titleLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_REWARDS_NEW_LEAGUE_POPUP_TITLE");
            descriptionLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_REWARDS_NEW_LEAGUE_POPUP_DESCRIPTION").Replace("{1}", GetColouredLeagueName(playerLeague)).Replace("{2}", minPlayerFansToConsiderPromotion.ToString());
        }
        else
        {
            titleLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_REWARDS_POPUP_TITLE");
            descriptionLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_REWARDS_POPUP_DESCRIPTION").Replace("{1}", GetColouredLeagueName(playerLeague)).Replace("{2}", minPlayerFansToConsiderPromotion.ToString());
        }

		// The badge sprite is named after the league, or "Trainee" when the player has no league.
		SpriteLoader.LoadSprite (badge, "leagues-badges-gfx", playerLeague != null ? playerLeague.Name : "Trainee", false, false);

        softCurrencyLabel.text = rewardData.SoftCurrencyReward.ToString();
        hardCurrencyLabel.text = rewardData.HardCurrencyReward.ToString();

        // Each amount's grandparent container is hidden when its reward is zero or less. Example:
        // soft 0 and hard 10 show only the hard-currency row.
        softCurrencyLabel.transform.parent.parent.gameObject.SetActive(rewardData.SoftCurrencyReward > 0);
        hardCurrencyLabel.transform.parent.parent.gameObject.SetActive(rewardData.HardCurrencyReward > 0);

        // Laurels need a better reward and no demotion, matching the two promotion branches above.
        laurels.SetActive(isBetterReward && !wasDemoted);

        Open();
    }

    /// <summary>
    /// Wraps the localized league name in a TextMeshPro yellow color tag; with no league it returns
    /// the literal "[ERROR]".
    /// </summary>
    private string GetColouredLeagueName(League playerLeague)
    {
        if (playerLeague != null)
            return "<color=yellow>" + BelviniaLeaguesManager.GetLeagueLocalizedName(playerLeague.Name) + "</color>";

        return ("[ERROR]");
    }

    public void CustomConfirm()
    {
        // The base confirm handler runs before the caller's callback.
        onConfirm();
        if (clickCallbackDelegate != null)
            clickCallbackDelegate();
    }

    /// <summary>
    /// Ignores the next screen and the callbacks list and only disables the modal.
    /// </summary>
    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, System.Collections.Generic.List<Action> callbacks = null)
    {
        Disable ();
    }
}
