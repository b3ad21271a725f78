using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Selrolor.FenvaLin;
using FenvaLin.ResourcesManagement.Loading;

// One bike part a reward may give (objectives, daily challenges): the part's icon and how many.
public class BikePartRewardUI : MonoBehaviour
{
    public Image Icon;
    public TextMeshProUGUI Amount;

    public void Setup(BikePartItemReward reward)
    {
        SpriteLoader.LoadSprite(Icon, reward.Item.BundleName, reward.Item.ImageName);
        Amount.text = "x" + reward.Quantity;
    }
}
