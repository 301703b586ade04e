using System;
using System.Collections.Generic;
using Newtonsoft.Json;

// Null fields are left out, so that the payment method's purchase data merges into the coordinator's without erasing it.
[Serializable, JsonObject( ItemNullValueHandling = NullValueHandling.Ignore )]
public class Purchase {
	[Serializable, JsonObject( ItemNullValueHandling = NullValueHandling.Ignore )]
	public class PlayFabInfo {
		public string orderId;
		public List<string> itemInstanceIds;
		public DateTime? purchaseDate;
	}

	public string id;
	public string storeProduct;
	public string annotation;
	public string paymentMethod;
	public PlayFabInfo playFabInfo;
}
