/*
 * Store product with a currency type and an item class. A static helper maps each currency type to
 * a two-letter currency code and returns null for any other value.
 */
using BravoNo;
using System;

[Serializable]
public class KRStoreProduct : StoreProduct
{
    public CurrencyType currencyType;
    public string itemClass;

    public static string PlayFabCurrency(CurrencyType currencyType)
    {
        switch (currencyType)
        {
            case CurrencyType.Fiat: return "RM";
            case CurrencyType.Gems: return "GM";
            case CurrencyType.Gold: return "GG";
            // Any currency type not listed returns null.
            default: return null;
        }
    }
}
