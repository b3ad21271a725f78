// an item card has the value of the influence it gives (MoraleItemBuyConfirmationPopup casts one to the other)
public enum MoraleItemType
{
    NONE = -1,
    ATTENTION_FROM_DIRECTOR = MoraleInfluenceType.ATTENTION_FROM_DIRECTOR,
    SPONSOR = MoraleInfluenceType.SPONSOR,
    SPA = MoraleInfluenceType.SPA,
    PRESS_CONFERENCE = MoraleInfluenceType.PRESS_CONFERENCE
}
