/*
 * Drives the bike upgrade screen. It fills the part panels and stat bars from the selected
 * cyclist's bike data, and opens a purchase panel for the part the player taps. Reset stores three
 * delegates: the upgrade action, the bike-data getter and the cyclist-id getter. The refresh paths
 * read them, and Refresh calls the bike-data getter without a null check, so Reset has to set them
 * first. Tapping a part goes through partSelected to openPurchase, which shows the current and
 * next part and previews the stat gain; tapping again while a part is open collapses the panel
 * through closePurchase and reopens it at the new slot when the collapse finishes. Buying runs
 * through buyPart, which either hands the part to the upgrade delegate or opens the
 * not-enough-currency modal.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using Selrolor.FenvaLin;
using System.Collections.Generic;
using System;
using FenvaLin.Player;
using FenvaLin.GUI;
using FenvaLin.Analytics;
using FenvaLin.Localization;


public class BikeManagementController : MonoBehaviour
{

    public BikeScreen BikeScreen;

    public Animator animator;
    public FENVALINScreenManager screenManager;

    public RectTransform buyPanel;
    public RectTransform buyPanelContent;
    public RectTransform purchaseContainer;
    public CanvasGroup buyPanelCanvasGroup;

    public Button closePurchaseButton;
    public List<BikePartPanelView> partsPanelList;
    public List<InBikePartView> inBikePartList;
    public List<StatsPanelView> statsPanelList;

    public TextMeshProUGUI bikeLevelLabel;
    public TextMeshProUGUI partLevelLabel;
    public TextMeshProUGUI descriptionLabel;
    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI purchaseButtonLabel;
    public TextMeshProUGUI upgradeTimeLabel;

    /// <summary>
    /// True while the purchase panel shows a part. openPurchase uses it to choose between opening
    /// directly and collapsing first, and the close button ignores clicks while it is false.
    /// </summary>
    private bool purchaseOpened = false;
    /// <summary>
    /// Set while a buyPanel size tween runs; partSelected drops taps until the tween's OnComplete
    /// clears it.
    /// </summary>
    private bool inTransition = false;

    /// <summary>
    /// The part at the bike's current level for the slot last opened. buyPart and updateTempStats
    /// read it, so openPurchase must have set it before either runs.
    /// </summary>
    private BikePartItem currentBikePartItem;

    public Button purchaseUpgradeButton;

    public CanvasGroup closeModalCanvasGroup;

    public GameObject possibleBuy;
    public GameObject notPossibleBuy;

    public Image purchasePreviousImage;
    public Image purchaseImage;

    public TextMeshProUGUI purchasePreviousPartsCount;
    public TextMeshProUGUI purchasePartsCount;

    public Image purchasePreviousPartsCountBackground;
    public Image purchasePartsCountBackground;

    /// <summary>
    /// Supplied through Reset. The upgrade action receives the part and a completion callback, and
    /// the two getters are called again on each refresh rather than cached.
    /// </summary>
    private Action<BikePartItem, Action> upgradeSelectedCallback;
    private BikeScreen.GetSelectedCyclistBikeData getSelectedCyclistBikeData;
    private BikeScreen.GetSelectedCyclistDataId getSelectedCyclistId;

    [SerializeField]
    private GameObject cyclistCardParent;
    [SerializeField]
    private GameObject cyclistCardPrefab;

    /// <summary>
    /// Created once in Awake when both parent and prefab are assigned; while it stays null,
    /// updateBikeInfo skips the card.
    /// </summary>
    private CyclistCardView instantiatedCyclistCard = null;


    void Awake()
    {
        Controller.Instance.InitCheck();

        // Starts hidden: the close overlay is transparent, the purchase container is centered, and
        // closePurchase(0) below collapses the panel toward its bottom edge.
        this.closeModalCanvasGroup.alpha = 0.0f;
        this.purchaseOpened = false;
        this.purchaseContainer.localPosition = Vector2.zero;
        this.closePurchaseButton.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlaySound("MENU_SELECT");

            // Clicks while nothing is open only play the sound.
            if (!this.purchaseOpened)
            {
                return;
            }

            this.closePurchase(1.0f);
        });

        this.closePurchase(0.0f);

        this.purchaseUpgradeButton.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlaySound("MENU_SELECT");
            this.openUpgradeModal();
        });

        // Closing the upgrade modal with its own controls also collapses the purchase panel here.
        ScreenManager.Instance.BikePartUpgradeModal.closeCallback = this.closeModal;

        // Only one card is ever made; it is stretched to fill its parent by anchoring it to all
        // four corners with zero offsets.
        if (this.instantiatedCyclistCard == null && this.cyclistCardParent != null && this.cyclistCardPrefab != null)
        {
            this.instantiatedCyclistCard = UnityEngine.Object.Instantiate(cyclistCardPrefab).GetComponent<CyclistCardView>();
            this.instantiatedCyclistCard.isSellingEnabled = true;
            this.instantiatedCyclistCard.transform.SetParent(this.cyclistCardParent.transform);
            this.instantiatedCyclistCard.transform.localScale = new Vector3(1f, 1f, 1f);
            RectTransform rectTransform = instantiatedCyclistCard.gameObject.GetComponent<RectTransform>();
            if(rectTransform != null)
            {
                rectTransform.anchorMin = new Vector2(0, 0);
                rectTransform.anchorMax = new Vector2(1, 1);
                rectTransform.anchoredPosition = new Vector2(0, 0);
                rectTransform.anchoredPosition3D = new Vector3(0, 0, 0);
                rectTransform.offsetMin = new Vector2(0, 0);
                rectTransform.offsetMax = new Vector3(0, 0, 0);
            }
        }
    }

    /// <summary>
    /// Collapses the panel toward the bottom anchor; this is the upgrade modal's close callback.
    /// </summary>
    public void closeModal()
    {
        this.closePurchase(0.0f);
    }

    /// <summary>
    /// The panel is collapsed before the purchase attempt, so it is gone whether buyPart succeeds
    /// or shows a modal.
    /// </summary>
    public void openUpgradeModal()
    {

        this.closePurchase(0.0f);
        this.buyPart();
    }

    /// <summary>
    /// Asks BikeManager whether the upgrade of currentBikePartItem is affordable for the selected
    /// bike. If it is, the upgrade delegate gets the part and a completion that plays the purchase
    /// sound and redraws the screen through updateBikeInfo.
    /// </summary>
    public void buyPart()
    {
        bool isPurchaseable = BikeManager.Instance.IsUpgradePurchasable(this.getSelectedCyclistBikeData(), this.currentBikePartItem);

        if (isPurchaseable)
        {
            this.upgradeSelectedCallback(this.currentBikePartItem, () =>
            {
                SoundManager.Instance.PlaySound("BUY");
                updateBikeInfo();
            }
            );
        }
        else
        {
            // Otherwise the missing resource is worked out from the next-level upgrade. If the
            // player already holds enough parts, the shortfall must be coins, so the modal is set
            // to COIN; if not, it is set to BIKE_PARTS.
            BikePartItem bikePartNext = GameDataManager.Instance.BikeStaticData.GetNextPart(this.currentBikePartItem.Type, this.currentBikePartItem.Level);
            bool hasEnoughPartsForUpgrade = PlayerInventory.Instance.HasEnoughtBikePartsForUpgrade(BikeManager.Instance.FindBikeUpgradeFromBikePart(bikePartNext));

            ScreenManager.Instance.BikePartUpgradeModal.Close();

            ScreenManager.Instance.NotEnoughCashModal.SetModalType(hasEnoughPartsForUpgrade ? NotEnoughCashModalController.CashModalType.COIN : NotEnoughCashModalController.CashModalType.BIKE_PARTS);
            ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
        }
    }

    /// <summary>
    /// Redraws the stat bars, bike level, part panels and cyclist card from the current bike data.
    /// It returns with nothing changed when no getter is set or the getter yields null, as happens
    /// in Start before Reset has run.
    /// </summary>
    private void updateBikeInfo()
    {
        BikeData currentBikeData = null;
        if (this.getSelectedCyclistBikeData != null)
        {
            currentBikeData = this.getSelectedCyclistBikeData();
        }
        if (currentBikeData == null)
        {
            return;
        }

        this.screenManager.refreshUI();

        ScreenManager.Instance.BikePartUpgradeModal.Close();

        // Parameters are recalculated before the effect values are read, so the bars reflect the
        // latest part levels.
        currentBikeData.RecalculateParams();

        float normalized = 0.0f;
        float currentValue = 0.0f;
        float maxValue = 0.0f;

        Controller.Instance.InitCheck();

        for (int i = 0; i < this.statsPanelList.Count; ++i)
        {
            // Clears any preview segment before the real values are drawn.
            this.statsPanelList[i].UpdateTempBar(0.0f, 0.0f, 0.0f);

            // The panel index fixes the stat: 0 flat, 1 mountain, 2 finishing, 3 aerodynamics.
            // Each bar is the effect divided by its maximum, e.g. 30 of 120 gives 0.25.
            switch (i)
            {
                case 0:
                    this.statsPanelList[i].panelType = BikeParamType.FLAT_EFFECT;
                    currentValue = currentBikeData.FlatEffect;
                    maxValue = GameDataManager.Instance.BikeStaticData.MaximumFlatEffect;
                    normalized = currentValue / maxValue;
                    break;
                case 1:
                    this.statsPanelList[i].panelType = BikeParamType.MOUNTAIN_EFFECT;
                    currentValue = currentBikeData.MountainEffect;
                    maxValue = GameDataManager.Instance.BikeStaticData.MaximumMountainEffect;
                    normalized = currentValue / maxValue;
                    break;
                case 2:
                    this.statsPanelList[i].panelType = BikeParamType.FINISHING_EFFECT;
                    currentValue = currentBikeData.FinishingEffect;
                    maxValue = GameDataManager.Instance.BikeStaticData.MaximumFinishingEffect;
                    normalized = currentValue / maxValue;
                    break;
                case 3:
                    this.statsPanelList[i].panelType = BikeParamType.AERODYNAMICS_EFFECT;
                    currentValue = currentBikeData.AerodynamicsEffect;
                    maxValue = GameDataManager.Instance.BikeStaticData.MaximumAerodynamicsEffect;
                    normalized = currentValue / maxValue;
                    break;
            }

            this.statsPanelList[i].UpdateTempBar(0.0f, 0.0f, 0.0f);

            // The start delay grows with the index, 0.2 s for the first panel up to 0.5 s for the
            // fourth, so the bars fill one after another.
            this.statsPanelList[i].UpdateStats(currentValue, maxValue, normalized, 0.2f + 0.1f * i);
        }

        this.bikeLevelLabel.text = currentBikeData.GetOverallUpgradesLevel().ToString();


        this.updateBikePartsView();

        // The card is rebuilt only for a positive cyclist id, and its action button is then turned
        // off.
        if (this.instantiatedCyclistCard != null && this.getSelectedCyclistId != null && this.getSelectedCyclistId() > 0)
        {
            this.instantiatedCyclistCard.buildCard(new CyclistData(GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == this.getSelectedCyclistId()), null), true);
            this.instantiatedCyclistCard.actionButton.enabled = false;
        }
    }

    /// <summary>
    /// Clears preview segments and draws the screen; if Reset has not yet supplied the getters,
    /// updateBikeInfo leaves the view as it is.
    /// </summary>
    void Start()
    {
        removeTempStats();
        updateBikeInfo();
    }

    void OnDestroy()
    {
        this.purchasePreviousImage = null;
        this.purchaseImage = null;
    }

    /// <summary>
    /// Collapses buyPanel by moving its anchors and pivot to anchorY and tweening its height to
    /// zero over 0.45 s. With the default nextAnchor of -1 it is a plain close that also clears
    /// every in-bike highlight. With nextAnchor 0 or more it is the first half of switching parts,
    /// and openPurchase(nextAnchor, id) runs once the collapse completes.
    /// </summary>
    private void closePurchase(float anchorY, float nextAnchor = -1f, int id = 0)
    {
        this.purchaseOpened = false;

        if (nextAnchor <= -1.0f)
        {
            for (int i = 0; i < this.inBikePartList.Count; ++i)
            {
                this.inBikePartList[i].Deactive();
            }
        }

        this.closeModalCanvasGroup.alpha = 0.0f;

        // Putting both anchors and the pivot at the same y pins the panel to that height in its
        // parent, so the size tween shrinks it toward that point: 1 collapses upward, 0 downward.
        Vector2 anchor = this.buyPanel.anchorMax;
        Vector2 anchorMin = this.buyPanel.anchorMin;

        anchor.y = anchorY;
        this.buyPanel.anchorMax = anchor;

        anchorMin.y = anchorY;
        this.buyPanel.anchorMin = anchorMin;

        Vector2 pivot = this.buyPanel.pivot;
        pivot.y = anchorY;
        this.buyPanel.pivot = pivot;

        Vector2 sizeDelta = this.buyPanel.sizeDelta;
        // The full size is kept so OnComplete can restore it after hiding the panel, which leaves
        // openPurchase a real height to expand back to.
        Vector2 tempSizeDeltaInit = this.buyPanel.sizeDelta;
        sizeDelta.y = 0.0f;

        this.buyPanel.gameObject.SetActive(true);
        // DOKill(true) completes any running tween on the panel first, so an earlier open or close
        // cannot overwrite the size this tween works with.
        this.buyPanel.DOKill(true);
        this.inTransition = true;
        this.buyPanel.DOSizeDelta(sizeDelta, 0.45f).OnComplete(() =>
        {
            this.inTransition = false;
            this.buyPanel.sizeDelta = tempSizeDeltaInit;
            this.buyPanel.gameObject.SetActive(false);

            if (nextAnchor >= 0.0f)
            {
                this.openPurchase(nextAnchor, id);
            }
        });

        this.buyPanelCanvasGroup.DOKill(true);
        // The panel fades out after a 0.4 s delay, mirroring the fade-in in openPurchase with the
        // first two arguments swapped.
        this.buyPanelCanvasGroup.Fade(1.0f, 0.0f, 0.5f).SetDelay(0.4f);

        // Panels reappear bottom-up: with five panels the last gets 0.05 s and the first 0.25 s.
        for (int i = this.partsPanelList.Count - 1; i >= 0; --i)
        {
            this.partsPanelList[i].Show((this.partsPanelList.Count - i) * 0.05f);
        }

        // Preview segments from the open part are cleared along with the panel.
        this.removeTempStats();

        return;
    }

    /// <summary>
    /// Shows buyPanel for slot id at vertical anchor anchorY. If a part is already open, it only
    /// calls closePurchase with this anchor and id as the follow-up and returns. The actual opening
    /// happens when that collapse completes, by which time purchaseOpened is false.
    /// </summary>
    private void openPurchase(float anchorY, int id)
    {
        if (this.purchaseOpened)
        {
            this.closePurchase(1.0f, anchorY, id);

            return;
        }

        // Only the tapped slot's in-bike view is highlighted.
        for (int i = 0; i < this.inBikePartList.Count; ++i)
        {
            if (i == id)
            {
                this.inBikePartList[i].Active();
            }
            else
            {
                this.inBikePartList[i].Deactive();
            }
        }

        this.closeModalCanvasGroup.alpha = 1.0f;

        // Slot ids map to FRAME, HANDLEBAR, PEDAL, SHIFTER and WHEEL in that order; any other id
        // leaves currentBikePartItem and the title as they were.
        switch (id)
        {
            case 0:
                this.currentBikePartItem = GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.FRAME, this.getSelectedCyclistBikeData().GetCurrentLevel(BikePartType.FRAME));
                this.titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BIKE_FRAMES");
                break;
            case 1:
                this.currentBikePartItem = GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.HANDLEBAR, this.getSelectedCyclistBikeData().GetCurrentLevel(BikePartType.HANDLEBAR));
                this.titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BIKE_HANDLEBARS");
                break;
            case 2:
                this.currentBikePartItem = GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.PEDAL, this.getSelectedCyclistBikeData().GetCurrentLevel(BikePartType.PEDAL));
                this.titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BIKE_PEDALS");
                break;
            case 3:
                this.currentBikePartItem = GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.SHIFTER, this.getSelectedCyclistBikeData().GetCurrentLevel(BikePartType.SHIFTER));
                this.titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BIKE_SHIFTERS");
                break;
            case 4:
                this.currentBikePartItem = GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.WHEEL, this.getSelectedCyclistBikeData().GetCurrentLevel(BikePartType.WHEEL));
                this.titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BIKE_WHEELS");
                break;
        }

        // The next part is looked up from the bike's current level for that type. Its upgrade
        // entry supplies the coin price, part count and upgrade time shown below.
        BikePartItem bikePart = GameDataManager.Instance.BikeStaticData.GetNextPart(
            this.currentBikePartItem.Type,
            this.getSelectedCyclistBikeData().GetCurrentLevel(this.currentBikePartItem.Type)
            );

        SpriteLoader.LoadSprite(this.purchasePreviousImage, this.currentBikePartItem.BundleName, this.currentBikePartItem.ImageName);
        SpriteLoader.LoadSprite(this.purchaseImage, bikePart.BundleName, bikePart.ImageName);

        BikeUpgradeItem bikeUpgradeItem = BikeManager.Instance.FindBikeUpgradeFromBikePart(bikePart);

        bool hasEnoughPartsForUpgrade = PlayerInventory.Instance.HasEnoughtBikePartsForUpgrade(bikeUpgradeItem);
        bool hasEnoughSoftCurrency = bikeUpgradeItem.UpgradeStartPriceSoftCurrency <= PlayerInventory.Instance.SoftCurrencyAmount;

        this.purchasePreviousPartsCount.text = PlayerInventory.Instance.GetAmountOfBikeParts(this.currentBikePartItem.Type, currentBikePartItem.Level).ToString();
        // Shown as owned over required, e.g. 3 / 5, and coloured red when the player holds too
        // few.
        this.purchasePartsCount.text =  PlayerInventory.Instance.GetAmountOfBikeParts(bikePart.Type, bikePart.Level).ToString() + " / " + bikeUpgradeItem.UpgradeStartPriceBikePartCount;
        this.purchasePartsCount.color = hasEnoughPartsForUpgrade ? Color.black : Color.red;

        // The level shown is the next part's level out of the type's maximum.
        this.partLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LEVEL") + " " + bikePart.Level.ToString() + "/" + GameDataManager.Instance.BikeStaticData.GetMaximumLevel(bikePart.Type);
        this.descriptionLabel.text = bikePart.Name;
        this.purchaseButtonLabel.text = bikeUpgradeItem.UpgradeStartPriceSoftCurrency.ToString();
        this.purchaseButtonLabel.color = hasEnoughSoftCurrency ? Color.white : Color.red;
        this.upgradeTimeLabel.text = Helpers.GetTimeLeftString(bikeUpgradeItem.UpgradeTime);

        // At the maximum level the previous image is hidden and the purchase image gets a taller
        // anchor, 0.8 instead of 0.55. The not-possible state is shown, and the count becomes just
        // the parts owned at the current level.
        bool isMaximumAchieved = (this.currentBikePartItem.Level >= GameDataManager.Instance.BikeStaticData.GetMaximumLevel(this.currentBikePartItem.Type));

        this.purchasePreviousImage.gameObject.SetActive(!isMaximumAchieved);
        this.purchasePreviousPartsCountBackground.gameObject.SetActive(false);

        this.purchaseImage.rectTransform.anchorMax = new Vector2(0.85f, isMaximumAchieved ? 0.8f : 0.55f);
        this.purchaseImage.rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);

        if (isMaximumAchieved)
        {
            this.notPossibleBuy.SetActive(true);
            this.possibleBuy.SetActive(false);

            this.purchasePartsCount.text = PlayerInventory.Instance.GetAmountOfBikeParts(this.currentBikePartItem.Type, this.currentBikePartItem.Level).ToString();
            this.purchasePartsCount.color = Color.black;
        }
        else
        {
            this.notPossibleBuy.SetActive(false);
            this.possibleBuy.SetActive(true);

            // The part panels are hidden and the stat preview is drawn only when an upgrade is
            // possible.
            for (int i = 0; i < this.partsPanelList.Count; ++i)
            {
                this.partsPanelList[i].Hide(0.3f);
            }

            this.updateTempStats(this.partsPanelList[id].bikePart);
        }

        // Focus is applied in both cases, so partsPanelList needs an entry for every id passed in.
        this.partsPanelList[id].Focus();

        this.purchaseOpened = true;

        Vector2 anchor = this.buyPanel.anchorMax;
        Vector2 anchorMin = this.buyPanel.anchorMin;

        anchor.y = anchorY;
        this.buyPanel.anchorMax = anchor;

        anchorMin.y = anchorY;
        this.buyPanel.anchorMin = anchorMin;

        Vector2 pivot = this.buyPanel.pivot;
        pivot.y = anchorY;
        this.buyPanel.pivot = pivot;

        // The panel is set to zero height and then tweened back to its stored height over 0.6 s
        // after a 0.2 s delay, so it grows out of the anchor point; inTransition stays set until
        // the tween finishes.
        Vector2 sizeDelta = this.buyPanel.sizeDelta;
        Vector2 tempSizeDelta = this.buyPanel.sizeDelta;
        sizeDelta.y = 0.0f;

        this.buyPanel.sizeDelta = sizeDelta;

        this.buyPanel.DOKill(true);
        this.inTransition = true;
        this.buyPanel.DOSizeDelta(tempSizeDelta, 0.6f).SetDelay(0.2f).OnComplete(() =>
        {
            this.inTransition = false;
        });

        this.buyPanel.gameObject.SetActive(true);

        this.buyPanelCanvasGroup.DOKill(true);
        this.buyPanelCanvasGroup.Fade(0.0f, 1.0f, 0.5f).SetDelay(0.2f);
    }

    /// <summary>
    /// Draws the preview segment on each stat bar: the bike's current effect plus the influence of
    /// the open part's next-level upgrade, divided by that stat's maximum. For example, a flat
    /// effect of 40 with influence 8 and a maximum of 120 gives a bar at 0.4 with an 8 segment.
    /// </summary>
    private void updateTempStats(BikePartItem bikePart)
    {
        float normalized = 0.0f;
        float currentValue = 0.0f;
        float influence = 0.0f;
        float maxValue = 0.0f;

        BikePartItem bikePartNext = GameDataManager.Instance.BikeStaticData.GetNextPart(
            this.currentBikePartItem.Type,
            this.getSelectedCyclistBikeData().GetCurrentLevel(this.currentBikePartItem.Type)
            );

        BikeUpgradeItem bikeUpgradeItem = BikeManager.Instance.FindBikeUpgradeFromBikePart(bikePartNext);

        for (int i = 0; i < this.statsPanelList.Count; ++i)
        {
            this.statsPanelList[i].UpdateTempBar(0.0f, 0.0f, 0.0f);
            
            // At part level 10 the bars stay cleared and no preview is drawn.
            if (this.currentBikePartItem.Level == 10)
            {
                continue;
            }

            switch (i)
            {
                case 0:
                    this.statsPanelList[i].panelType = BikeParamType.FLAT_EFFECT;
                    influence = bikeUpgradeItem.FlatEffectInfluence;
                    currentValue = this.getSelectedCyclistBikeData().FlatEffect + influence;
                    maxValue = GameDataManager.Instance.BikeStaticData.MaximumFlatEffect;
                    normalized = currentValue / maxValue;
                    break;
                case 1:
                    this.statsPanelList[i].panelType = BikeParamType.MOUNTAIN_EFFECT;
                    influence = bikeUpgradeItem.MountainEffectInfluence;
                    currentValue = this.getSelectedCyclistBikeData().MountainEffect + influence;
                    maxValue = GameDataManager.Instance.BikeStaticData.MaximumMountainEffect;
                    normalized = currentValue / maxValue;
                    break;
                case 2:
                    this.statsPanelList[i].panelType = BikeParamType.FINISHING_EFFECT;
                    influence = bikeUpgradeItem.FinishingEffectInfluence;
                    currentValue = this.getSelectedCyclistBikeData().FinishingEffect + influence;
                    maxValue = GameDataManager.Instance.BikeStaticData.MaximumFinishingEffect;
                    normalized = currentValue / maxValue;
                    break;
                case 3:
                    this.statsPanelList[i].panelType = BikeParamType.AERODYNAMICS_EFFECT;
                    influence = bikeUpgradeItem.AerodynamicsEffectInfluence;
                    currentValue = this.getSelectedCyclistBikeData().AerodynamicsEffect + influence;
                    maxValue = GameDataManager.Instance.BikeStaticData.MaximumAerodynamicsEffect;
                    normalized = currentValue / maxValue;
                    break;
            }

            // Preview delays step by 0.08 s per panel index.
            this.statsPanelList[i].UpdateTempBar(normalized, influence, 0.08f * i);
        }

    }

    /// <summary>
    /// Resets every preview segment. The delays come from the index, so with four panels they are
    /// 0.3, 0.2, 0.1 and 0 s even though the loop runs backwards.
    /// </summary>
    private void removeTempStats()
    {
        for (int i = this.statsPanelList.Count - 1; i >= 0; --i)
        {
            this.statsPanelList[i].ResetTempBar(0.1f * i);
        }
    }

    /// <summary>
    /// Stores the upgrade action and the two getters, then redraws through Refresh. Because the
    /// getters are called on each later refresh, the view follows whichever cyclist they return at
    /// that time.
    /// </summary>
    public void Reset(Action<BikePartItem, Action> _upgradeSelectedCallback, BikeScreen.GetSelectedCyclistBikeData _getSelectedCyclistBikeData, BikeScreen.GetSelectedCyclistDataId _getSelectedCyclistId)
    {
        this.upgradeSelectedCallback = _upgradeSelectedCallback;
        this.getSelectedCyclistBikeData = _getSelectedCyclistBikeData;
        this.getSelectedCyclistId = _getSelectedCyclistId;

        this.Refresh();
    }

    /// <summary>
    /// Marks the panel closed, replays transitionIn from its start, hides buyPanel and redraws the
    /// parts and stats. updateBikePartsView runs here and again inside updateBikeInfo, and it calls
    /// the bike-data getter without a null check.
    /// </summary>
    public void Refresh()
    {
        this.purchaseOpened = false;
        this.closeModalCanvasGroup.alpha = 0.0f;
        this.animator.Play("transitionIn", -1, 0.0f);

        this.buyPanel.gameObject.SetActive(false);

        updateBikePartsView();

        // The AspectRatioFitter is turned off because an enabled fitter would set the panel size
        // that the open and close tweens animate.
        this.buyPanel.GetComponent<AspectRatioFitter>().enabled = false;

        updateBikeInfo();
    }

    /// <summary>
    /// Returns the button position of the first panel showing a FRAME part and passes its width out
    /// through widthOfRectangle. If no panel shows a frame, it returns Vector3.zero with width 0.
    /// </summary>
    public Vector3 GetFramesPosition(out float widthOfRectangle)
    {
        widthOfRectangle = 0.0f;

        for (int i = 0; i < this.partsPanelList.Count; ++i)
        {
            if (this.partsPanelList[i].bikePart.Type == BikePartType.FRAME)
            {
                return this.partsPanelList[i].GetButtonPosition(out widthOfRectangle);
            }
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Returns the centre of buyPanel as the mean of its four world corners. widthOfRectangle is
    /// the corners' x span as a fraction of Screen.width, e.g. corners at 100 and 500 on a
    /// 1000-pixel screen give 0.4; it is 0 if the span reaches or passes either screen edge.
    /// </summary>
    public Vector3 GetBuyPanelPosition(out float widthOfRectangle)
    {
        Vector3[] corners = new Vector3[4];
        this.buyPanel.GetWorldCorners(corners);

        Vector3 toReturn = Vector3.zero;
        float minWidth = float.MaxValue;
        float maxWidth = float.MinValue;

        for (int i = 0; i < corners.Length; ++i)
        {
            toReturn += corners[i];

            if (corners[i].x < minWidth)
            {
                minWidth = corners[i].x;
            }

            if (corners[i].x > maxWidth)
            {
                maxWidth = corners[i].x;
            }
        }

        widthOfRectangle = maxWidth < Screen.width && minWidth > 0 ? (maxWidth - minWidth) / Screen.width : 0.0f;

        return toReturn / corners.Length;
    }

    /// <summary>
    /// Binds each part panel and its matching in-bike view to one slot. For each, it shows the
    /// panel with a delay of 0.2 s plus 0.1 s per index, points both buttons at partSelected, sets
    /// the part at the bike's current level and clears the highlight. It returns without changes
    /// when the getter yields null.
    /// </summary>
    private void updateBikePartsView()
    {
        BikeData bikeData = this.getSelectedCyclistBikeData();
        if (bikeData == null)
        {
            return;
        }

        for (int i = 0; i < this.partsPanelList.Count; ++i)
        {
            this.partsPanelList[i].Show(0.2f + i * 0.1f);

            // Copying i gives each closure its own slot number; the listeners run after the loop,
            // when i itself is past the end.
            int catched = i;
            // Old listeners are removed first, since this runs on every refresh and would
            // otherwise stack handlers.
            this.partsPanelList[i].button.onClick.RemoveAllListeners();
            this.partsPanelList[i].button.onClick.AddListener(() =>
            {
                SoundManager.Instance.PlaySound("MENU_SELECT");

                this.partSelected(catched);
            });

            switch (i)
            {
                case 0:
                    this.partsPanelList[i].SetBikePart(GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.FRAME, bikeData.GetCurrentLevel(BikePartType.FRAME)), bikeData);
                    break;
                case 1:
                    this.partsPanelList[i].SetBikePart(GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.HANDLEBAR, bikeData.GetCurrentLevel(BikePartType.HANDLEBAR)), bikeData);
                    break;
                case 2:
                    this.partsPanelList[i].SetBikePart(GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.PEDAL, bikeData.GetCurrentLevel(BikePartType.PEDAL)), bikeData);
                    break;
                case 3:
                    this.partsPanelList[i].SetBikePart(GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.SHIFTER, bikeData.GetCurrentLevel(BikePartType.SHIFTER)), bikeData);
                    break;
                case 4:
                    this.partsPanelList[i].SetBikePart(GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.WHEEL, bikeData.GetCurrentLevel(BikePartType.WHEEL)), bikeData);
                    break;
            }

            // inBikePartList is indexed with the same i, so it needs at least as many entries as
            // partsPanelList.
            this.inBikePartList[i].button.onClick.RemoveAllListeners();
            this.inBikePartList[i].button.onClick.AddListener(() =>
            {
                SoundManager.Instance.PlaySound("MENU_SELECT");
                this.partSelected(catched);
            });

            this.inBikePartList[i].Deactive();
        }
    }

    /// <summary>
    /// Ignores taps while a panel tween runs. The slot's anchor is the centre of its band when the
    /// height is split evenly among the panels from the top: with five panels each band is 0.2, so
    /// id 0 gives 1 - 0.2 + 0.1 = 0.9 and id 4 gives 0.1.
    /// </summary>
    private void partSelected(int id)
    {
        if (this.inTransition)
        {
            return;
        }

        this.buyPanel.DOKill(true);

        float verticalAnchor = 1.0f / this.partsPanelList.Count;
        float currentPanelAnchor = 1.0f - ((id + 1) * verticalAnchor) + verticalAnchor * 0.5f;
        this.openPurchase(currentPanelAnchor, id);
    }
}
