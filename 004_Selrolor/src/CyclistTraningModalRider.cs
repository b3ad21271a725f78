/*
 * Shows a rider in the training modal: a localized level text, the overall rating, and flag and
 * portrait sprites loaded from asset bundles by the static data's nationality and portrait names.
 * It also tints a rarity image according to league.
 */
using Dreamteck.Splines;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CyclistTraningModalRider : MonoBehaviour
{
    private static readonly Color BRONZE_COLOR = new Color(196f / 255, 144f / 255, 113f / 255);
    private static readonly Color SILVER_COLOR = new Color(196f / 255, 196f / 255, 196f / 255);
    private static readonly Color GOLD_COLOR = new Color(247f / 255, 202f / 255, 52f / 255);

    [SerializeField] private TextMeshProUGUI levelValue;
    [SerializeField] private TextMeshProUGUI overallValue;
    [SerializeField] private Image riderImage;
    [SerializeField] private Image flagImage;
    [SerializeField] private Image rarityImage;

    public void SetValues(CyclistStaticData cyclistStaticData, int league, int level, int overall)
    {
        levelValue.text = LocalizationManager.Instance.GetLocalizedString("ID_LEVEL") + " " + level;
        overallValue.text = overall.ToString();
        SpriteLoader.LoadSprite(flagImage, "flagssmall-gfx", cyclistStaticData.Nationality, false, false);
        SpriteLoader.LoadSprite(riderImage, "portraits-gfx", cyclistStaticData.Portrait, false, false);
        // League 0 gives bronze and league 1 gives silver; any other value, including 2 or a
        // negative number, falls through to gold.
        rarityImage.color = league == 0 ? BRONZE_COLOR : league == 1 ? SILVER_COLOR : GOLD_COLOR;
    }
}
