/*
 * Small stateless enum conversions. They map morale influences to and from morale item cards, item
 * types to localization label keys, make a uniform random item pick, and step through the fixed
 * cycle of tournament types. Each switch has a fallback, so unknown values map to a default member
 * instead of failing.
 */
using System;

public static class MoraleInfluenceTypeHelper
{
	/// <summary>
	/// These four influences are exactly the ones GetItemCardFromInfluence maps to a real item
	/// type; all others return false.
	/// </summary>
	public static bool IsInfluenceFromItemCard(MoraleInfluenceType type)
	{
        switch (type)
        {
            case MoraleInfluenceType.ATTENTION_FROM_DIRECTOR:
            case MoraleInfluenceType.SPONSOR:
            case MoraleInfluenceType.SPA:
            case MoraleInfluenceType.PRESS_CONFERENCE:
                return true;
            default:
                return false;
        }
	}

	public static MoraleItemType GetItemCardFromInfluence(MoraleInfluenceType type)
	{
		switch(type)
		{
			case MoraleInfluenceType.ATTENTION_FROM_DIRECTOR:
				return MoraleItemType.ATTENTION_FROM_DIRECTOR;
			case MoraleInfluenceType.SPA:
				return MoraleItemType.SPA;
			case MoraleInfluenceType.SPONSOR:
				return MoraleItemType.SPONSOR;
            case MoraleInfluenceType.PRESS_CONFERENCE:
                return MoraleItemType.PRESS_CONFERENCE;
		}

		// Influences that do not come from a card end here as NONE.
		return MoraleItemType.NONE;
	}

	public static MoraleInfluenceType GetInfluenceFromItemCard(MoraleItemType type)
	{
		switch(type)
		{
			case MoraleItemType.ATTENTION_FROM_DIRECTOR:
				return MoraleInfluenceType.ATTENTION_FROM_DIRECTOR;
			case MoraleItemType.SPA:
				return MoraleInfluenceType.SPA;
			case MoraleItemType.SPONSOR:
				return MoraleInfluenceType.SPONSOR;
            case MoraleItemType.PRESS_CONFERENCE:
                return MoraleInfluenceType.PRESS_CONFERENCE;
		}

		// Any unmapped item, NONE included, falls back to ATTENTION_FROM_DIRECTOR. The result
		// alone therefore cannot show that the input had no matching influence.
		return MoraleInfluenceType.ATTENTION_FROM_DIRECTOR;
	}
}

public static class MoraleItemTypeHelper
{
	public static string GetMoraleItemLabel(MoraleItemType itemType)
	{
		switch(itemType)
		{
			case MoraleItemType.ATTENTION_FROM_DIRECTOR:
            // Unknown item types share the director attention label key.
            default:
				return "Morale_DirectorAttention";
            case MoraleItemType.SPONSOR:
                return "Morale_Sponsor";
            case MoraleItemType.SPA:
                return "Morale_Spa";
            case MoraleItemType.PRESS_CONFERENCE:
                return "Morale_PressConference";
		}
	}

    public static MoraleItemType SelectRandomItem()
    {
        // The integer overload of Random.Range excludes its upper bound, so value is 0 to 3 and
        // each of the four items is equally likely. The default branch is never reached.
        int value = UnityEngine.Random.Range(0, 4);
        switch (value)
        {
            case 0:
            default:
                return MoraleItemType.ATTENTION_FROM_DIRECTOR;
            case 1:
                return MoraleItemType.SPONSOR;
            case 2:
                return MoraleItemType.SPA;
            case 3:
                return MoraleItemType.PRESS_CONFERENCE;
        }
    }
}

public static class TournamentTypeHelpers
{
    /// <summary>
    /// Advances through STANDARD, BRONZE_ONLY, SILVER_ONLY, GOLD_ONLY, ONE_DAY_EVENT and back to
    /// STANDARD. Any other type is treated like STANDARD and moves to BRONZE_ONLY.
    /// </summary>
    public static TournamentType GetNext(TournamentType type)
    {
        
        switch (type)
        {
            case TournamentType.STANDARD: 
            default:
                return TournamentType.BRONZE_ONLY;
            case TournamentType.BRONZE_ONLY:
                return TournamentType.SILVER_ONLY;
            case TournamentType.SILVER_ONLY:
                return TournamentType.GOLD_ONLY;
            case TournamentType.GOLD_ONLY:
                return TournamentType.ONE_DAY_EVENT;
            case TournamentType.ONE_DAY_EVENT:
                return TournamentType.STANDARD;
        }
    }
}
