/*
 * Builds a one-line summary of the spin tokens and three currency balances read straight from
 * PlayerPrefs, and writes it into a Text.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.WheelOfFortune.Examples
{
    public class WoFInventoryDisplay : MonoBehaviour
    {
        public Text DisplayedText;

        public void RefreshInventory()
        {
            DisplayedText.text = ShowStateOfInventory();
        }

        /// <summary>
        /// Each missing key shows as 0, so with no keys stored the text reads "tokens: 0, softC: 0,
        /// hardC: 0, stamina: 0".
        /// </summary>
        private string ShowStateOfInventory()
        {
            var sb = new StringBuilder();
            sb.Append("tokens: ");
            sb.Append(PlayerPrefs.HasKey("spinTokens") ? PlayerPrefs.GetInt("spinTokens").ToString() : "0");
            sb.Append(", softC: ");
            sb.Append(PlayerPrefs.HasKey("C_SOFT") ? PlayerPrefs.GetInt("C_SOFT").ToString() : "0");
            sb.Append(", hardC: ");
            sb.Append(PlayerPrefs.HasKey("C_HARD") ? PlayerPrefs.GetInt("C_HARD").ToString() : "0");
            sb.Append(", stamina: ");
            sb.Append(PlayerPrefs.HasKey("C_STAMINA") ? PlayerPrefs.GetInt("C_STAMINA").ToString() : "0");
            return sb.ToString();
        }
    }
}
