/*
 * Shows a cyclist's bike as a card and, when reused inside upgrade slots, the state of a running
 * bike upgrade. buildCard fills the name, overall value, bike level and speciality icon, then
 * picks a palette from listColorData by league and training stars. PrepareForBikeUpgrade and
 * PrepareForCompleteBike adjust the card for the slot layouts, and ShowBikeUpgradeState chooses
 * which upgrade button is visible. While an upgrade with time left is stored, Update rewrites the
 * speed-up price once a second. GetCardPosition gives the card's world centre and its
 * screen-relative width for callers that place things over it.
 */
using System.Collections.Generic;
using DG.Tweening;
using FenvaLin.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
    public class BikeCardView : MonoBehaviour
    {
        #region SERIALIZABLE_FIELDS
        [SerializeField]
        private RectTransform cardRect;
        [SerializeField]
        private RectTransform innerPanelRect;
        [SerializeField]
        private CanvasGroup canvasGroup;
        /// <summary>
        /// Serialized, but Start overwrites it with the inner panel's world position.
        /// </summary>
        [SerializeField]
        private Vector2 initInerPosition;
        [SerializeField]
        private List<Image> backgroundShapes;
        [SerializeField]
        private List<Image> outlineShapes;

        [Header("Labels")]
        [SerializeField]
        private TextMeshProUGUI overallValue;
        [SerializeField]
        private TextMeshProUGUI nameLabel;
        [SerializeField]
        private TextMeshProUGUI bikeLevelValue;

        [Header("Color data")]
        [SerializeField]
        private List<ColorData> listColorData;

        [Header("Buttons")]
        public Button actionButton;
        [SerializeField]
        private GameObject bikeUpgradeButton;
        [SerializeField]
        private GameObject bikeUpgradeAwaitingButton;
        [SerializeField]
        private GameObject bikeUpgradeInProgressButton;
        [SerializeField]
        private GameObject bikeUpgradeClaimButton;
        [SerializeField]
        private GameObject completeBikeDisassembleButton;
        [SerializeField]
        private TextMeshProUGUI bikeUpgradeSpeedUpCostLabel;

        [Header("Images")]
        [SerializeField]
        private Image baroudeurSpeciality;
        [SerializeField]
        private Image sprinterSpeciality;
        [SerializeField]
        private Image climberSpeciality;
        [SerializeField]
        private Image roulerSpeciality;
        [SerializeField]
        private Image overallValueBg;
        [SerializeField]
        private Image nameValueBg;
        [Header("Complete bike")]
        [SerializeField]
        private int completeBikeBgDataId = 4;
        [SerializeField]
        private Color completeBikeBgColor = Color.blue;
        [SerializeField]
        private Color completeBikeImageBgColor = Color.blue;
        [SerializeField]
        private Color bikeUpgradeImageColor = Color.blue;
        #endregion
        #region PROPERTIES
        [Header("Properties")]
        public bool ForBikeSelect;
        /// <summary>
        /// Only a flag: hide/show change it alone, while forceHide/forceShow also toggle the
        /// object.
        /// </summary>
        public bool Shown;
        public RectTransform CardRect
        {
            get
            {
                return cardRect;
            }
        }
        public CanvasGroup CanvasGroup
        {
            get
            {
                return canvasGroup;
            }
        }
        public CyclistData CyclistData
        {
            get
            {
                return cyclistData;
            }
        }
        #endregion
        #region PRIVATE_FIELDS
        private CyclistData cyclistData;
        private BikeUpgradeData bikeUpgradeData;
        /// <summary>
        /// Counts down to the next price refresh. Because it starts at 0, the first refresh happens
        /// on the first frame with time left.
        /// </summary>
        private float updateTimer;
        #endregion
        #region UNITY_METHODS
        private void Start()
        {
            initInerPosition = innerPanelRect.position;
        }

        private void Update()
        {
            // Once the remaining time reaches zero the label stops updating and keeps its last
            // price.
            if (bikeUpgradeData != null && bikeUpgradeData.RemainingTimeInSeconds > 0)
            {
                updateTimer -= Time.deltaTime;
                if (updateTimer <= 0)
                {
                    updateTimer = 1;
                    bikeUpgradeSpeedUpCostLabel.text = bikeUpgradeData.SpeedUpPrice.ToString();
                }
            }
        }
        #endregion
        #region PUBLIC_METHODS
        /// <summary>
        /// All four speciality icons are hidden first, so only the one for the cyclist's type stays
        /// on. UNKNOWN and any unlisted type show the sprinter icon.
        /// </summary>
        public void buildCard(CyclistData _cyclistData, bool forBikeSelect, bool canBeUpgraded)
        {
            cyclistData = _cyclistData;
            ForBikeSelect = forBikeSelect;

            sprinterSpeciality.gameObject.SetActive(false);
            baroudeurSpeciality.gameObject.SetActive(false);
            roulerSpeciality.gameObject.SetActive(false);
            climberSpeciality.gameObject.SetActive(false);

            switch (cyclistData.StaticData.Type)
            {
                case CyclistType.UNKNOWN:
                case CyclistType.SPRINTER:
                default:
                    sprinterSpeciality.gameObject.SetActive(true);
                    break;
                case CyclistType.BAROUDEUR:
                    baroudeurSpeciality.gameObject.SetActive(true);
                    break;
                case CyclistType.ROULEUR:
                    roulerSpeciality.gameObject.SetActive(true);
                    break;
                case CyclistType.CLIMBER:
                    climberSpeciality.gameObject.SetActive(true);
                    break;
            }

            nameLabel.text = cyclistData.Name;
            // The overall value is rounded to a whole number, e.g. 72.6 shows as 73.
            overallValue.text = cyclistData.GetOverallValue().ToString("0.");
            bikeLevelValue.text = cyclistData.BikeData.GetOverallUpgradesLevel() + " lvl";
            // Palette index is the training stars (0 without training data) plus a league offset:
            // 0 for bronze, 6 for silver, 12 for gold. Other leagues use index 0. A silver cyclist
            // with 2 stars gets 8. listColorData needs an entry for every index reached, or the
            // lookup throws.
            int colorId = 0;
            int stars = cyclistData.TrainingData == null ? 0 : cyclistData.TrainingData.Stars;
            if(cyclistData.StaticData.LeagueLevel == LeagueCategory.BRONZE)
            {
                colorId = stars;
            }
            else if (cyclistData.StaticData.LeagueLevel == LeagueCategory.SILVER)
            {
                colorId = stars + 6;
            }
            else if(cyclistData.StaticData.LeagueLevel == LeagueCategory.GOLD)
            {
                colorId = stars + 12;
            }
            SetProperColor(colorId, canBeUpgraded);
        }

        /// <summary>
        /// Outline shapes reuse the background sprite, appear only in bike-select mode, and are
        /// tinted green when the bike can be upgraded and red otherwise. The background tint is
        /// left untouched, so any color set by the Prepare methods survives.
        /// </summary>
        private void SetProperColor(int colorID, bool canBeUpgraded)
        {
            foreach (var item in backgroundShapes)
            {
                item.sprite = listColorData[colorID].BackgroundCard;
            }
            foreach (var item in outlineShapes)
            {
                item.sprite = listColorData[colorID].BackgroundCard;
                item.gameObject.SetActive(ForBikeSelect);
                item.color = canBeUpgraded ? Color.green : Color.red;
            }
            overallValueBg.sprite = listColorData[colorID].CardValueBg;
            nameValueBg.sprite = listColorData[colorID].CyclistNameBg;
            nameValueBg.enabled = listColorData[colorID].nameHasBg;
            nameLabel.color = listColorData[colorID].NameColor;
            // One chained assignment gives the palette text color to both value labels and all
            // four speciality icons.
            overallValue.color = bikeLevelValue.color = climberSpeciality.color = roulerSpeciality.color = baroudeurSpeciality.color = sprinterSpeciality.color = listColorData[colorID].TextColor;
        }

        /// <summary>
        /// Resets the background tint to white, clearing the complete-bike color. The slot calls
        /// this before buildCard, which then sets the sprites.
        /// </summary>
        public void PrepareForBikeUpgrade()
        {
            completeBikeDisassembleButton.SetActive(true);
            foreach (var item in backgroundShapes)
            {
                item.color = Color.white;
            }
        }

        /// <summary>
        /// Replaces the palette with the complete-bike entry and tint. Random.Range with int bounds
        /// excludes the upper bound, so the shown value is 1 to 49. All upgrade buttons are hidden
        /// and only the disassemble button stays.
        /// </summary>
        public void PrepareForCompleteBike()
        {
            foreach (var item in backgroundShapes)
            {
                item.sprite = listColorData[completeBikeBgDataId].BackgroundCard;
                item.color = completeBikeBgColor;
            }
            overallValue.text = Random.Range(1, 50).ToString();
            nameLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_COMPLETE_BIKE_CARD_LABEL");
            bikeLevelValue.text = string.Empty;

            bikeUpgradeButton.SetActive(false);
            bikeUpgradeAwaitingButton.SetActive(false);
            bikeUpgradeInProgressButton.SetActive(false);
            bikeUpgradeClaimButton.SetActive(false);
            completeBikeDisassembleButton.SetActive(true);
        }

        internal void hide()
        {
            Shown = false;
        }

        internal void show()
        {
            Shown = true;
        }

        /// <summary>
        /// Unlike hide, this also deactivates the object, and leaves alpha at 0.3 until forceShow
        /// restores 1.
        /// </summary>
        internal void forceHide()
        {
            gameObject.SetActive(false);
            Shown = false;
            canvasGroup.alpha = 0.3f;
        }

        internal void forceShow()
        {
            gameObject.SetActive(true);
            Shown = true;
            canvasGroup.alpha = 1;
        }

        /// <summary>
        /// Stores the data for Update, hides every upgrade button, then shows at most one. Claim
        /// takes priority over ongoing, and ongoing over awaiting; with all three false, none is
        /// shown. The ongoing case writes the speed-up price at once instead of waiting for Update.
        /// </summary>
        public void ShowBikeUpgradeState(BikeUpgradeData upgradeData, bool toClaim,  bool ongoing, bool awaiting)
        {
            bikeUpgradeData = upgradeData;
            bikeUpgradeButton.SetActive(false);
            bikeUpgradeAwaitingButton.SetActive(false);
            bikeUpgradeInProgressButton.SetActive(false);
            bikeUpgradeClaimButton.SetActive(false);
            if (toClaim)
            {
                bikeUpgradeClaimButton.SetActive(true);
            }
            else if (ongoing)
            {
                bikeUpgradeInProgressButton.SetActive(true);
                bikeUpgradeSpeedUpCostLabel.text = upgradeData.SpeedUpPrice.ToString();
            }
            else if(awaiting)
            {
                bikeUpgradeAwaitingButton.SetActive(true);
            }
        }

        /// <summary>
        /// The centre is the mean of the four world corners. Width is the horizontal span divided
        /// by Screen.width, but only while the span lies strictly inside 0 to Screen.width;
        /// otherwise it is 0. Corners at x 100 and 300 on a 1000-wide screen give 0.2.
        /// </summary>
        public Vector3 GetCardPosition(out float widthOfRectangle)
        {
            Vector3[] corners = new Vector3[4];
            cardRect.GetWorldCorners(corners);
            Vector3 avgPos = Vector3.zero;
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            for (int i = 0; i < corners.Length; i++)
            {
                avgPos += corners[i];
                if (corners[i].x < minX)
                    minX = corners[i].x;
                if (corners[i].x > maxX)
                    maxX = corners[i].x;
            }
            widthOfRectangle = maxX < Screen.width && minX > 0 ? (maxX - minX)/Screen.width : 0f;
            return avgPos / corners.Length;
        }
        #endregion

        /// <summary>
        /// One palette entry: sprites and colors for the card background, the value and name
        /// backgrounds, and the text. nameHasBg turns the name background image on or off.
        /// </summary>
        [System.Serializable]
        public class ColorData
        {
            public Sprite BackgroundCard;
            public Color NameColor;
            public Color TextColor;
            public Sprite CardValueBg;
            public Sprite CyclistNameBg;
            public bool nameHasBg;
        }
    }
}
