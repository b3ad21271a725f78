/*
 * Fills one row of a cyclist's morale table. The caller picks one of two alternating background
 * colors, and influences that come from item cards get a third color. The row shows the points
 * value looked up for the influence type in the shared game data, the count passed in, and a
 * localized name. The two static overloads turn either an item type or an influence type into a
 * localized display name, and Setup uses the influence-type one.
 */
using TMPro;
using FenvaLin.Localization;
using UnityEngine;
using UnityEngine.UI;

public class CyclistDetailsMoraleTableCell : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI pointsLabel;
    [SerializeField] private TextMeshProUGUI quantityLabel;
    [SerializeField] private TextMeshProUGUI nameLabel;
    [SerializeField] private Image background;
    [SerializeField] private Color defaultBackgroundColor1;
    [SerializeField] private Color defaultBackgroundColor2;
    [SerializeField] private Color specialBackgroundColor;

    /// <summary>
    /// backgroundColor selects a stripe rather than holding a color: true picks the first default
    /// color and false the second, so callers can alternate it per row index.
    /// </summary>
    public void Setup(bool backgroundColor, MoraleInfluenceType type, int quantity)
    {
        background.color = backgroundColor ? defaultBackgroundColor1 : defaultBackgroundColor2;

        // Runs after the stripe color is set, so an item-card influence always overrides it
        // whatever backgroundColor was.
        if (MoraleInfluenceTypeHelper.IsInfluenceFromItemCard(type))
        {
            background.color = specialBackgroundColor;
        }

        // The points come from the per-type value in GameDataManager, not from quantity, so the
        // points label shows one influence's worth while quantityLabel shows how many times it
        // applied.
        var sum = Singleton<GameDataManager>.Instance.MoraleInfluences[type];

        // Only positive sums get an explicit plus sign, because a negative sum already prints its
        // own minus: 5 shows "+5", -3 shows "-3" and 0 shows "0".
        pointsLabel.text = (sum > 0 ? "+" : string.Empty) + sum;
        quantityLabel.text = "x" + quantity;
        nameLabel.text = GetMoraleInfluenceName(type);
    }

    /// <summary>
    /// Maps inventory item types to localization keys of the ID_MORALE_ form; Setup does not call
    /// this overload.
    /// </summary>
    public static string GetMoraleInfluenceName(MoraleItemType itemType)
    {
        var localizedString = string.Empty;

        switch (itemType)
        {
            case MoraleItemType.ATTENTION_FROM_DIRECTOR:
            // The default label shares the director branch, so any item type without its own case
            // shows the director attention text.
            default:
                localizedString = "ID_MORALE_ATTENTION_FROM_DIRECTOR";
                break;
            case MoraleItemType.SPA:
                localizedString = "ID_MORALE_SPA";
                break;
            case MoraleItemType.SPONSOR:
                localizedString = "ID_MORALE_SPONSOR";
                break;
            case MoraleItemType.PRESS_CONFERENCE:
                localizedString = "ID_MORALE_PRESS_CONFERENCE";
                break;
        }

        return LocalizationManager.Instance.GetLocalizedString(localizedString);
    }

    /// <summary>
    /// Maps influence types to ID_MORALE_NAME_ keys, covering the item-card influences as well as
    /// the race and training events. Setup uses this overload because it passes a
    /// MoraleInfluenceType.
    /// </summary>
    public static string GetMoraleInfluenceName(MoraleInfluenceType type)
    {
        var localizedString = string.Empty;

        switch (type)
        {
            case MoraleInfluenceType.ATTENTION_FROM_DIRECTOR:
                localizedString = "ID_MORALE_NAME_ATTENTION_FROM_DIRECTOR";
                break;
            case MoraleInfluenceType.SPONSOR:
                localizedString = "ID_MORALE_NAME_SPONSOR";
                break;
            case MoraleInfluenceType.SPA:
                localizedString = "ID_MORALE_NAME_SPA";
                break;
            case MoraleInfluenceType.PRESS_CONFERENCE:
                localizedString = "ID_MORALE_NAME_PRESS_CONFERENCE";
                break;
            case MoraleInfluenceType.PERFECT_NIGHT_SLEEP:
                localizedString = "ID_MORALE_NAME_PERFECT_NIGHT_SLEEP";
                break;
            case MoraleInfluenceType.FINISHED_PHYSICAL_TRAINING:
                localizedString = "ID_MORALE_NAME_FINISHED_PHYSICAL_TRAINING";
                break;
            case MoraleInfluenceType.TEAM_ON_TOP_OF_TEAM_RANKING_BIG_COMPETITION:
                localizedString = "ID_MORALE_NAME_TEAM_ON_TOP_OF_TEAM_RANKING_BIG_COMPETITION";
                break;
            case MoraleInfluenceType.WON_PREVIOUS_STAGE_BIG_COMPETITION:
                localizedString = "ID_MORALE_NAME_WON_PREVIOUS_STAGE_BIG_COMPETITION";
                break;
            case MoraleInfluenceType.WEARING_A_JERSEY_BIG_COMPETITION:
                localizedString = "ID_MORALE_NAME_WEARING_A_JERSEY_BIG_COMPETITION";
                break;
            case MoraleInfluenceType.PROFILE_OF_STAGE_COMPATIBLE_WITH_SPECIALITY:
                localizedString = "ID_MORALE_NAME_PROFILE_OF_STAGE_COMPATIBLE_WITH_SPECIALITY";
                break;
            case MoraleInfluenceType.FIRST_ON_GATE:
                localizedString = "ID_MORALE_NAME_FIRST_ON_GATE";
                break;
            case MoraleInfluenceType.SUCCESSFUL_ESCAPE:
                localizedString = "ID_MORALE_NAME_SUCCESSFUL_ESCAPE";
                break;
            case MoraleInfluenceType.ESCAPE_CACHED:
                localizedString = "ID_MORALE_NAME_ESCAPE_CACHED";
                break;
        }
        
        // Both overloads resolve the key through LocalizationManager at call time, so the text
        // follows the current language whenever a row is set up.
        return LocalizationManager.Instance.GetLocalizedString(localizedString);
    }
}
