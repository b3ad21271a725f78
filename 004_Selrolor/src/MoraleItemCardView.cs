/*
 * Drives one morale item card in a UI list. BuildCard sets the card's fixed look from the item
 * type and stores the click callback. UpdateState refreshes the parts that change: quantity, cost,
 * and the assign prompt for a selected cyclist. Clicked hands the card back to that callback.
 * SetForShop has to come before BuildCard, because BuildCard ends with UpdateState, which hides
 * the cost row outside shop mode, and nothing here shows that row again. Visibility is tracked in
 * two ways: hide/show only flip the Shown flag, while forceHide/forceShow also toggle the
 * GameObject and its CanvasGroup alpha.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MoraleItemCardView : MonoBehaviour
{
    #region SERIALIZABLE_FIELDS
    [SerializeField]
    private RectTransform cardRect;
    [SerializeField]
    private RectTransform innerPanelRect;
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private Button actionButton;
    [SerializeField]
    private GameObject quantityParent;
    [SerializeField]
    private TextMeshProUGUI quantityLabel;
    [SerializeField]
    private TextMeshProUGUI valueLabel;
    [SerializeField]
    private TextMeshProUGUI textLabel;
    [SerializeField]
    private TextMeshProUGUI assignLabel;
    [SerializeField]
    private TextMeshProUGUI costLabel;
    [SerializeField]
    private Image textBackground;
    [SerializeField]
    private Image image;
    [SerializeField]
    private Color pressConferenceTitleColor;
    [SerializeField]
    private Sprite pressConferenceSprite;
    [SerializeField]
    private Color attentionFromDirectorColor;
    [SerializeField]
    private Sprite attentionFromDirectorSprite;
    [SerializeField]
    private Color spaColor;
    [SerializeField]
    private Sprite spaSprite;
    [SerializeField]
    private Color sponsorColor;
    [SerializeField]
    private Sprite sponsorSprite;
    #endregion
    #region PROPERTIES
    public RectTransform CardRect
    {
        get
        {
            return cardRect;
        }
    }
    public MoraleItemData MoraleItemData
    {
        get
        {
            return moraleItemData;
        }
    }
    public bool Shown
    {
        get
        {
            return shown;
        }
    }
    public Button ActionButton
    {
        get
        {
            return actionButton;
        }
    }
    #endregion
    #region PRIVATE_FIELDS
    private MoraleItemData moraleItemData;
    private Vector2 initInerPosition;
    /// <summary>
    /// Set by BuildCard; Clicked does nothing until then.
    /// </summary>
    private System.Action<MoraleItemCardView> clickDelegate;
    private bool isSelected;
    private bool shown;
    private bool forShop;
    #endregion
    #region UNITY_METHODS
    private void Start()
    {
        // Captures the inner panel's world position when the card starts; the Vector2 conversion
        // drops the z component.
        initInerPosition = innerPanelRect.position;
    }
    #endregion
    #region PUBLIC_METHODS
    public void Refresh(CyclistData selectedCyclistData)
    {
        UpdateState(selectedCyclistData);
    }
    /// <summary>
    /// A null cyclist hides the assign row. Otherwise the localized prompt has its "{1}"
    /// placeholder replaced by the cyclist's name. A quantity of 3 shows as "x3".
    /// </summary>
    public void UpdateState(CyclistData selectedCyclistData)
    {
        if (selectedCyclistData != null)
        {
            assignLabel.transform.parent.gameObject.SetActive(true);
            assignLabel.text = FenvaLin.Localization.LocalizationManager.Instance.GetLocalizedString("ID_MORALE_ASSIGN").Replace("{1}", selectedCyclistData.StaticData.Name);
        }
        else
        {
            assignLabel.transform.parent.gameObject.SetActive(false);
        }
        if (moraleItemData != null)
        {
            quantityLabel.text = "x" + moraleItemData.Quantity.ToString();
        }
        // In shop mode only the cost text is written. The parent's active state is left as it is,
        // so a row hidden earlier stays hidden.
        if (forShop && moraleItemData != null)
        {
            costLabel.text = moraleItemData.Cost.ToString();
        }
        else
        {
            costLabel.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Needs a non-null item, since its Type is read at once. Each known type takes its morale
    /// bonus from the game data table under the matching influence type, so a table value of 10
    /// shows "+10". It also gets its own localized title, color and sprite. An unlisted type leaves
    /// the previous content in place.
    /// </summary>
    public void BuildCard(MoraleItemData _moraleItemData, System.Action<MoraleItemCardView> _clickDelegate)
    {
        moraleItemData = _moraleItemData;
        clickDelegate = _clickDelegate;
        switch (moraleItemData.Type)
        {
            case MoraleItemType.ATTENTION_FROM_DIRECTOR:
                valueLabel.text = "+" + GameDataManager.Instance.MoraleInfluences[MoraleInfluenceType.ATTENTION_FROM_DIRECTOR].ToString();
                textLabel.text = FenvaLin.Localization.LocalizationManager.Instance.GetLocalizedString("ID_MORALE_ATTENTION_FROM_DIRECTOR");
                textBackground.color = attentionFromDirectorColor;
                image.sprite = attentionFromDirectorSprite;
                break;
            case MoraleItemType.SPA:
                valueLabel.text = "+" + GameDataManager.Instance.MoraleInfluences[MoraleInfluenceType.SPA].ToString();
                textLabel.text = FenvaLin.Localization.LocalizationManager.Instance.GetLocalizedString("ID_MORALE_SPA");
                textBackground.color = spaColor;
                image.sprite = spaSprite;
                break;
            case MoraleItemType.SPONSOR:
                valueLabel.text = "+" + GameDataManager.Instance.MoraleInfluences[MoraleInfluenceType.SPONSOR].ToString();
                textLabel.text = FenvaLin.Localization.LocalizationManager.Instance.GetLocalizedString("ID_MORALE_SPONSOR");
                textBackground.color = sponsorColor;
                image.sprite = sponsorSprite;
                break;
            case MoraleItemType.PRESS_CONFERENCE:
                valueLabel.text = "+" + GameDataManager.Instance.MoraleInfluences[MoraleInfluenceType.PRESS_CONFERENCE].ToString();
                textLabel.text = FenvaLin.Localization.LocalizationManager.Instance.GetLocalizedString("ID_MORALE_PRESS_CONFERENCE");
                textBackground.color = pressConferenceTitleColor;
                image.sprite = pressConferenceSprite;
                break;
            default:
                break;
        }

        // Passing null resets the card to the no-cyclist layout and applies the current quantity
        // and shop setting.
        UpdateState(null);
    }

    public void Clicked()
    {
        if (clickDelegate != null)
            clickDelegate(this);
    }

    internal void hide()
    {
        shown = false;
    }

    internal void show()
    {
        shown = true;
    }

    /// <summary>
    /// Unlike hide, this also deactivates the object, and leaves alpha at 0.3 until forceShow
    /// restores 1.
    /// </summary>
    internal void forceHide()
    {
        gameObject.SetActive(false);
        shown = false;
        canvasGroup.alpha = 0.3f;
    }

    internal void forceShow()
    {
        gameObject.SetActive(true);
        shown = true;
        canvasGroup.alpha = 1;
    }

    /// <summary>
    /// Disabling the Button component stops the selected card from taking more clicks while it
    /// stays visible.
    /// </summary>
    internal void setSelectedState()
    {
        actionButton.enabled = false;
    }

    internal void removeSelectedState()
    {
        actionButton.enabled = true;
    }

    /// <summary>
    /// DOKill(true) first completes any tween running on the card rect, so the new tweens start
    /// from its final position. Both tweens use From, which animates from the given value to the
    /// current one. Alpha rises from 0 over 0.3 s. With side = 1 the card slides in over 0.7 s from
    /// 100 units left of where it is; side = -1 brings it from the right.
    /// </summary>
    public void AnimateChange(int side)
    {
        cardRect.DOKill(true);
        canvasGroup.DOFade(0, 0.3f).From();
        cardRect.DOLocalMoveX(cardRect.localPosition.x - side * 100, 0.7f).From();
    }

    public void SetForShop()
    {
        forShop = true;
    }
    #endregion
}
