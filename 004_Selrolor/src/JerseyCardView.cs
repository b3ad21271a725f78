/*
 * Shows one jersey card in a shop-style list with its image, name, cost and a background tinted by
 * league. BuildCard binds the jersey data and click callback, loads the jersey sprite, fills the
 * labels, picks the league background, wires the button and then calls UpdateState. UpdateState
 * toggles the selected, bought and to-buy markers from the player's current jersey, the bought
 * flag and whether the card sits in a confirm popup. The animation helpers match FlagCardView:
 * they track a shown flag, set activation and alpha, and slide and fade the card in.
 */
using Selrolor.ApplicationServices;
using UnityEngine;
using System;
using Selrolor.Belvinia.Client.Services;
using Selrolor.Belvinia.Entities;
using UnityEngine.UI;
using TMPro;
using FenvaLin.ResourcesManagement.Loading;
using DG.Tweening;

/// <summary>
/// One image card in one cell of Collection.
/// </summary>
public class JerseyCardView : MonoBehaviour
{

    #region Variables

    
    //shared
    [SerializeField]
    private RectTransform cardRect = null;

    [SerializeField]
    private RectTransform innerPanelRect = null;

    [SerializeField]
    private CanvasGroup canvasGroup = null;

    //data
    private JerseyStaticData jerseyData;

    [SerializeField]
    private Button actionButton = null;

    [SerializeField]
    private GameObject alreadyBoughtParent = null;

    [SerializeField]
    private GameObject toBuyParent = null;

    [SerializeField]
    private GameObject alreadySelectedParent = null;

    private Vector2 initInerPosition;

    /// <summary>
    /// This stays null until BuildCard runs, and Clicked checks for null before calling it.
    /// </summary>
    private Action<JerseyStaticData> clickDelegate;

    [SerializeField]
    private TextMeshProUGUI labelName;

    [SerializeField]
    private Image jerseyImage;

    [SerializeField]
    private TextMeshProUGUI costLabel;

    private bool isSelected = false;
    private bool shown = false;

    [SerializeField]
    private Image leftBackground;

    [SerializeField]
    private Image rightBackground;

    [SerializeField]
    private Image leftFadeBackground;

    [SerializeField]
    private Image rightFadeBackground;

    [SerializeField]
    private Sprite goldBackgroundSprite;

    [SerializeField]
    private Sprite silverBackgroundSprite;

    [SerializeField]
    private Sprite bronzeBackgroundSprite;
    #endregion

    #region Properties

    public RectTransform CardRect
    {
        get
        {
            return this.cardRect;
        }
    }

    public JerseyStaticData JerseyData
    {
        get
        {
            return this.jerseyData;
        }
    }

    public bool Shown
    {
        get { return shown; }
    }
    public Button ActionButton
    {
        get { return actionButton; }
    }

    #endregion

    #region Unity methods
    
    // Use this for initialization
    private void Start () {
        initInerPosition = innerPanelRect.position;
    }

    #endregion

    #region Public methods

    public void Refresh(JerseyStaticData playerSelectedJersey, bool isBought)
    {
        UpdateState(playerSelectedJersey, isBought);
    }

    /// <summary>
    /// forConfirmPopup hides the bought and to-buy markers so that only the selection marker can
    /// appear.
    /// </summary>
    public void UpdateState(JerseyStaticData playerSelectedJersey, bool isBought, bool forConfirmPopup = false)
    {
        // Before BuildCard there is no jersey data, so the call does nothing. After that,
        // playerSelectedJersey must not be null because its id is read.
        if (jerseyData == null)
            return;
        // Selection compares only JerseyDataId, so two data objects with the same id count as the
        // same jersey.
        this.isSelected = jerseyData.JerseyDataId == playerSelectedJersey.JerseyDataId;

        actionButton.enabled = !isSelected;

        this.alreadySelectedParent.SetActive(isSelected);
        // The bought marker gives way to the selected marker. For example, a bought jersey that is
        // also selected shows only the selected marker, and in a popup neither bought nor to-buy
        // is shown.
        this.alreadyBoughtParent.SetActive(isBought && !forConfirmPopup && !isSelected);
        this.toBuyParent.SetActive(!isBought && !forConfirmPopup);
    }

    public void BuildCard(JerseyStaticData _jerseyData, JerseyStaticData playerSelectedJersey, Action<JerseyStaticData> _clickDelegate, bool isBought, bool forConfirmPopup = false)
    {
        this.jerseyData = _jerseyData;
        this.clickDelegate = _clickDelegate;

        // The jersey sprite is looked up in "teamjerseys-gfx" using the jersey id as text for its
        // key.
        SpriteLoader.LoadSprite(jerseyImage, "teamjerseys-gfx", jerseyData.JerseyDataId.ToString());

        this.labelName.text = jerseyData.Name;
        costLabel.text = jerseyData.Cost.ToString();

        // The gold starting value is always overwritten by the switch below.
        Sprite backgoundSprite = goldBackgroundSprite;

        // BRONZE shares its branch with default, so any league other than SILVER or GOLD gets the
        // bronze background.
        switch (jerseyData.League)
        {
            case LeagueCategory.BRONZE:
            default:
                backgoundSprite = bronzeBackgroundSprite;
                break;
            case LeagueCategory.SILVER:
                backgoundSprite = silverBackgroundSprite;
                break;
            case LeagueCategory.GOLD:
                backgoundSprite = goldBackgroundSprite;
                break;
        }
        // All four background images use the same league sprite.
        leftBackground.sprite = backgoundSprite;
        rightBackground.sprite = backgoundSprite;
        leftFadeBackground.sprite = backgoundSprite;
        rightFadeBackground.sprite = backgoundSprite;

        // Old listeners are removed so that a reused card fires its callback only once per click.
        actionButton.onClick.RemoveAllListeners();
        actionButton.onClick.AddListener(() =>
        {
            Clicked();
        });

        // The state is applied last, after jerseyData is set, so the null check in UpdateState
        // passes.
        UpdateState(playerSelectedJersey, isBought, forConfirmPopup);
    }
    
    private void Clicked()
    {
        if (clickDelegate != null)
            clickDelegate(jerseyData);
    }

    #endregion

    #region Animations
    internal void hide()
    {
        shown = false;
    }
    internal void show()
    {
        shown = true;
    }
    /// <summary>
    /// The alpha drops to 0.3 while the object is inactive, so the card still looks faded if it is
    /// later activated some other way; forceShow restores it to 1.
    /// </summary>
    internal void forceHide()
    {
        this.gameObject.SetActive(false);
        shown = false;

        canvasGroup.alpha = 0.3f;
    }
    internal void forceShow()
    {
        this.gameObject.SetActive(true);
        shown = true;

        canvasGroup.alpha = 1f;
    }
    internal void setSelectedState()
    {
        actionButton.enabled = false;
    }
    internal void removeSelectedState()
    {
        actionButton.enabled = true;
    }
    //Tweenow animacja
    public void AnimateChange(int side)
    {
        // Running tweens on cardRect are completed first, so the slide starts from the card's
        // resting x.
        cardRect.DOKill(true);
        canvasGroup.DOFade(0, 0.3f).From();
        // With side -1 the card starts 100 units to the right of its place and slides back over
        // 0.7 s, while it fades in from 0 over 0.3 s.
        cardRect.DOLocalMoveX(cardRect.localPosition.x - side * 100f, 0.7f).From();
    }
    #endregion
}
