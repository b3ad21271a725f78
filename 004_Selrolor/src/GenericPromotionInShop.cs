using System;
using UnityEngine;
using UnityEngine.UI;

// A shop card; for a morale item it shows the item, how many the player owns (in the team's list) or its price
// (in the buy popup), and hands the item to its callback when tapped
public class GenericPromotionInShop : MonoBehaviour
{
    [SerializeField]
    private TMPro.TextMeshProUGUI titleLabel;
    [SerializeField]
    private TMPro.TextMeshProUGUI valueLabel;
    [SerializeField]
    private Button button;

    private Action<MoraleItemData> moraleCallback;

    public MoraleItemData MoraleData { get; private set; }

    public void SetupForMorale(MoraleItemData data, Action<MoraleItemData> callback, bool showOwnedQuantity)
    {
        MoraleData = data;
        moraleCallback = callback;
        gameObject.SetActive(data != null);
        if (data == null)
        {
            return;
        }

        titleLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(MoraleItemTypeHelper.GetMoraleItemLabel(data.Type));
        valueLabel.text = showOwnedQuantity ? "x" + data.Quantity : data.Cost.ToString();
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(CardClicked);
    }

    private void CardClicked()
    {
        if (moraleCallback != null)
        {
            moraleCallback(MoraleData);
        }
    }
}
