// Stand-in for Unity's UNet matchmaker client (UnityEngine.Networking.Match, .Types). The matchmaking service is an
// in-process list of matches; a match's address is its host NetworkManager's networkAddress and networkPort, so a
// joiner connects to the host over TCP. Answers come in a later frame, as from a web service.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Types
{
	public enum NetworkID : ulong { Invalid = ulong.MaxValue }
	public enum NodeID : ushort { }
}

namespace UnityEngine.Networking.Match
{
	public class MatchInfo
	{
		public string address { get; internal set; }
		public int port { get; internal set; }
		public int domain { get; internal set; }
		public NetworkID networkId { get; internal set; }
		public NodeID nodeId { get; internal set; }
	}

	public class MatchInfoSnapshot
	{
		public NetworkID networkId { get; internal set; }
		internal NodeID hostNodeId;
		internal string name;
		public int maxSize { get; internal set; }
		public int currentSize { get; internal set; }
		internal bool isPrivate;
	}

	public class NetworkMatch : MonoBehaviour
	{
		public delegate void BasicResponseDelegate(bool success, string extendedInfo);
		public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

		class Match
		{
			public MatchInfoSnapshot snapshot;
			public string password, address;
			public int port, domain;
			public bool listed;
		}

		static readonly List<Match> s_matches = new List<Match>();
		static ulong s_nextMatchId = 1;
		static ushort s_nextNodeId = 1;

		static Match Find(NetworkID id, int domain) => s_matches.Find(m => m.snapshot.networkId == id && m.domain == domain);

		Coroutine Reply(Action answer) => StartCoroutine(Later(answer));
		static IEnumerator Later(Action answer)
		{
			yield return null;
			answer();
		}

		public Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback)
		{
			var manager = GetComponent<NetworkManager>();
			var match = new Match
			{
				snapshot = new MatchInfoSnapshot { networkId = (NetworkID)s_nextMatchId++, hostNodeId = (NodeID)s_nextNodeId++, name = matchName, maxSize = (int)matchSize, currentSize = 1, isPrivate = !string.IsNullOrEmpty(matchPassword) },
				password = matchPassword ?? "",
				address = manager != null ? manager.networkAddress : "127.0.0.1",
				port = manager != null ? manager.networkPort : 7777,
				domain = requestDomain,
				listed = matchAdvertise,
			};
			s_matches.Add(match);
			return Reply(() => callback?.Invoke(true, "", Info(match, match.snapshot.hostNodeId)));
		}

		static MatchInfo Info(Match match, NodeID node) => new MatchInfo { address = match.address, port = match.port, domain = match.domain, networkId = match.snapshot.networkId, nodeId = node };

		public Coroutine ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults, int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback)
		{
			var found = s_matches.FindAll(m => m.listed && m.domain == requestDomain && m.snapshot.name.Contains(matchNameFilter ?? "")
				&& !(filterOutPrivateMatchesFromResults && m.snapshot.isPrivate));
			int skip = Math.Min(found.Count, Math.Max(0, startPageNumber) * resultPageSize);
			var page = found.GetRange(skip, Math.Min(resultPageSize, found.Count - skip)).ConvertAll(m => new MatchInfoSnapshot
			{
				networkId = m.snapshot.networkId, hostNodeId = m.snapshot.hostNodeId, name = m.snapshot.name,
				maxSize = m.snapshot.maxSize, currentSize = m.snapshot.currentSize, isPrivate = m.snapshot.isPrivate,
			});
			return Reply(() => callback?.Invoke(true, "", page));
		}

		public Coroutine JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback)
		{
			var match = Find(netId, requestDomain);
			string error = match == null ? "Match not found" : match.password != (matchPassword ?? "") ? "Wrong password"
				: match.snapshot.currentSize >= match.snapshot.maxSize ? "Match is full" : null;
			if (error != null)
				return Reply(() => callback?.Invoke(false, error, null));
			match.snapshot.currentSize++;
			var info = Info(match, (NodeID)s_nextNodeId++);
			return Reply(() => callback?.Invoke(true, "", info));
		}

		public Coroutine SetMatchAttributes(NetworkID networkId, bool isListed, int requestDomain, BasicResponseDelegate callback)
		{
			var match = Find(networkId, requestDomain);
			if (match != null)
				match.listed = isListed;
			return Reply(() => callback?.Invoke(match != null, match != null ? "" : "Match not found"));
		}

		// A NetworkManager stopping: the host leaving ends the match, another node leaving frees its place.
		internal static void Leave(MatchInfo info)
		{
			var match = Find(info.networkId, info.domain);
			if (match == null)
				return;
			if (info.nodeId == match.snapshot.hostNodeId)
				s_matches.Remove(match);
			else
				match.snapshot.currentSize = Math.Max(0, match.snapshot.currentSize - 1);
		}
	}
}
