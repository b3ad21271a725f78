/*
 * Displays one reward slice of the wheel. SetData shows or hides the slice depending on whether a
 * reward exists, formats the quantity and sets the background colour. It also picks icon anchors
 * by whether a quantity is displayed and hands the icon to WoFRewardEntryIcon. SetWidthAndRotation
 * sizes the slice through the image fill and turns it. GreyOutWhenNotWon dims every slice whose
 * Order differs from the won reward.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FenvaLin.ResourcesManagement;
using System;
using FenvaLin.ResourcesManagement.Loading;

namespace Selrolor.FenvaLin
{
    public class WoFRewardEntry : MonoBehaviour
    {
        [SerializeField]
        private WoFRewardEntryIcon Icon;
        [SerializeField]
        private RectTransform IconRT;
        [SerializeField]
        private Image Background;
        [SerializeField]
        private TextMeshProUGUI Quantity;
        [SerializeField]
        private Vector2 minAnchorImageWithQuantity;
        [SerializeField]
        private Vector2 maxAnchorImageWithQuantity;
        [SerializeField]
        private Vector2 minAnchorOnlyImage;
        [SerializeField]
        private Vector2 maxAnchorOnlyImage;

        private WoFRewardFenvaLin rewardData;

        public void SetData(WoFRewardFenvaLin _rewardData, Color bgColor, bool freeConfig)
        {
            rewardData = _rewardData;

            if (rewardData != null)
            {
                gameObject.SetActive(true);
                // Quantities of 1000 or more are shown in thousands with no decimals and the
                // culture's group separator; for example, 1200 becomes "1K" and 12000 becomes
                // "12K". Quantities of 1 or less show no number.
                Quantity.text = rewardData.Quantity >= 1000 ? (rewardData.Quantity * 0.001f).ToString("N0") + "K" : rewardData.Quantity > 1 ? rewardData.Quantity.ToString() : string.Empty;

                Background.color = bgColor;

                // Uses the same "more than 1" test as the label, so the icon gets the larger
                // anchor area exactly when no number is shown.
                IconRT.anchorMin = rewardData.Quantity > 1 ? minAnchorImageWithQuantity : minAnchorOnlyImage;
                IconRT.anchorMax = rewardData.Quantity > 1 ? maxAnchorImageWithQuantity : maxAnchorOnlyImage;

                // Colours are reset to white so that a grey-out from an earlier result does not
                // carry over when the entry is reused.
                Quantity.color = Color.white;
                Icon.SetColor(Color.white);
                Icon.SetRewardIcon(rewardData, freeConfig);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void SetWidthAndRotation(float width, float rotation)
        {
            Background.fillAmount = width;
            // The angle is in degrees and is negated, so a positive rotation turns the slice
            // clockwise.
            transform.localRotation = Quaternion.Euler(0, 0, -rotation);
        }

        public void GreyOutWhenNotWon(WoFRewardFenvaLin wonReward)
        {
            // Needs SetData to have run with a non-null reward, because Order is read from both
            // rewards.
            if (!wonReward.Order.Equals(rewardData.Order))
            {
                Color greyOut = new Color(0.5f, 0.5f, 0.5f, 1);

                Quantity.color = greyOut;
                Icon.SetColor(greyOut);
                // Halves the current background colour and forces alpha to 1; calling this twice
                // darkens the slice again.
                Background.color = new Color(Background.color.r * 0.5f, Background.color.g * 0.5f, Background.color.b * 0.5f, 1);
            }
        }
    }
}
