// Stand-in for the PlayFab SDK's PlayFab.ClientModels (the request and result models the game uses).
using System;
using System.Collections.Generic;
using PlayFab.SharedModels;

namespace PlayFab.ClientModels
{
	public class LoginWithCustomIDRequest : PlayFabRequestCommon
	{
		public bool? CreateAccount;
		public string CustomId;
		public string TitleId;
	}

	public class LoginResult : PlayFabResultCommon
	{
		/// <summary>
		/// Only the player id is kept here; the PlayFab SDK's LoginResult also carries the session
		/// ticket, the newly created flag and more.
		/// </summary>
		public string PlayFabId;
	}

	public class ItemPurchaseRequest
	{
		public string Annotation;
		public string ItemId;
		public uint Quantity;
	}

	public class StartPurchaseRequest : PlayFabRequestCommon
	{
		public string CatalogVersion;
		public List<ItemPurchaseRequest> Items;
	}

	public class StartPurchaseResult : PlayFabResultCommon
	{
		public string OrderId;
	}

	public class PayForPurchaseRequest : PlayFabRequestCommon
	{
		public string Currency;
		public string OrderId;
		public string ProviderName;
	}

	public class PayForPurchaseResult : PlayFabResultCommon
	{
		public string PurchaseConfirmationPageURL;
	}

	public class ConfirmPurchaseRequest : PlayFabRequestCommon
	{
		public string OrderId;
	}

	public class ItemInstance
	{
		public string ItemInstanceId;
	}

	public class ConfirmPurchaseResult : PlayFabResultCommon
	{
		public List<ItemInstance> Items;
		public DateTime PurchaseDate;
	}
}
