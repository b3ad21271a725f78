/*
 * Shows a single reward pack: its localized name, its image loaded from the iap-packs-gfx bundle
 * under the pack's name id, an optional points-needed label and an optional progress fill. The
 * same component is used for each tier row in PackEventPacksView and for the won pack on the
 * rewards screen.
 */
using Selrolor.Utils;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
    public class PackEventPackView : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI packNameLabel;

        [SerializeField]
        private TextMeshProUGUI pointsLabel;
        
        [SerializeField]
        private Image packImage;
        
        [SerializeField]
        private Image pointsRangeImage;

        [SerializeField]
        private GameObject glowAnimation;

        [SerializeField]
        private Image highlightImage;
        
        public void Setup(ShopPackItem pack, PackRewardStaticData packStaticData, bool highlight, bool deactivate, float packReachPercentage)
        {
            // A null pack leaves every field as it was, including the highlight, glow and fill.
            if (pack != null)
            {
                packNameLabel.text = LocalizationManager.Instance.GetLocalizedString(pack.NameLocId);
                SpriteLoader.LoadSprite(packImage, "iap-packs-gfx", pack.NameLocId);

                // Deactivated packs are drawn at half brightness; PackEventPacksView passes true
                // for every tier below the highlighted one.
                packImage.color = deactivate ? 
                    new Color(0.5f, 0.5f, 0.5f) : 
                    new Color(1, 1, 1);

                if (highlightImage != null)
                {
                    highlightImage.gameObject.SetActive(highlight);
                }

                if (glowAnimation != null)
                {
                    glowAnimation.gameObject.SetActive(highlight);
                }

                // The optional children are null-checked so the same script works on prefabs that
                // lack them. The rewards screen passes null static data, so no points label is
                // written there.
                if (pointsLabel != null && packStaticData != null)
                {
                    pointsLabel.text = packStaticData.PointsNeededToGetReward.ToString() + " " +
                                       LocalizationManager.Instance.GetLocalizedString("ID_PTS");
                }

                if (pointsRangeImage != null)
                {
                    // Unity clamps fillAmount to 0..1, so a value such as 100 gives a full bar.
                    pointsRangeImage.fillAmount = packReachPercentage;
                }
            }
        }

        public void HideProgressBar()
        {
            if(pointsRangeImage != null)
            {
                pointsRangeImage.fillAmount = 0f;
            }
        }
    }
}
