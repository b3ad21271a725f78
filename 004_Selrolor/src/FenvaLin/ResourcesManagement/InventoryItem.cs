/*
 * Wraps an Item and reads its label, description, prices, level and type. The price getters scan
 * its price entries for the keys C_SOFT and C_HARD, and IsBikePart tests the type string against
 * BikePartType member names.
 */
using System.Linq;
using Selrolor.Belvinia.Entities;

namespace FenvaLin.ResourcesManagement
{
    public class InventoryItem
    {
        public InventoryItem(Item _belviniaItem)
        {
            belviniaItem = _belviniaItem;
        }

        public Item belviniaItem { get; protected set; }

        public string label
        {
            get { return belviniaItem.Label; }
        }

        public string description
        {
            get { return belviniaItem.Description; }
        }

        public System.Collections.Generic.List<Price> Prices
        {
            // ToList builds a new list on each read, so adding to or removing from it leaves the
            // item's own price sequence unchanged.
            get { return belviniaItem.Content.Price.ToList(); }
        }

        public int GetSoftCurrencyPrice()
        {
            var price = 0;
            // If several entries hold C_SOFT, the last one wins; with none, the price stays 0.
            foreach (var belviniapackage in belviniaItem.Content.Price)
            {
                if (belviniapackage.ContainsKey("C_SOFT"))
                {
                    price = (int) belviniapackage["C_SOFT"];
                }
            }

            return price;
        }

        public int GetHardCurrencyPrice()
        {
            var price = 0;
            foreach (var belviniapackage in belviniaItem.Content.Price)
            {
                if (belviniapackage.ContainsKey("C_HARD"))
                {
                    price = (int) belviniapackage["C_HARD"];
                }
            }

            return price;
        }

        public int GetItemLevel()
        {
            // -1 marks an item with no Level property, or no item at all.
            var level = -1;
            if (belviniaItem != null && belviniaItem.Properties.ContainsKey("Level"))
            {
                level = System.Convert.ToInt32(belviniaItem.Properties["Level"]);
            }

            return level;
        }

        public string GetItemType()
        {
            var type = "undefined";
            if (belviniaItem != null && belviniaItem.Properties.ContainsKey("Type"))
            {
                type = (string) belviniaItem.Properties["Type"];
            }

            return type;
        }

        public bool IsBikePart()
        {
            // A string argument is matched case-sensitively against member names, so the
            // "undefined" fallback gives true only if the enum declares that exact name.
            return System.Enum.IsDefined(typeof(BikePartType), GetItemType());
        }
    }
}
