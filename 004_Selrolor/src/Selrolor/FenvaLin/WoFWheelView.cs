/*
 * Lays out the wheel's reward slices from a configuration and rotates the wheel background.
 * SetData first clears every existing entry with null data. For a non-empty reward list, it
 * instantiates entries from the prefab until there is one per reward, then gives each reward an
 * equal slice, a color cycled from the free or premium palette, and its rotation. Entries are
 * reused across configurations and none are destroyed here, so a shorter list leaves the extra
 * entries cleared.
 */
using Selrolor.WheelOfFortune;
using System.Collections.Generic;
using UnityEngine;

namespace Selrolor.FenvaLin
{
    public class WoFWheelView : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private List<WoFRewardEntry> RewardsEntries;
        [SerializeField] private RectTransform WheelBg;
        [SerializeField] private RectTransform WheelOutline;
        [Header("Prefabs")]
        [SerializeField] private WoFRewardEntry EntryPrefab;
        [Header("Parameters")]
        [SerializeField] private float initialRotation;
        [SerializeField] private Color[] freeBgColors;
        [SerializeField] private Color[] premiumBgColors;

        private WoFConfiguration rewardsConfiguration;
        private float currentRotationInDegrees;

        public float GetRotationInDegrees()
        {
            return currentRotationInDegrees;
        }

        public void SetRotationInDegrees(float _currentRotation)
        {
            currentRotationInDegrees = _currentRotation;
            // The shown angle is clamped to at least initialRotation, while the stored value stays
            // unclamped. Example: with initialRotation 10, a rotation of 5 shows 10 but
            // GetRotationInDegrees returns 5.
            WheelBg.localRotation = Quaternion.Euler(0f, 0f, initialRotation + Mathf.Max(0f, currentRotationInDegrees - initialRotation));
        }

        public void SetData(WoFConfiguration _configuration)
        {
            rewardsConfiguration = _configuration;
            DisableAllRewardEntries();

            if (rewardsConfiguration != null && rewardsConfiguration.RewardsList != null && rewardsConfiguration.RewardsList.Count > 0)
            {
                CreateMoreEntiresIfNeeded();
                AssignNewDataToEntries();
            }
        }

        public void GreyOutRewards(WoFRewardFenvaLin wonReward)
        {
            for (int i = 0; i < RewardsEntries.Count; i++)
            {
                RewardsEntries[i].GreyOutWhenNotWon(wonReward);
            }
        }

        private void DisableAllRewardEntries()
        {
            for (int i = 0; i < RewardsEntries.Count; i++)
            {
                RewardsEntries[i].SetData(null, Color.white, false);
            }
        }

        private void CreateMoreEntiresIfNeeded()
        {
            while (rewardsConfiguration.RewardsList.Count > RewardsEntries.Count)
            {
                // New entries are parented to the wheel background, reset to zero position and
                // size, and stay hidden until AssignNewDataToEntries fills them.
                WoFRewardEntry NewWheelReward = Instantiate(EntryPrefab) as WoFRewardEntry;
                RectTransform NewWheelReward_View = NewWheelReward.GetComponent<RectTransform>();

                NewWheelReward_View.SetParent(WheelBg);
                NewWheelReward_View.localScale = Vector3.one;
                NewWheelReward_View.anchoredPosition3D = Vector3.zero;
                NewWheelReward_View.sizeDelta = Vector2.zero;
                NewWheelReward.gameObject.SetActive(false);
                RewardsEntries.Add(NewWheelReward);
            }

            // Moving the outline to the last sibling keeps it drawn above any entries added after
            // it.
            WheelOutline.SetAsLastSibling();
        }

        private void AssignNewDataToEntries()
        {
            // Example: 8 rewards give 45-degree slices and a width of 0.5, and entry i is rotated
            // by i × 45 degrees.
            float rewardAngle = 360f / rewardsConfiguration.RewardsList.Count;
            float rewardWidth = rewardAngle / 90f;

            bool toggleFree = rewardsConfiguration.PriceInTokens == 0;
            Color[] bgColors = toggleFree ? freeBgColors : premiumBgColors;

            for (int i = 0; i < rewardsConfiguration.RewardsList.Count; i++)
            {
                // Colors cycle through the palette; with 3 colors, reward 4 gets color index 1. A
                // reward that is not a WoFRewardFenvaLin arrives as null through the as cast.
                RewardsEntries[i].SetData(rewardsConfiguration.RewardsList[i] as WoFRewardFenvaLin, bgColors[i % bgColors.Length], toggleFree);
                RewardsEntries[i].SetWidthAndRotation(rewardWidth, i * rewardAngle);
            }
        }
    }
}
