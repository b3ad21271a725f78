/*
 * Lets the player spend morale item points on a team's cyclists, either one card per click on a
 * cyclist's button or as many as fit through the auto-assign button. Build wires button i to the
 * cyclist at index i and then calls CyclistsChanged, which totals the morale still missing across
 * the team. UpdateFillButtons draws the points bar against that total and enables only the buttons
 * that can still apply a card. Manual clicks take items from the inventory one at a time.
 * Auto-assign tallies its cards, syncs morale to the server once and removes all the items in one
 * batch.
 */
using FenvaLin.Player;
using Selrolor.Belvinia.Entities;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;
using DG.Tweening;

namespace Selrolor.FenvaLin
{
    public class MoraleFillController : MonoBehaviour
    {
        [SerializeField]
        private List<Button> moraleButtons;

        [SerializeField]
        private GameObject autoAssignMoraleParent;

        [SerializeField]
        private Button autoAssignMoraleButton;

        [SerializeField]
        private TextMeshProUGUI moralePointsCountLabel;

        [SerializeField]
        private Image moralePointsBar;

        /// <summary>
        /// Invoked through UpdateCards before the buttons are refreshed; may be null.
        /// </summary>
        private Action updateCardsCallback;
        /// <summary>
        /// Morale still missing across the team, summed when CyclistsChanged runs and not
        /// recomputed after later clicks.
        /// </summary>
        private int maxMoralePoints;
        private List<CyclistData> currentCyclists;

        public void Build(Action _updateCardsCallback, List<CyclistData> _cyclists)
        {
            updateCardsCallback = _updateCardsCallback;
            for (int i = 0; i < moraleButtons.Count; i++)
            {
                int id = i; // due to the lambdas
                moraleButtons[i].onClick.RemoveAllListeners();
                moraleButtons[i].onClick.AddListener(() =>
                {
                    SoundManager.Instance.PlaySound("MENU_SELECT");
                    MoraleButtonClickedForCyclist(id);
                });
            }
            autoAssignMoraleButton.onClick.RemoveAllListeners();
            autoAssignMoraleButton.onClick.AddListener(() =>
            {
                SoundManager.Instance.PlaySound("MENU_SELECT");
                FillAllMorale();
            });

            CyclistsChanged(_cyclists);
        }

        /// <summary>
        /// A null list hides the buttons and keeps the previous cyclists and total. Two cyclists
        /// with a league maximum of 10 and current morale 4 and 10 give maxMoralePoints 6 + 0 = 6.
        /// </summary>
        public void CyclistsChanged(List<CyclistData> cyclists)
        {
            if (cyclists != null)
            {
                currentCyclists = cyclists;
                maxMoralePoints = 0;
                for (int i = 0; i < cyclists.Count; i++)
                {
                    int maxMorale = GameDataManager.Instance.MoraleMaxValue[cyclists[i].StaticData.LeagueLevel];
                    maxMoralePoints += maxMorale - BelviniaManager.Instance.GetCyclistMoraleData(cyclists[i].StaticData.CyclistId).GetMoraleTotalValue();
                }

                UpdateCards(cyclists);
            }

            autoAssignMoraleParent.SetActive(cyclists != null);
            for (int i = 0; i < moraleButtons.Count; i++)
            {
                moraleButtons[i].gameObject.SetActive(cyclists != null);
            }
        }

        private void UpdateCards(List<CyclistData> cyclists)
        {
            if (updateCardsCallback != null)
            {
                updateCardsCallback();
            }

            UpdateFillButtons(cyclists);
        }

        public void UpdateFillButtons(List<CyclistData> cyclists)
        {
            int pointsCount = PlayerInventory.Instance.AllMoraleItemsPointsCount;
            moralePointsCountLabel.text = pointsCount.ToString();
            // The fraction of missing morale the player's points could cover, capped at 1: 3
            // points against 6 missing gives 0.5, 9 points give 1, and a total of 0 fills the bar.
            float targetXvalue = maxMoralePoints != 0 ? Mathf.Min(1, pointsCount / (float)maxMoralePoints) : 1f;

            // The bar's right anchor is tweened to that fraction over one second, keeping its y.
            DOTween.To(() => moralePointsBar.rectTransform.anchorMax, x => moralePointsBar.rectTransform.anchorMax = x, new Vector2(targetXvalue, moralePointsBar.rectTransform.anchorMax.y), 1f);

            bool allMaxOrZeroMorale = true;
            // Button i follows cyclist i, so moraleButtons needs at least as many entries as there
            // are cyclists.
            for (int i = 0; i < cyclists.Count; i++)
            {
                CyclistMoraleData moraleData = BelviniaManager.Instance.GetCyclistMoraleData(cyclists[i].StaticData.CyclistId);
                int moraleValue = moraleData.GetMoraleTotalValue();
                int maxMorale = GameDataManager.Instance.MoraleMaxValue[cyclists[i].StaticData.LeagueLevel];
                // A cyclist already at its maximum, or an empty inventory, disables that cyclist's
                // button; the auto-assign button stays enabled only if some cyclist button is
                // enabled.
                if (moraleValue >= maxMorale || pointsCount <= 0)
                {
                    moraleButtons[i].interactable = false;
                }
                else
                {
                    moraleButtons[i].interactable = true;
                    allMaxOrZeroMorale = false;
                }
            }

            if (pointsCount <= 0 || allMaxOrZeroMorale)
            {
                if (autoAssignMoraleButton != null)
                    autoAssignMoraleButton.interactable = false;
            }
            else
            {
                if (autoAssignMoraleButton != null)
                    autoAssignMoraleButton.interactable = true;
            }
        }

        /// <summary>
        /// Turns every button off without hiding it; UpdateFillButtons enables them again from the
        /// current state.
        /// </summary>
        public void DisableAllButtons()
        {
            for (int i = 0; i < moraleButtons.Count; i++)
            {
                moraleButtons[i].interactable = false;
            }
            if (autoAssignMoraleButton != null)
                autoAssignMoraleButton.interactable = false;
        }

        private void FillAllMorale()
        {
            // Each pass offers one card to each cyclist in turn, and passes repeat while any card
            // was applied. The counter ends the loop once it drops below zero, which is after at
            // most 151 passes.
            int maxIterations = 150;
            Dictionary<MoraleItemType, int> moraleCardsToTakeFromPlayer = new Dictionary<MoraleItemType, int>();
            MoraleItemType moraleUsed = MoraleItemType.NONE;

            bool shouldSyncWithServer = false;
            bool allMaxed = false;
            do
            {
                allMaxed = false;
                for (int i = 0; i < currentCyclists.Count; i++)
                {
                    // The running tally is passed to SelectBestMoraleCard and then increased by
                    // the card it returns.
                    moraleUsed = MoraleButtonClickedForCyclist(i, true, moraleCardsToTakeFromPlayer);
                    if (moraleUsed != MoraleItemType.NONE)
                    {
                        if (moraleCardsToTakeFromPlayer.ContainsKey(moraleUsed))
                            moraleCardsToTakeFromPlayer[moraleUsed]++;
                        else
                            moraleCardsToTakeFromPlayer.Add(moraleUsed, 1);

                        // Set when this pass applied a card, which keeps the loop going.
                        allMaxed = true;
                        shouldSyncWithServer = true;
                    }
                }

                maxIterations--;

                if (maxIterations < 0)
                    break;
            }
            while (allMaxed);

            // Auto mode skips the per-card inventory reduction, so the applied cards are sent to
            // the server once here and removed from the inventory in one batch below.
            if (shouldSyncWithServer)
                BelviniaManager.Instance.SendToServerDataAboutCyclistsMorale(currentCyclists);

            if (moraleCardsToTakeFromPlayer != null && moraleCardsToTakeFromPlayer.Count > 0)
            {
                ItemsCollection itemsToSend = new ItemsCollection();
                foreach (KeyValuePair<MoraleItemType, int> item in moraleCardsToTakeFromPlayer)
                {
                    itemsToSend.Add(PlayerInventory.Instance.GetMoraleItemKey(item.Key), (uint)item.Value);
                }
                // The cards are refreshed in the callback whatever its success value.
                PlayerInventory.Instance.RemoveItems(itemsToSend, (success) => {
                    UpdateCards(currentCyclists);
                });
            }
        }

        private MoraleItemType MoraleButtonClickedForCyclist(int cyclistNumberInTeam, bool fromAutoAssign = false, Dictionary<MoraleItemType, int> moraleCardsToTakeFromPlayer = null)
        {
            // A missing list or an out-of-range index yields no cyclist, and NONE is returned.
            CyclistData cyclist = (currentCyclists != null && currentCyclists.Count > cyclistNumberInTeam) ? currentCyclists[cyclistNumberInTeam] : null;
            if (cyclist != null)
            {
                CyclistMoraleData cyclistMoraleData = BelviniaManager.Instance.GetCyclistMoraleData(cyclist.StaticData.CyclistId);
                if (cyclistMoraleData != null)
                {
                    int curValue = cyclistMoraleData.GetMoraleTotalValue();
                    int maxMorale = GameDataManager.Instance.MoraleMaxValue[cyclist.StaticData.LeagueLevel];
                    // Missing points: a maximum of 10 with current morale 7 gives 3; at 0 or below
                    // no card is chosen.
                    int pointsReq = maxMorale - curValue;

                    if (pointsReq > 0)
                    {
                        MoraleItemType moraleId = CyclistMoraleData.SelectBestMoraleCard(pointsReq, moraleCardsToTakeFromPlayer);
                        if (moraleId != MoraleItemType.NONE)
                        {
                            // Manual clicks apply the card with true, take it from the inventory
                            // and refresh the cards when that completes; auto-assign leaves both
                            // steps to FillAllMorale.
                            cyclistMoraleData.ApplyInfluence(moraleId, !fromAutoAssign);
                            if (!fromAutoAssign)
                            {
                                PlayerInventory.Instance.ReduceMoraleItemsCount(moraleId, () =>
                                    UpdateCards(currentCyclists), null);
                            }
                            return moraleId;
                        }
                    }
                }
            }
            return MoraleItemType.NONE;
        }
    }
}
