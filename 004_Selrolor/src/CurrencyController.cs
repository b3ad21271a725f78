/*
 * Shows the player's hard and soft currency amounts on two optional text labels. RefreshCurrency
 * calls InitCheck on the controller singleton, then reads both amounts from the inventory
 * singleton and passes each one to SetLabelWithShortcut, which prints small values in full and
 * abbreviates large ones through GetShorterNumberString.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CurrencyController : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI hardCurrencyLabel;
    [SerializeField] private TextMeshProUGUI softCurrencyLabel;

	public void RefreshCurrency()
	{
        Singleton<Controller>.Instance.InitCheck();

        if (hardCurrencyLabel != null)
        {
            SetLabelWithShortcut(hardCurrencyLabel,Singleton<FenvaLin.Player.PlayerInventory>.Instance.HardCurrencyAmount);
        }

        if (softCurrencyLabel != null)
        {
            SetLabelWithShortcut(softCurrencyLabel,Singleton<FenvaLin.Player.PlayerInventory>.Instance.SoftCurrencyAmount);
        }
    }

    private void SetLabelWithShortcut(TextMeshProUGUI label,int value)
    {
        // Values below 10000, negatives included, are shown in full; 10000 and above are
        // abbreviated.
        if ( value < 10000)
        {
            label.text = value.ToString();
        }
        else
        {
            label.text = GetShorterNumberString(value.ToString());
        }
    }

    /// <summary>
    /// Keeps at most the first three digits, with no rounding, and puts a dot where a thousands
    /// group boundary falls, then appends a suffix chosen from the digit count: 12345 gives "12.3
    /// K", 123456 gives "123 K" and 1234567 gives "1.23 M".
    /// </summary>
    private string GetShorterNumberString(string numberAsString)
    {
        string returnString = string.Empty;

        int amountToAdd = 0;
        string shortCut = string.Empty;
        
        if (numberAsString.Length <= 3)
        {
            shortCut = string.Empty;
        }
        else if (numberAsString.Length <= 6)
        {
            shortCut = " K";
        }
        else if (numberAsString.Length <= 9)
        {
            shortCut = " M";
        }
        else
        {
            shortCut = " B";
        }
        
        for (int i = 0; i < numberAsString.Length; i++)
        {
            returnString += numberAsString[i];
            amountToAdd++;

            if (amountToAdd == 3)
            {
                break;
            }

            if (numberAsString.Length > 3 && (numberAsString.Length - 1 - i) % 3 == 0)
            {
                returnString += ".";
            }
        }

        return returnString + shortCut;
    }
}
