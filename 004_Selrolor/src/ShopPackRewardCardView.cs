/*
 * Shows one reward card from a shop pack that gently pulses in size and, when tapped, flips
 * horizontally to reveal soft currency, bike parts or a cyclist card. Init prepares the card for a
 * reward: it picks the background by rarity, hides every content object, and hides the whole card
 * if its type has nothing to give. OnCardClick starts the flip and runs the caller's callback.
 * Update then drives the flip each frame and calls UnlockContent at the midpoint to switch on the
 * content that matches Type.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopPackRewardCardView : MonoBehaviour
{
    private const float FLOATING_MODIFIER = 0.012f;
    private const float REVEAL_ANIMATION = 0.6f;

    private static readonly Vector3 CYCLIST_PARENT_HIDDEN_SIZE = new Vector3(1.43f, 1.415f, 1.415f);
    private static readonly Vector3 CYCLIST_PARENT_SHOWN_SIZE = new Vector3(1.63f, 1.615f, 1.615f);

    public enum RewardCardViewType
    {
        SoftCurrency,
        Cyclist,
        BikeParts
    }

    public GameObject GameObject;
    public Transform Transform;
    public Button CardButton;
    public Image LeftBgPart;
    public Image RightBgPart;

    public Transform Outline;
    public GameObject CardGlow;
    public GameObject TapToRevealLabel;

    [Header("BikeParts")] public GameObject BikePartsParent;
    public List<BikePartRewardView> BikePartElements;

    [Header("Soft Currency")] public GameObject SoftCurrencyParent;
    public TextMeshProUGUI SoftCurrencyAmount;
    public TextMeshProUGUI SoftCurrencyAmountOutline;

    [Header("CyclistCard")] public GameObject CyclistCardParent;

    public GameObject EmptyLabel;

    public CyclistCardView cardView;

    [Space]
    [Header("Prefabs")]
    public CyclistCardView CyclistCardPrefab;

    public Sprite BronzeBg;
    public Sprite SilverBg;
    public Sprite GoldBg;

    public RewardCardViewType Type { get; private set; }
    public bool IsPressed { get; private set; }

    private ShopPackReward packReward;

    private System.Action clickCallback;

    private float randomOffset;
    private float animationTimer;

    private Vector3 finalCyclistCardSize = Vector3.zero;

    private void Update()
    {
        // randomOffset (2 to 7) sets the pulse frequency so cards pulse out of step. The amplitude
        // keeps the scale between 0.988 and 1.012.
        float additionalScale = Mathf.Sin(Time.realtimeSinceStartup * randomOffset) * FLOATING_MODIFIER;
        Transform.localScale = new Vector3(1f + additionalScale, 1f + additionalScale, 1);

        if (IsPressed)
        {
            animationTimer += Time.deltaTime;
            // First 0.3 s of the flip: x shrinks from 1 to 0 while y keeps pulsing. For example,
            // at 0.15 s x is 0.5.
            if (animationTimer < 0.3f)
            {
                Transform.localScale = new Vector3(
                    Mathf.Lerp(1, 0, animationTimer / 0.3f),
                    Transform.localScale.y,
                    1);
            }
            else if (animationTimer < REVEAL_ANIMATION)
            {
                // Content is unlocked only while none of the four content objects is active. This
                // makes it happen on the first frame of the second half, when the card is edge-on.
                if (!BikePartsParent.activeSelf
                    && !SoftCurrencyParent.activeSelf
                    && !CyclistCardParent.activeSelf
                    && !EmptyLabel.activeSelf)
                {
                    UnlockContent();
                }

                // t runs from 0 to 1 between 0.3 s and 0.6 s. For example, at 0.45 s t is 0.5.
                float t = (animationTimer - 0.3f) / 0.3f;
                Transform.localScale = new Vector3(
                    Mathf.Lerp(0, 1, t),
                    Transform.localScale.y,
                    1);
                // If nothing set a cyclist to reveal, finalCyclistCardSize is still the hidden
                // size, so this lerp holds the scale steady.
                CyclistCardParent.transform.localScale = Vector3.Lerp(CYCLIST_PARENT_HIDDEN_SIZE, finalCyclistCardSize, t);
                // The outline grows by the same ratio as the cyclist parent. At the shown size
                // this is 1.1 × 1.63 / 1.43 ≈ 1.25.
                Outline.localScale = Vector3.one * 1.1f * (CyclistCardParent.transform.localScale.x / CYCLIST_PARENT_HIDDEN_SIZE.x);
            }
            else if (CyclistCardParent.transform.localScale != finalCyclistCardSize)
            {
                Transform.localScale = new Vector3(1, Transform.localScale.y, 1);
                CyclistCardParent.transform.localScale = finalCyclistCardSize;
                Outline.localScale = Vector3.one * 1.1f * (CyclistCardParent.transform.localScale.x / CYCLIST_PARENT_HIDDEN_SIZE.x);
            }
        }
    }

    /// <summary>
    /// cardId is cast straight to the enum: 0 is soft currency, 1 is cyclist, 2 is bike parts.
    /// rarityId 1 gives bronze, 2 gives silver and any other value gives gold.
    /// </summary>
    public void Init(ShopPackReward _packReward, uint cardId, uint rarityId, System.Action _callback)
    {
        packReward = _packReward;
        clickCallback = _callback;
        Type = (RewardCardViewType)cardId;
        IsPressed = false;
        LeftBgPart.sprite = RightBgPart.sprite = rarityId == 1 ? BronzeBg : rarityId == 2 ? SilverBg : GoldBg;

        // A cyclist card never counts as empty here, because UnlockContent falls back to soft
        // currency or the empty label.
        bool emptyCardReward =
            Type == RewardCardViewType.SoftCurrency && packReward.softCurrency == 0
            || Type == RewardCardViewType.BikeParts && (packReward.bikeParts == null || !(packReward.bikeParts.Count > 0));

        GameObject.SetActive(!emptyCardReward);
        BikePartsParent.SetActive(false);
        SoftCurrencyParent.SetActive(false);
        CyclistCardParent.SetActive(false);
        EmptyLabel.SetActive(false);
        TapToRevealLabel.SetActive(true);
        CardButton.interactable = true;

        randomOffset = UnityEngine.Random.Range(2f, 7f);
        float additionalScale = Mathf.Sin(Time.realtimeSinceStartup * randomOffset) * FLOATING_MODIFIER;
        Transform.localScale = new Vector3(1f, 1f + additionalScale, 1);
        // Resetting the final size stops a reused card from keeping a previous cyclist's shown
        // size.
        CyclistCardParent.transform.localScale = finalCyclistCardSize = CYCLIST_PARENT_HIDDEN_SIZE;
        Outline.localScale = Vector3.one * 1.1f;
        CardGlow.SetActive(false);

        if (packReward.cyclistData != null)
        {
            // The cyclist view is created on the first Init that has cyclist data and is reused by
            // later calls.
            if (cardView == null)
            {
                cardView = UnityEngine.Object.Instantiate<CyclistCardView>(CyclistCardPrefab);
                cardView.transform.SetParent(CyclistCardParent.transform);
            }

            cardView.gameObject.SetActive(true);
            cardView.buildCard(new CyclistData(packReward.cyclistData));
            cardView.updateState();
            cardView.transform.localScale = Vector3.one * 0.8f;
            cardView.actionButton.enabled = false;
        }
        else if (cardView != null)
        {
            cardView.gameObject.SetActive(false);
        }

        // Null bike parts are treated as none, so the loop only switches elements off.
        Dictionary<BikePartType, uint> bikeParts = packReward.bikeParts ?? new Dictionary<BikePartType, uint>();
        var dict = bikeParts.GetEnumerator();
        for (int i = 0; i < BikePartElements.Count; i++)
        {
            BikePartElements[i].SetActive(false);

            // With exactly three parts, slot 1 gets no data, so the parts go into slots 0, 2 and
            // 3.
            if (bikeParts.Count == 3 && i == 1)
                continue;

            if (dict.MoveNext())
            {
                BikePartElements[i].SetData(dict.Current.Key, dict.Current.Value);
            }
        }

        uint packAmount;
        packAmount = packReward.softCurrency;

        // For cyclist cards without a cyclist, UnlockContent later replaces this text with the
        // multiplied amount.
        string textValue = packAmount.ToString();

        SoftCurrencyAmountOutline.text = textValue;
        SoftCurrencyAmount.text = textValue;
    }

    /// <summary>
    /// Repeat taps are ignored and the button is disabled, so the callback runs once per Init.
    /// _callback must not be null.
    /// </summary>
    public void OnCardClick()
    {
        if (IsPressed)
        {
            return;
        }

        animationTimer = 0;
        IsPressed = true;
        CardButton.interactable = false;
        clickCallback.Invoke();
    }

    
    private void UnlockContent()
    {
        if (Type == RewardCardViewType.BikeParts)
        {
            BikePartsParent.SetActive(packReward.bikeParts.Count > 0);
            EmptyLabel.SetActive(packReward.bikeParts.Count <= 0);

            CardGlow.SetActive(true);
            TapToRevealLabel.SetActive(false);
        }
        else if (Type == RewardCardViewType.Cyclist)
        {
            TapToRevealLabel.SetActive(false);
            if (packReward.cyclistData != null)
            {
                CyclistCardParent.SetActive(true);
                EmptyLabel.SetActive(false);
                finalCyclistCardSize = CYCLIST_PARENT_SHOWN_SIZE;
            }
            else
            {
                CyclistCardParent.SetActive(false);
                // The cyclist fallback shows the amount times the multiplier. For example, 100 × 3
                // shows 300.
                var multiplier = packReward.softCurrency * packReward.softCurrencyMultiplier;

                string textValue = multiplier.ToString( );

                SoftCurrencyAmountOutline.text = textValue;
                SoftCurrencyAmount.text = textValue;

                // Visibility depends on the base amount, not the multiplied one.
                SoftCurrencyParent.SetActive(!(packReward.softCurrency == 0));
                EmptyLabel.SetActive(packReward.softCurrency == 0);

                CardGlow.SetActive(true);
                // The cyclist parent stays at the hidden size, so Update does not grow it or the
                // outline.
                finalCyclistCardSize = CYCLIST_PARENT_HIDDEN_SIZE;
            }
        }
        else if (Type == RewardCardViewType.SoftCurrency)
        {
            SoftCurrencyParent.SetActive(!(packReward.softCurrency == 0));
            EmptyLabel.SetActive(packReward.softCurrency == 0);

            CardGlow.SetActive(true);
            TapToRevealLabel.SetActive(false);
        }
    }
}
