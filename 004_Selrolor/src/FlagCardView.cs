/*
 * Shows one selectable nationality card with a flag, a localized name and a click button.
 * BuildCard binds the nationality and the click callback, loads the flag sprite, wires the button
 * and then calls UpdateState. UpdateState marks the card as selected when its nationality matches
 * the player's choice, which disables the button and shows a marker. The animation helpers track a
 * shown flag, toggle the card's visibility and alpha, and slide and fade the card in. BuildCard
 * has to run before any click, because Clicked calls the delegate it stores.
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
public class FlagCardView : MonoBehaviour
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
    private string nationality;

    [SerializeField]
    private Button actionButton = null;

    [SerializeField]
    private GameObject alreadySelectedParent = null;

    private Vector2 initInerPosition;

    private Action<string> clickDelegate;

    [SerializeField]
    private TextMeshProUGUI labelName;

    [SerializeField]
    private Image flagImage;

    private bool isSelected = false;
    private bool shown = false;

    #endregion

    #region Properties

    public RectTransform CardRect
    {
        get
        {
            return this.cardRect;
        }
    }

    public string Nationality
    {
        get
        {
            return this.nationality;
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
    private void Start()
    {
        initInerPosition = innerPanelRect.position;
    }

    #endregion

    #region Public methods

    public void Refresh(string playerSelectedNationality)
    {
        UpdateState(playerSelectedNationality);
    }

    public void UpdateState(string playerSelectedNationality)
    {
        // Before BuildCard the nationality is null, so the card is never selected. The match uses
        // ordinal string equality and is case sensitive.
        this.isSelected = nationality != null && nationality.Equals(playerSelectedNationality);

        // A selected card cannot be clicked again, so picking the current nationality does not
        // fire the callback.
        actionButton.enabled = !isSelected;

        this.alreadySelectedParent.SetActive(isSelected);
    }

    public void BuildCard(string _nationality, string playerSelectedNationality, Action<string> _clickDelegate)
    {
        this.nationality = _nationality;
        this.clickDelegate = _clickDelegate;

        // The flag sprite is looked up in "flagssmall-gfx" using the nationality string itself as
        // its key.
        SpriteLoader.LoadSprite(flagImage, "flagssmall-gfx", nationality);

        this.labelName.text = Helpers.GetLocalizedNationality(this.nationality);

        // Old listeners are removed so that rebuilding a reused card does not stack handlers and
        // each click fires the callback once.
        actionButton.onClick.RemoveAllListeners();
        actionButton.onClick.AddListener(() =>
        {
            Clicked();
        });

        UpdateState(playerSelectedNationality);
    }

    private void Clicked()
    {
        clickDelegate(nationality);
    }

    #endregion

    #region Animations
    /// <summary>
    /// hide and show only flip the Shown flag and leave the visuals untouched; forceHide and
    /// forceShow also change activation and alpha.
    /// </summary>
    internal void hide()
    {
        shown = false;
    }
    internal void show()
    {
        shown = true;
    }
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
        // DOKill(true) completes any running tweens on cardRect, so the localPosition read below
        // is the resting one.
        cardRect.DOKill(true);
        canvasGroup.DOFade(0, 0.3f).From();
        // From() makes these tweens start at the given values and end at the current ones. With
        // side 1 the card fades in from 0 over 0.3 s and slides from 100 units left of its place
        // over 0.7 s; with side -1 it comes from the right.
        cardRect.DOLocalMoveX(cardRect.localPosition.x - side * 100f, 0.7f).From();
    }
    #endregion
}
