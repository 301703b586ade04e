/*
 * Extends LightRabbit with a family and a rarity, sale terms (sellable, price, currency) and a
 * starting quantity.
 */
using System;

[Serializable]
public class Rabbit : LightRabbit
{
	public enum Family
	{
		Classic,
		Wild,
		Fantasy,
		Seasonal,
	}

	public enum Rarity
	{
		Common,
		Rare,
		Epic,
		Legendary,
	}

	public Family family;
	public Rarity rarity;
	public bool isSellable;
	public int price;
	public CurrencyType currencyType;
	public int initialQuantity;
}
