using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

using UIManager;

namespace FenvaLin.ResourcesManagement
{
    /// <summary>
    /// Enumerate the tabs list / shortcut indexes
    /// </summary>
    public enum IAPShopViewEnum
    {
        /// <summary>
        /// The members double as tab indexes, so their order must match the tabs list.
        /// </summary>
        Feature,
        SoftCurrency,
        HardCurrency,
        Packs
    }

}
