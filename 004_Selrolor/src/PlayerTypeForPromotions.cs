/// <summary>
/// The kind of player promotions are chosen for.
/// </summary>
public enum PlayerTypeForPromotions
{
    NON_PAYER
}
