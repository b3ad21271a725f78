/*
 * Fills one row of a cyclist's statistics table for a single competition. The background stripe
 * switches to a special color pair when the best rank is first place. The row shows the rank text,
 * the competition name with a localized participation count under it, and an optional logo that
 * changes how much room the name gets.
 */
using System;
using TMPro;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;

public class CyclistDetailsStatistisTableCell : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI competitionNameLabel;
    [SerializeField] private TextMeshProUGUI bestRankLabel;
    [SerializeField] private Image background;
    [SerializeField] private Image logo;
    [SerializeField] private Color defaultBackgroundColor1;
    [SerializeField] private Color defaultBackgroundColor2;
    [SerializeField] private Color specialBackgroundColor1;
    [SerializeField] private Color specialBackgroundColor2;
    
    public void Setup(bool backgroundColor, int bestRank, int participationCount, int competitionId)
    {
        if(bestRank == 1)
        {
            background.color = backgroundColor ? specialBackgroundColor1 : specialBackgroundColor2;
        } else
        {
            background.color = backgroundColor ? defaultBackgroundColor1 : defaultBackgroundColor2;
        }

        // A rank of zero or below means no result and shows "-". Rank 1 is wrapped in a
        // TextMeshPro color tag, and other ranks use Helpers.GetRankText unchanged.
        if (bestRank <= 0)
        {
            bestRankLabel.text = "-";
        } else if (bestRank == 1)
        {
            bestRankLabel.text = "<color=#FFD400FF>" + Helpers.GetRankText(bestRank) + "</color>";
        } else
        {
            bestRankLabel.text = Helpers.GetRankText(bestRank);
        }

        var staticData = Singleton<GameDataManager>.Instance.CareerStateData.FindCompetitionStaticData(competitionId);
        var text = staticData.Name;

        // The localized participation string must contain "{1}", which is replaced with the count,
        // so 4 participations puts "4" in its place, shown on a second, grey-tagged line.
        competitionNameLabel.text = text + "\n<color=#B7B7B7>" + LocalizationManager.Instance.GetLocalizedString("ID_STATISTICS_PARTICIPATIONS").Replace("{1}" , participationCount.ToString()) + "</color>";
        // With no logo name, the logo is hidden and the label starts at 5% of the row width.
        // Otherwise it starts at 20% to leave room for the logo loaded from its asset bundle.
        if (staticData.LogoImageName == null || staticData.LogoImageName == string.Empty)
        {
            competitionNameLabel.rectTransform.anchorMin = new Vector2(0.05f, 0f);
            logo.gameObject.SetActive(false);

        } else
        {
            competitionNameLabel.rectTransform.anchorMin = new Vector2(0.2f, 0f);
            logo.gameObject.SetActive(true);
            SpriteLoader.LoadSprite(logo, staticData.LogoImageAssetBundle, staticData.LogoImageName, false, false);
        }
        competitionNameLabel.rectTransform.anchoredPosition = new Vector2(0f, 0f);
    }
}
