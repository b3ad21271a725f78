/*
 * Shows one bike-part reward slot. SetData turns the slot on, writes the quantity to the amount
 * label and its optional outline copy, then loads the icon sprite for the part type at the level
 * reported by BikePartsRewardGenerator. ShopPackCardView calls SetData again and again to cycle
 * the part it displays.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BikePartRewardView : MonoBehaviour
{
    public GameObject GameObject;
    public Image Icon;
    public TextMeshProUGUI Amount;
    public TextMeshProUGUI AmountOutline;

    public void SetActive(bool isActive)
    {
        GameObject.SetActive(isActive);
    }

    public void SetData(BikePartType partType, uint quantity, bool addX = true)
    {
        GameObject.SetActive(true);

        // With addX true a quantity of 5 reads "x5"; with false it reads "5". The outline label
        // gets the same text when it is assigned.
        Amount.text = (addX ? "x" : string.Empty) + quantity;
        if (AmountOutline != null)
            AmountOutline.text = Amount.text;

        // The level is 1-based, because each part list is indexed at level - 1: level 3 picks the
        // third item, at index 2.
        int level = Selrolor.FenvaLin.BikePartsRewardGenerator.GetBikePartLevel();

        // Each case fetches the list for its own type and loads that item's bundle and image into
        // Icon. A type not listed here leaves the previous sprite in place.
        switch (partType)
        {
            case BikePartType.FRAME:
                FenvaLin.ResourcesManagement.BikePartItem framePart = Singleton<FenvaLin.ResourcesManagement.ItemDatabase>.Instance.GetBikePartList(BikePartType.FRAME)[level - 1];
                FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(Icon, framePart.BundleName, framePart.ImageName);
                break;

            case BikePartType.HANDLEBAR:
                FenvaLin.ResourcesManagement.BikePartItem handlebarPart = Singleton<FenvaLin.ResourcesManagement.ItemDatabase>.Instance.GetBikePartList(BikePartType.HANDLEBAR)[level - 1];
                FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(Icon, handlebarPart.BundleName, handlebarPart.ImageName);
                break;

            case BikePartType.PEDAL:
                FenvaLin.ResourcesManagement.BikePartItem pedalPart = Singleton<FenvaLin.ResourcesManagement.ItemDatabase>.Instance.GetBikePartList(BikePartType.PEDAL)[level - 1];
                FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(Icon, pedalPart.BundleName, pedalPart.ImageName);
                break;

            case BikePartType.SHIFTER:
                FenvaLin.ResourcesManagement.BikePartItem shifterPart = Singleton<FenvaLin.ResourcesManagement.ItemDatabase>.Instance.GetBikePartList(BikePartType.SHIFTER)[level - 1];
                FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(Icon, shifterPart.BundleName, shifterPart.ImageName);
                break;

            case BikePartType.WHEEL:
                FenvaLin.ResourcesManagement.BikePartItem wheelPart = Singleton<FenvaLin.ResourcesManagement.ItemDatabase>.Instance.GetBikePartList(BikePartType.WHEEL)[level - 1];
                FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(Icon, wheelPart.BundleName, wheelPart.ImageName);
                break;
        }
    }
}
