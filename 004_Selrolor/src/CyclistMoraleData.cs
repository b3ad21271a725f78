/*
 * Keeps a cyclist's morale as a single integer. Applying a card adds the amount configured in
 * GameDataManager for that influence and reports the new value to BelviniaManager. The static
 * helpers choose which morale item card to give a cyclist, based on the shortfall, the player's
 * inventory and the cards already promised to others.
 */
using System.Collections.Generic;
using FenvaLin.Player;
using UnityEngine;

public class CyclistMoraleData
{
    public int CyclistId;
    public int MoraleValue;

    public CyclistMoraleData(int cyclistId, int moraleValue)
    {
        CyclistId = cyclistId;
        MoraleValue = moraleValue;
    }

    /// <summary>
    /// Maps each of the four item cards to the influence of the same name; any other item type,
    /// including NONE, changes nothing and reports nothing.
    /// </summary>
    public void ApplyInfluence(MoraleItemType itemType, bool save = true)
    {
        switch (itemType)
        {
            case MoraleItemType.ATTENTION_FROM_DIRECTOR:
                ApplyInfluence(MoraleInfluenceType.ATTENTION_FROM_DIRECTOR, save);
                break;
            case MoraleItemType.SPA:
                ApplyInfluence(MoraleInfluenceType.SPA, save);
                break;
            case MoraleItemType.SPONSOR:
                ApplyInfluence(MoraleInfluenceType.SPONSOR, save);
                break;
            case MoraleItemType.PRESS_CONFERENCE:
                ApplyInfluence(MoraleInfluenceType.PRESS_CONFERENCE, save);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// An influence with no configured amount adds 0 but is still reported to the manager.
    /// </summary>
    public void ApplyInfluence(MoraleInfluenceType type, bool save = true)
    {
        MoraleValue += MoraleInfluenceOfCard(type);
        BelviniaManager.Instance.UpdateCyclistMoraleData(this, save);
    }

    /// <summary>
    /// Does not notify the manager; the zero is reported by the next ApplyInfluence or
    /// UpdateMoraleDataAfterStage.
    /// </summary>
    public void ClearAllInfluences()
    {
        MoraleValue = 0;
    }

    public void UpdateMoraleDataAfterStage()
    {
        BelviniaManager.Instance.UpdateCyclistMoraleData(this, true);
    }

    public int GetMoraleTotalValue()
    {
        return MoraleValue;
    }

    public static int MoraleInfluenceOfCard(MoraleInfluenceType type)
    {
        if (GameDataManager.Instance.MoraleInfluences.ContainsKey(type))
        {
            return GameDataManager.Instance.MoraleInfluences[type];
        }
        return 0;
    }

    /// <summary>
    /// Two passes over the configured influences. The first picks the largest amount that does not
    /// exceed the need among cards the player still has spare: with amounts 10, 20 and 40 and a
    /// need of 25 it returns the 20 card. If nothing fits, for example a need of 5, the second pass
    /// allows waste and takes the largest spare card. Only amounts above 0 can win, ties keep the
    /// first one met, and NONE means no spare card exists.
    /// </summary>
    public static MoraleItemType SelectBestMoraleCard(int neededMoralePoints, Dictionary<MoraleItemType, int> moraleCardsToTakeFromPlayer = null)
    {
        int bestValue = 0;
        MoraleItemType bestType = MoraleItemType.NONE;

        // try to select one that actually extinguishes neededMoralePoints
        bool foundOne = false;
        foreach (KeyValuePair<MoraleInfluenceType, int> pair in GameDataManager.Instance.MoraleInfluences)
        {
            if (IsWorthAssigningThisMoraleCard(neededMoralePoints, pair.Value))
            {
                if (bestValue < pair.Value)
                {
                    MoraleItemType assumedItemType = MoraleInfluenceTypeHelper.GetItemCardFromInfluence(pair.Key);
                    if (DoesPlayerHaveMoraleItemCardOfType(assumedItemType, moraleCardsToTakeFromPlayer))
                    {
                        foundOne = true;
                        bestType = assumedItemType;
                        bestValue = pair.Value;
                    }
                }
            }
        }

        if (!foundOne)
        {
            // try to select one anyway even though it will be a waste
            foreach (KeyValuePair<MoraleInfluenceType, int> pair in GameDataManager.Instance.MoraleInfluences)
            {
                if (IsWorthAssigningThisMoraleCard(neededMoralePoints, pair.Value, true))
                {
                    if (bestValue < pair.Value)
                    {
                        MoraleItemType assumedItemType = MoraleInfluenceTypeHelper.GetItemCardFromInfluence(pair.Key);
                        if (DoesPlayerHaveMoraleItemCardOfType(assumedItemType, moraleCardsToTakeFromPlayer))
                        {
                            foundOne = true;
                            bestType = assumedItemType;
                            bestValue = pair.Value;
                        }
                    }
                }
            }
        }
        
        return bestType;
    }

    /// <summary>
    /// A card is spare when the inventory count exceeds the number already assigned in the
    /// dictionary: owning 2 with 2 assigned returns false. Types without an inventory field count
    /// as 0 owned.
    /// </summary>
    private static bool DoesPlayerHaveMoraleItemCardOfType(MoraleItemType type, Dictionary<MoraleItemType, int> moraleCardsToTakeFromPlayer = null)
    {
        int count = 0;
        int assigned = GetMoraleItemCardCountFromDict(moraleCardsToTakeFromPlayer, type);

        if (type == MoraleItemType.ATTENTION_FROM_DIRECTOR)
        {
            count = PlayerInventory.Instance.MoraleItemDirectorAttention;
        }
        else if (type == MoraleItemType.SPA)
        {
            count = PlayerInventory.Instance.MoraleItemSpa;
        }
        else if (type == MoraleItemType.SPONSOR)
        {
            count = PlayerInventory.Instance.MoraleItemSponsor;
        }
        else if (type == MoraleItemType.PRESS_CONFERENCE)
        {
            count = PlayerInventory.Instance.MoraleItemPressConference;
        }

        return count > assigned;
    }

    private static int GetMoraleItemCardCountFromDict(Dictionary<MoraleItemType, int> dict, MoraleItemType type)
    {
        if (dict != null && dict.ContainsKey(type))
        {
            return dict[type];
        }
        return 0;
    }

    private static bool IsWorthAssigningThisMoraleCard(int neededMoralePoints, int moraleValue, bool allowWaste = false)
    {
        if (allowWaste || moraleValue <= neededMoralePoints)
        {
            return true;
        }
        return false;
    }
}
