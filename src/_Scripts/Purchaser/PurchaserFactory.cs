using UnityEngine;

public static class PurchaserFactory {
	public static IPurchaser PurchaserForCurrencyType( CurrencyType currencyType ) {
		#if UNITY_STANDALONE
		if( currencyType == CurrencyType.Fiat ) {
			return new SteamPurchaser();
		}
		#endif
		return new BravoNoPurchaser();
	}
}
