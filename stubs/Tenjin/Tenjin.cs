// Stand-in for the Tenjin attribution SDK (global Tenjin class), a plain service stand-in: calls are accepted and logged, not sent.
using UnityEngine;

public class Tenjin
{
    private static Tenjin instance;

    public static Tenjin getInstance(string apiKey)
    {
        return instance ?? (instance = new Tenjin());
    }

    public void Connect()
    {
        Debug.Log("Tenjin connect");
    }

    public void Transaction(string productId, string currencyCode, int quantity, double unitPrice, string transactionId, string receipt, string signature)
    {
        Debug.Log("Tenjin transaction " + productId + " " + quantity + " x " + unitPrice + " " + currencyCode);
    }
}
