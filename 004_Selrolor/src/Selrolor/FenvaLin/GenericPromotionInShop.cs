using System;
using FenvaLin.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
    // A card of the shop's offers; for a morale item it shows the item's name, the morale it gives and how many the player
    // has (or its price), and tapping it hands the item back
    public class GenericPromotionInShop : MonoBehaviour
    {
        [SerializeField]
        private Button actionButton;
        [SerializeField]
        private TextMeshProUGUI nameLabel;
        [SerializeField]
        private TextMeshProUGUI valueLabel;
        [SerializeField]
        private TextMeshProUGUI countLabel;

        public MoraleItemData MoraleData { get; private set; }

        public void SetupForMorale(MoraleItemData data, Action<MoraleItemData> clickCallback, bool showQuantity)
        {
            MoraleData = data;
            gameObject.SetActive(data != null);
            if (data == null)
            {
                return;
            }

            nameLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_MORALE_" + data.Type);
            valueLabel.text = "+" + CyclistMoraleData.MoraleInfluenceOfCard((MoraleInfluenceType)data.Type);
            countLabel.text = showQuantity ? "x" + data.Quantity : data.Cost.ToString();
            actionButton.onClick.RemoveAllListeners();
            actionButton.onClick.AddListener(() => clickCallback(data));
        }
    }
}
