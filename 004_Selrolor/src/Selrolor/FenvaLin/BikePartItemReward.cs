using System;
using System.Collections;
using System.Collections.Generic;
using FenvaLin.ResourcesManagement;

namespace Selrolor.FenvaLin
{
    // A reward of Quantity bike parts of one item; saved as {"I": item label, "Q": quantity}, as an object or a JSON text
    public class BikePartItemReward
    {
        private const string ITEM_KEY = "I";
        private const string QUANTITY_KEY = "Q";

        public BikePartItem Item { get; private set; }
        public int Quantity { get; set; }

        public BikePartItemReward(BikePartItem item, int quantity)
        {
            Item = item;
            Quantity = quantity;
        }

        public BikePartItemReward(string json) : this(MiniJSON.JsonDecode(json), false)
        {
        }

        public BikePartItemReward(object data, bool isObject)
        {
            IDictionary dict = (IDictionary)data;
            Item = ItemDatabase.Instance.GetItem(dict[ITEM_KEY].ToString()) as BikePartItem;
            Quantity = Convert.ToInt32(dict[QUANTITY_KEY]);
        }

        public Dictionary<string, object> SaveToJsonObject()
        {
            return new Dictionary<string, object>
            {
                { ITEM_KEY, Item.label },
                { QUANTITY_KEY, Quantity }
            };
        }

        public string SaveToJson()
        {
            return MiniJSON.JsonEncode(new Hashtable(SaveToJsonObject()));
        }
    }
}
