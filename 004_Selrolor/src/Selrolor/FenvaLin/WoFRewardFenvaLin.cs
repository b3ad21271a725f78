/*
 * A wheel-of-fortune reward that classifies itself from its Name when constructed and fetches a
 * localized display name. "C_HARD", "C_SOFT" and "BIKE_PARTS" set their own flags and use fixed
 * localization keys. Any other name is a spin token, stamina or a pack, and that name doubles as
 * the localization key.
 */
using Selrolor.WheelOfFortune;
using FenvaLin.Localization;

namespace Selrolor.FenvaLin
{
    public class WoFRewardFenvaLin : WoFReward
    {
        public string LocalizedName { get; private set; }
        public bool IsBikeParts { get; private set; }
        public bool IsHardCurrency { get; private set; }
        public bool IsSoftCurrency { get; private set; }
        public bool IsPack { get; private set; }

        public bool IsSpinToken { get; private set; }
        public bool IsStamina { get; private set; }

        public WoFRewardFenvaLin(int _order, string _name, int _quantity, float _probability) : base(_order, _name, _quantity, _probability)
        {
            
            // Name is set by the WoFReward base constructor, which runs before this switch.
            switch (Name)
            {
                case "C_HARD":
                    this.IsHardCurrency = true;
                    this.LocalizedName = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_SHOP_HARD_CURRENCY");
                    break;
                case "C_SOFT":
                    this.IsSoftCurrency = true;
                    this.LocalizedName = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_SHOP_SOFT_CURRENCY");
                    break;
                case "BIKE_PARTS":
                    this.IsBikeParts = true;
                    this.LocalizedName = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_BUY_SHOP_REWARD_BIKEPARTS");
                    break;
                // Exactly one of the last three flags ends up true. For example, "ID_STAMINA"
                // gives IsStamina true and IsPack false, while an unrecognised name such as a pack
                // id gives IsPack true.
                default:
                    this.IsSpinToken = this.Name.Equals("ID_SPIN_TOKEN");
                    this.IsStamina = this.Name.Equals("ID_STAMINA");
                    this.IsPack = !IsSpinToken && !IsStamina;
                    this.LocalizedName = Singleton<LocalizationManager>.Instance.GetLocalizedString(this.Name);
                    break;
            }
        }
    }
}
