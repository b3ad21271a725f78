using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;

namespace FenvaLin.ResourcesManagement
{
    // The game's catalogue, loaded once from the platform's resources: the items (currencies, bike parts,
    // cyclists, team and training slots...), the item packages (the shop's cyclist packs) and the IAP packages.
    public class ItemDatabase : Singleton<ItemDatabase>
    {
        private const string TEAM_SLOT_PREFIX = "TeamSlot_";
        private const string TRAINING_SLOTS_PREFIX = "TrainingSlots_";
        private const string SLOTS_PROPERTY = "slots";
        private const string SHOP_VIEW_PROPERTY = "Shop_View";
        private const string STARTER_PACK_IAP_LABEL = "IAP_Starter-Pack";

        // Bike parts of each type by level (index 0 = level 1), and the upgrades to them
        public List<BikePartItem> I_Frames = new List<BikePartItem>();
        public List<BikePartItem> I_Handlebars = new List<BikePartItem>();
        public List<BikePartItem> I_Pedals = new List<BikePartItem>();
        public List<BikePartItem> I_Shifters = new List<BikePartItem>();
        public List<BikePartItem> I_Wheels = new List<BikePartItem>();
        public List<BikeUpgradeItem> I_Frames_UpgradesDone = new List<BikeUpgradeItem>();
        public List<BikeUpgradeItem> I_Handlebars_UpgradesDone = new List<BikeUpgradeItem>();
        public List<BikeUpgradeItem> I_Pedals_UpgradesDone = new List<BikeUpgradeItem>();
        public List<BikeUpgradeItem> I_Shifters_UpgradesDone = new List<BikeUpgradeItem>();
        public List<BikeUpgradeItem> I_Wheels_UpgradesDone = new List<BikeUpgradeItem>();

        private Dictionary<string, InventoryItem> items = new Dictionary<string, InventoryItem>();
        private Dictionary<int, CyclistItem> cyclists = new Dictionary<int, CyclistItem>();
        private List<InventoryItem> teamSlots = new List<InventoryItem>();
        private List<InventoryItem> trainingSlots = new List<InventoryItem>();
        private List<IAPPackage> iapPackages = new List<IAPPackage>();
        private List<ShopPackItem> shopPacks = new List<ShopPackItem>();

        public void LoadItemDatabase(Action onSuccess, Action<Exception> onFail)
        {
            StartCoroutine(LoadItemDatabaseCoroutine(onSuccess, onFail));
        }

        private IEnumerator LoadItemDatabaseCoroutine(Action onSuccess, Action<Exception> onFail)
        {
            var itemsRequest = Registry.ItemResourceRequestFactory.PrepareGetResourcesRequest(new Criteria());
            yield return itemsRequest.Send();
            var currenciesRequest = Registry.CurrencyResourceRequestFactory.PrepareGetResourcesRequest(new Criteria());
            yield return currenciesRequest.Send();
            var iapsRequest = Registry.IAPPackageResourceRequestFactory.PrepareGetResourcesRequest(new Criteria());
            yield return iapsRequest.Send();
            var packagesRequest = Registry.ItemPackageResourceRequestFactory.PrepareGetResourcesRequest(new Criteria());
            yield return packagesRequest.Send();

            IRequest failed = !itemsRequest.IsSuccessful ? itemsRequest : !currenciesRequest.IsSuccessful ? currenciesRequest : !iapsRequest.IsSuccessful ? iapsRequest : !packagesRequest.IsSuccessful ? (IRequest)packagesRequest : null;
            if (failed != null)
            {
                if (onFail != null)
                {
                    onFail(failed.Error);
                }
                yield break;
            }

            SetItems(itemsRequest.Result.Concat(currenciesRequest.Result).ToList());
            iapPackages = iapsRequest.Result.ToList();
            shopPacks = packagesRequest.Result.Select(p => new ShopPackItem(p)).ToList();

            if (onSuccess != null)
            {
                onSuccess();
            }
        }

        private void SetItems(IList<Item> belviniaItems)
        {
            items.Clear();
            cyclists.Clear();

            foreach (Item belviniaItem in belviniaItems)
            {
                InventoryItem item = new InventoryItem(belviniaItem);

                if (item.IsBikePart())
                {
                    item = new BikePartItem(belviniaItem);
                }
                else if (belviniaItem.Label.StartsWith(CyclistItem.LABEL_PREFIX))
                {
                    CyclistItem cyclist = new CyclistItem(belviniaItem);
                    cyclists[cyclist.CyclistId] = cyclist;
                    item = cyclist;
                }
                items[belviniaItem.Label] = item;
            }

            I_Frames = GetBikeParts(BikePartType.FRAME);
            I_Handlebars = GetBikeParts(BikePartType.HANDLEBAR);
            I_Pedals = GetBikeParts(BikePartType.PEDAL);
            I_Shifters = GetBikeParts(BikePartType.SHIFTER);
            I_Wheels = GetBikeParts(BikePartType.WHEEL);
            I_Frames_UpgradesDone = I_Frames.Select(p => new BikeUpgradeItem(p)).ToList();
            I_Handlebars_UpgradesDone = I_Handlebars.Select(p => new BikeUpgradeItem(p)).ToList();
            I_Pedals_UpgradesDone = I_Pedals.Select(p => new BikeUpgradeItem(p)).ToList();
            I_Shifters_UpgradesDone = I_Shifters.Select(p => new BikeUpgradeItem(p)).ToList();
            I_Wheels_UpgradesDone = I_Wheels.Select(p => new BikeUpgradeItem(p)).ToList();

            teamSlots = GetSlots(TEAM_SLOT_PREFIX);
            trainingSlots = GetSlots(TRAINING_SLOTS_PREFIX);
        }

        private List<BikePartItem> GetBikeParts(BikePartType type)
        {
            return items.Values.OfType<BikePartItem>().Where(p => p.Type == type).OrderBy(p => p.Level).ToList();
        }

        private List<InventoryItem> GetSlots(string labelPrefix)
        {
            return items.Values.Where(i => i.label.StartsWith(labelPrefix))
                .OrderBy(i => Convert.ToInt32(i.belviniaItem.Properties[SLOTS_PROPERTY])).ToList();
        }

        public InventoryItem GetItem(string label)
        {
            InventoryItem item;
            items.TryGetValue(label, out item);
            return item;
        }

        public CyclistItem GetCyclistItemByID(int cyclistId)
        {
            CyclistItem cyclist;
            cyclists.TryGetValue(cyclistId, out cyclist);
            return cyclist;
        }

        public List<BikePartItem> GetBikePartList(BikePartType type)
        {
            switch (type)
            {
                case BikePartType.FRAME: return I_Frames;
                case BikePartType.HANDLEBAR: return I_Handlebars;
                case BikePartType.PEDAL: return I_Pedals;
                case BikePartType.SHIFTER: return I_Shifters;
                default: return I_Wheels;
            }
        }

        public List<BikeUpgradeItem> GetBikeUpgradeList(BikePartType type)
        {
            switch (type)
            {
                case BikePartType.FRAME: return I_Frames_UpgradesDone;
                case BikePartType.HANDLEBAR: return I_Handlebars_UpgradesDone;
                case BikePartType.PEDAL: return I_Pedals_UpgradesDone;
                case BikePartType.SHIFTER: return I_Shifters_UpgradesDone;
                default: return I_Wheels_UpgradesDone;
            }
        }

        // Team slots and training slots, by the number of slots they give
        public List<InventoryItem> GetTeamSlotsList()
        {
            return teamSlots;
        }

        public List<InventoryItem> GetTrainingSlotsList()
        {
            return trainingSlots;
        }

        // The IAP packages shown on a shop tab (property "Shop_View")
        public List<IAPPackage> GetIAPShopList(IAPShopViewEnum view)
        {
            string viewName = view.ToString();
            return iapPackages.FindAll(p => p.Properties != null && p.Properties.ContainsKey(SHOP_VIEW_PROPERTY)
                && viewName.Equals(p.Properties[SHOP_VIEW_PROPERTY].ToString()));
        }

        public IAPPackage GetIAPByStoreId(string storeId)
        {
            return iapPackages.Find(p => p.Content.StoreId == storeId);
        }

        public List<ShopPackItem> GetShopPacksList()
        {
            return shopPacks;
        }

        public ShopPackItem GetStarterPackShopItem()
        {
            return shopPacks.Find(p => STARTER_PACK_IAP_LABEL.Equals(p.IAPLabel));
        }
    }
}
