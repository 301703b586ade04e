// Stand-in for the NAT Traversal plugin's NATTraversal.NetworkManager: UNet's manager with matchmaking, connecting
// directly to the host's address (no facilitator, no punch-through, no relay).
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace NATTraversal
{
	[RequireComponent(typeof(NATHelper))]
	public class NetworkManager : UnityEngine.Networking.NetworkManager
	{
		public NetworkID matchID = NetworkID.Invalid;

		// Hides UNet's Awake, so it does its work (with UNet's default dontDestroyOnLoad): one manager, kept across scenes.
		public virtual void Awake()
		{
			if (singleton != null && singleton != this)
			{
				Destroy(gameObject);
				return;
			}
			singleton = this;
			DontDestroyOnLoad(gameObject);
		}

		// The plugin connects to its facilitator here; direct connections need none.
		public virtual void Start() { }

		// Starts the host at once and lists it with the matchmaker; returns the host's local client.
		public NetworkClient StartHostAll(string matchName, uint matchSize, bool matchAdvertise = true, string matchPassword = "", long publicClientAddress = 0, long privateClientAddress = 0, int eloScore = 0, int requestDomain = 0)
		{
			var hostClient = StartHost();
			if (hostClient == null)
				return null;
			if (matchMaker == null)
				StartMatchMaker();
			matchMaker.CreateMatch(matchName, matchSize, matchAdvertise, matchPassword, "", "", eloScore, requestDomain, OnMatchCreate);
			return hostClient;
		}

		// Joins a listed match; OnMatchJoined then connects to its host.
		public void JoinMatch(MatchInfoSnapshot match)
		{
			if (matchMaker == null)
				StartMatchMaker();
			matchMaker.JoinMatch(match.networkId, "", "", "", 0, 0, OnMatchJoined);
		}

		// The host already runs (StartHostAll): keep the match, do not start a second host.
		public override void OnMatchCreate(bool success, string extendedInfo, MatchInfo info)
		{
			if (!success)
				return;
			matchInfo = info;
			matchID = info.networkId;
		}

		public override void OnMatchJoined(bool success, string extendedInfo, MatchInfo info)
		{
			if (success)
				matchID = info.networkId;
			base.OnMatchJoined(success, extendedInfo, info);
		}

		public new virtual void StopClient()
		{
			base.StopClient();
			matchID = NetworkID.Invalid;
		}

		public new virtual void StopHost()
		{
			base.StopHost();
			matchID = NetworkID.Invalid;
		}
	}
}
