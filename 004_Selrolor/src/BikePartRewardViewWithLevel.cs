/*
 * Works like BikePartRewardView, but the caller passes in the part level and the card shows it.
 * SetData fills the amount and level labels and their optional outline copies. It then loads
 * either a generic icon or the sprite of the item at that level, taken from the ItemDatabase list
 * for the part type.
 */
using System.Collections.Generic;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BikePartRewardViewWithLevel : MonoBehaviour
{
    [SerializeField]
    private GameObject parent;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private TextMeshProUGUI amountLabel;
    [SerializeField]
    private TextMeshProUGUI amountLabelOutline;
    [SerializeField]
    private TextMeshProUGUI levelLabel;
    [SerializeField]
    private TextMeshProUGUI levelLabelOutline;

    public void SetActive(bool isActive)
    {
        parent.SetActive(isActive);
    }

    public void SetData(BikePartType partType, int bikePartLevel, int quantity, bool addX = true, bool useGenericBikePartIcon = false)
    {
        parent.SetActive(true);

        string amount = (addX ? "x" : string.Empty) + quantity;
        amountLabel.text = amount;
        if (amountLabelOutline != null)
            amountLabelOutline.text = amount;

        // A level of 4 shows as "4" with "lvl" on a second line.
        string level = bikePartLevel + "\nlvl";
        levelLabel.text = level;
        if (levelLabelOutline != null)
            levelLabelOutline.text = level;

        if (useGenericBikePartIcon)
        {
            SpriteLoader.LoadSprite(icon, "bike-parts-gfx", "genericBikePart");
        }
        else
        {
            List<BikePartItem> bikeParts = Singleton<ItemDatabase>.Instance.GetBikePartList(partType);
            // The list needs at least bikePartLevel items, so level 4 needs a Count of 4 or more.
            // A null or shorter list leaves the icon as it was.
            if (bikeParts != null && bikeParts.Count > bikePartLevel - 1)
            {
                BikePartItem bikePart = bikeParts[bikePartLevel - 1];
                SpriteLoader.LoadSprite(icon, bikePart.BundleName, bikePart.ImageName);
            }
        }
    }
}
