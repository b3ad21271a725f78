/*
 * Parses one daily-reward table row into typed fields: the day in the streak, the XP required, an
 * alternative flag and a reward that may combine currency, bike parts, a cyclist, a pack and a
 * bike slot. Each is* flag is derived from whether its value was present and non-empty or
 * positive. IsPossibleToReceive filters out cyclists or bike slots the player already owns. The
 * Generate methods turn the parsed values into ItemsCollections that callers grant.
 */
using Selrolor.Belvinia.Entities;
using Selrolor.StageBuilder;
using Selrolor.FenvaLin;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using System;
using System.Collections.Generic;

public class DailyRewardData
{
    private const string SOFT_CURRENCY_REWARD_TYPE_NAME = "c_soft";
    private const string HARD_CURRENCY_REWARD_TYPE_NAME = "c_hard";
	private const string BIKE_PARTS_REWARD_TYPE_NAME = "bike_parts";
	private const string PACK_REWARD_TYPE_NAME = "pack";
    private const string BIKE_SLOT_REWARD_TYPE_NAME = "bike_slot";
    private const string CYCLIST_REWARD_TYPE_NAME = "cyclist";
    private const string DAY_IN_ROW_FIELD_NAME = "day";
    private const string XP_REQUIRED_FIELD_NAME = "XP_required";
    private const string ALTERNATIVE_FLAG_FIELD_NAME = "alternative_flag";
    private const string REWARD_FIELD_NAME = "reward";

    public int AlternativeFlag { get; private set; }
    public int XpRequired { get; private set; }
    public int DayInRow { get; private set; }
    public bool isCurrency { get; private set; }
    public int softCurrency { get; private set; }
    public int hardCurrency { get; private set; }
    public bool isBikeParts { get; private set; }
    public int bikePartsAmount { get; private set; }
    public bool isPack { get; private set; }
    public string packName { get; private set; }
    public bool isCyclist { get; private set; }
    public int cyclistId { get; private set; }
    public bool isBikeSlot { get; private set; }
    public string bikeSlotName { get; private set; }

    public DailyRewardData(Dictionary<string, object> entry)
    {
        // The alternative flag, XP requirement, day and reward fields are required. A missing key
        // makes the Dictionary indexer throw, and a non-numeric value makes int.Parse throw.
        AlternativeFlag = int.Parse(entry[ALTERNATIVE_FLAG_FIELD_NAME].ToString());
        XpRequired = int.Parse(entry[XP_REQUIRED_FIELD_NAME].ToString());
        DayInRow = int.Parse(entry[DAY_IN_ROW_FIELD_NAME].ToString());

		// The reward is itself a JSON string inside the row and is decoded separately.
		IDictionary<string, object> rewardData = Helpers.JSONUtility.DeserializeSingle(entry[REWARD_FIELD_NAME].ToString());

        // Missing reward keys default to 0, -1 or an empty string, so one row can carry several
        // reward kinds. For example, a reward of {"c_soft":100} gives softCurrency 100 and
        // hardCurrency 0, and sets isCurrency true.
        softCurrency = rewardData.ContainsKey(SOFT_CURRENCY_REWARD_TYPE_NAME) ? int.Parse(rewardData[SOFT_CURRENCY_REWARD_TYPE_NAME].ToString()) : 0;
        hardCurrency = rewardData.ContainsKey(HARD_CURRENCY_REWARD_TYPE_NAME) ? int.Parse(rewardData[HARD_CURRENCY_REWARD_TYPE_NAME].ToString()) : 0;
        isCurrency = softCurrency > 0 || hardCurrency > 0;

		bikePartsAmount = rewardData.ContainsKey(BIKE_PARTS_REWARD_TYPE_NAME) ? int.Parse(rewardData[BIKE_PARTS_REWARD_TYPE_NAME].ToString()) : 0;
        isBikeParts = bikePartsAmount > 0;

		// The default is -1 rather than 0, so a cyclist ID of 0 still counts as a cyclist reward.
		cyclistId = rewardData.ContainsKey(CYCLIST_REWARD_TYPE_NAME) ? int.Parse(rewardData[CYCLIST_REWARD_TYPE_NAME].ToString()) : -1;
        isCyclist = cyclistId > -1;

		packName = rewardData.ContainsKey(PACK_REWARD_TYPE_NAME) ? rewardData[PACK_REWARD_TYPE_NAME].ToString() : string.Empty;
        isPack = !string.IsNullOrEmpty(packName);

        bikeSlotName = rewardData.ContainsKey(BIKE_SLOT_REWARD_TYPE_NAME) ? rewardData[BIKE_SLOT_REWARD_TYPE_NAME].ToString() : string.Empty;
        isBikeSlot = !string.IsNullOrEmpty(bikeSlotName);
    }

    public bool IsPossibleToReceive()
    {
		// The cyclist check returns first, so a row that has both a cyclist and a bike slot is
		// judged by the cyclist alone.
		if (isCyclist)
		{
			return
				!Singleton<PlayerInventory>.Instance.GetOwnedCyclists().Exists(
					cyclist => cyclist.CyclistId == cyclistId);
		}

        if (isBikeSlot)
        {
            return
                !Singleton<PlayerInventory>.Instance.ownedBikeSlots.Exists(
                    slot => slot.Name.Equals(bikeSlotName));
        }

        return true;
    }

    public ItemsCollection GenerateBikeSlot()
    {
        ItemsCollection items = new ItemsCollection();
        items.Add(bikeSlotName, 1);
        return items;
    }

    public ItemsCollection GenerateCyclist()
    {
        ItemsCollection items = new ItemsCollection();
        // Expects the cyclist ID to resolve to an item, because its label is used as the item key.
        CyclistItem cyclist = Singleton<ItemDatabase>.Instance.GetCyclistItemByID(cyclistId);
        items.Add(cyclist.label, 1);
        return items;
    }

    public ItemsCollection GenerateCurrency()
    {
        ItemsCollection items = new ItemsCollection();
        // Both currency entries are added even when one of them is 0.
        items.Add("C_SOFT", (uint)softCurrency);
        items.Add("C_HARD", (uint)hardCurrency);
        return items;
    }

    public ItemsCollection GenerateBikeParts(BikePartType bikePartType)
    {
        ItemsCollection bikePartItem = new ItemsCollection();
        // The level is 1-based and is used as an index into the item arrays, so level 1 selects
        // element 0.
        int itemLevel = BikePartsRewardGenerator.GetBikePartLevel();

        // Part types not listed here produce an empty collection.
        switch (bikePartType)
        {
            case BikePartType.FRAME:
                bikePartItem.Add(Singleton<ItemDatabase>.Instance.I_Frames[itemLevel - 1].label, (uint)bikePartsAmount);
                break;
            case BikePartType.HANDLEBAR:
                bikePartItem.Add(Singleton<ItemDatabase>.Instance.I_Handlebars[itemLevel - 1].label, (uint)bikePartsAmount);
                break;
            case BikePartType.PEDAL:
                bikePartItem.Add(Singleton<ItemDatabase>.Instance.I_Pedals[itemLevel - 1].label, (uint)bikePartsAmount);
                break;
            case BikePartType.SHIFTER:
                bikePartItem.Add(Singleton<ItemDatabase>.Instance.I_Shifters[itemLevel - 1].label, (uint)bikePartsAmount);
                break;
            case BikePartType.WHEEL:
                bikePartItem.Add(Singleton<ItemDatabase>.Instance.I_Wheels[itemLevel - 1].label, (uint)bikePartsAmount);
                break;
        }

        return bikePartItem;
    }
}
