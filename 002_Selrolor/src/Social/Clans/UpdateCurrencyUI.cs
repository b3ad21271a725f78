using System;

using UnityEngine;

namespace Selrolor.Social.Clans
{
    /// <summary>
    /// Tells the game's currency display that a clan's creation cost was charged.
    /// </summary>
    public class UpdateCurrencyUI : MonoBehaviour
    {
        public static Action RemoveCurrencyOnClanCreation;
    }
}
