namespace FenvaLin.Player
{
    public enum PlayerTypeForPromotions
    {
        NON_PAYER
    }
}
