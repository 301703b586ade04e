// Stand-in for the PlayFab SDK's PlayFab.PlayFabClientAPI: an in-process sign-in service; a PayPal order is never paid.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using PlayFab.ClientModels;
using PlayFab.Internal;

namespace PlayFab
{
	/// <summary>
	/// Every callback here runs synchronously, before the call returns, and customData and
	/// extraHeaders are ignored. The SDK instead sends an HTTP request, calls back later and passes
	/// customData on in the result.
	/// </summary>
	public static class PlayFabClientAPI
	{
		static readonly HashSet<string> _accounts = new HashSet<string>();
		static readonly HashSet<string> _orders = new HashSet<string>();
		static int _orderCount;

		public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			const string endpoint = "/Client/LoginWithCustomID";
			if (string.IsNullOrEmpty(request.CustomId))
			{
				Fail(errorCallback, endpoint, "Invalid input parameters: CustomId is required");
				return;
			}
			// The account id is derived from the title and the custom id, so one player keeps one PlayFabId.
			var hash = SHA256.HashData(Encoding.UTF8.GetBytes((request.TitleId ?? PlayFabSettings.TitleId) + "/" + request.CustomId));
			string playFabId = Convert.ToHexString(hash, 0, 8);
			if (!_accounts.Contains(playFabId))
			{
				if (request.CreateAccount != true)
				{
					Fail(errorCallback, endpoint, "User not found");
					return;
				}
				_accounts.Add(playFabId);
			}
			PlayFabHttp._loggedInPlayFabId = playFabId;
			resultCallback?.Invoke(new LoginResult { PlayFabId = playFabId });
		}

		public static void StartPurchase(StartPurchaseRequest request, Action<StartPurchaseResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			const string endpoint = "/Client/StartPurchase";
			if (!PlayFabHttp.IsClientLoggedIn())
				Fail(errorCallback, endpoint, "Must be logged in to call this method");
			else if (request.Items == null || request.Items.Count == 0)
				Fail(errorCallback, endpoint, "Invalid input parameters: Items is required");
			else
			{
				string orderId = (++_orderCount).ToString("X16");
				_orders.Add(orderId);
				resultCallback?.Invoke(new StartPurchaseResult { OrderId = orderId });
			}
		}

		public static void PayForPurchase(PayForPurchaseRequest request, Action<PayForPurchaseResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			const string endpoint = "/Client/PayForPurchase";
			if (!PlayFabHttp.IsClientLoggedIn())
				Fail(errorCallback, endpoint, "Must be logged in to call this method");
			else if (request.OrderId == null || !_orders.Contains(request.OrderId))
				Fail(errorCallback, endpoint, "Order not found: " + request.OrderId);
			else
				resultCallback?.Invoke(new PayForPurchaseResult { PurchaseConfirmationPageURL = "https://www.paypal.com/checkoutnow?token=" + request.OrderId });
		}

		// No payment provider runs here, so an order is never paid and its confirmation always fails.
		public static void ConfirmPurchase(ConfirmPurchaseRequest request, Action<ConfirmPurchaseResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			const string endpoint = "/Client/ConfirmPurchase";
			if (!PlayFabHttp.IsClientLoggedIn())
				Fail(errorCallback, endpoint, "Must be logged in to call this method");
			else if (request.OrderId == null || !_orders.Contains(request.OrderId))
				Fail(errorCallback, endpoint, "Order not found: " + request.OrderId);
			else
				Fail(errorCallback, endpoint, "The order " + request.OrderId + " was not paid");
		}

		/// <summary>
		/// Errors set only the endpoint and the message. The error code and HTTP status that the
		/// SDK's errors carry stay at their defaults.
		/// </summary>
		static void Fail(Action<PlayFabError> errorCallback, string endpoint, string message)
		{
			errorCallback?.Invoke(new PlayFabError { ApiEndpoint = endpoint, ErrorMessage = message });
		}
	}
}
