/*
 * Picks and loads the sprites for a reward's icon. Bike-part rewards get a visible background plus
 * a part image chosen by level and by a random part type. Other rewards hide the background and
 * map the reward kind to a bundle and sprite name. SetColor tints both images together.
 */
using UnityEngine;
using UnityEngine.UI;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.Galleries;
using System;

namespace Selrolor.FenvaLin
{
    public class WoFRewardEntryIcon : MonoBehaviour
    {
        [SerializeField]
        private Image IconBg;
        [SerializeField]
        private Image Icon;

        public void SetRewardIcon(WoFRewardFenvaLin reward, bool freeConfig)
        {
            if (reward.IsBikeParts)
            {
                int level = BikePartsRewardGenerator.GetBikePartLevel();

                // A new part type is drawn on every call, and Range's upper bound is exclusive.
                // Repeated calls can therefore show different parts.
                BikePartType type = (BikePartType)UnityEngine.Random.Range(0, Enum.GetNames(typeof(BikePartType)).Length);

                // The level is used as a 1-based index into the part list for that type.
                var bpItem = ItemDatabase.Instance.GetBikePartList(type)[level - 1];

                IconBg.enabled = true;
                SpriteLoader.LoadSprite(IconBg, "iap-packs-gfx", "bike_part_background");
                SpriteLoader.LoadSprite(Icon, bpItem.BundleName, bpItem.ImageName);
            }
            else
            {
                IconBg.enabled = false;
                // The glow sprite is still loaded while the background is disabled.
                SpriteLoader.LoadSprite(IconBg, "iap-packs-gfx", "pack_default_glow");

                // The bundle and the sprite are chosen in different orders. For example, a spin
                // token gets "small-icons-gfx" and "star_filled", a pack uses its own Name, and
                // soft currency uses one of two sprites depending on freeConfig.
                string bundle = reward.IsHardCurrency ? "menu-scene-generic-assets" : reward.IsStamina ? "career-level3-assets" : reward.IsPack ? "iap-packs-gfx" : "small-icons-gfx";
                string spriteName = reward.IsHardCurrency ? "money_icon" : reward.IsPack ? reward.Name : reward.IsSpinToken ? "star_filled" : reward.IsStamina ? "bolts" : freeConfig ? "daily_reward_soft_2" : "daily_reward_soft_3";
                SpriteLoader.LoadSprite(Icon, bundle, spriteName);
            }
        }

        public void SetColor(Color color)
        {
            // Both images are tinted together; WoFRewardEntry uses this for white and for
            // grey-out.
            IconBg.color = color;
            Icon.color = color;
        }
    }
}
