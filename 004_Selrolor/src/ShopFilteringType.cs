public enum ShopFilteringType
{
    NONE = 0,
    ALL,
    OWNED,
    AVALIABLE,
    BRONZE,
    SILVER,
    GOLD
}
