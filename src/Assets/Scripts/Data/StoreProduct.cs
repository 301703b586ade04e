/*
 * Serializable record of one store product's ids, price and quantity, declared alongside an enum
 * of currency types.
 */
using System;

public enum CurrencyType
{
    Unassigned,
    Fiat,
    Gold,
    Gems,
}

[Serializable]
public class StoreProduct
{
    public string id;
    public string productId;
    public int catalogVersion;
    public int localPrice;
    public string displayPrice;
    public bool isConsumable;
    public int quantity;
}
