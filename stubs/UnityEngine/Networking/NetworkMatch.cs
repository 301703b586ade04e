// Stand-in for Unity's UNet matchmaker client (UnityEngine.Networking.Match, .Types). The matchmaking service is a file
// in the temp folder that the game processes of one build share under a file lock (the real service keeps the matches
// of one Unity project; a build here is known by its folder, so another checkout's runs and tests are not listed). A
// match's address is its host NetworkManager's networkAddress and networkPort, so a joiner connects to the host over
// TCP. A match ends when its host stops, or when its host's process is gone. Answers come in a later frame, as from a
// web service.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Threading;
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
		public int maxSize { get; internal set; }
		public int currentSize { get; internal set; }
	}

	public class NetworkMatch : MonoBehaviour
	{
		public delegate void BasicResponseDelegate(bool success, string extendedInfo);
		public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

		// A match as the service keeps it; its host is node 1, each joiner the next node.
		class Match
		{
			public ulong id;
			public string name, password, address;
			public int maxSize, currentSize, port, domain, hostProcess;
			public long hostStarted;
			public ushort nodes;
			public bool isPrivate, listed;
		}

		const ushort HostNode = 1;
		static readonly string s_servicePath = Path.Combine(Path.GetTempPath(), "unet-matchmaker",
			AppContext.BaseDirectory.Trim(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '_') + ".json");
		static readonly long s_processStarted = Process.GetCurrentProcess().StartTime.ToUniversalTime().Ticks;
		static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { IncludeFields = true };

		// Reads the service's matches under its lock (waiting while another process holds it), without those whose host
		// process is gone, runs the request on them and writes them back.
		static T Request<T>(Func<List<Match>, T> request)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(s_servicePath));
			FileStream file;
			while (true)
			{
				try
				{
					file = new FileStream(s_servicePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
					break;
				}
				catch (IOException)
				{
					Thread.Sleep(5);
				}
			}
			using (file)
			{
				var matches = file.Length == 0 ? new List<Match>() : JsonSerializer.Deserialize<List<Match>>(file, s_json);
				matches.RemoveAll(m => !ProcessRuns(m.hostProcess, m.hostStarted));
				T answer = request(matches);
				file.SetLength(0);
				JsonSerializer.Serialize(file, matches, s_json);
				return answer;
			}
		}

		// The process of that id, started then (not another that took its id later).
		static bool ProcessRuns(int id, long started)
		{
			try
			{
				using (var process = Process.GetProcessById(id))
					return Math.Abs(process.StartTime.ToUniversalTime().Ticks - started) < TimeSpan.TicksPerSecond;
			}
			catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
			{
				return false;
			}
		}

		Coroutine Reply(Action answer) => StartCoroutine(Later(answer));
		static IEnumerator Later(Action answer)
		{
			yield return null;
			answer();
		}

		static MatchInfo Info(Match match, ushort node) => new MatchInfo { address = match.address, port = match.port, domain = match.domain, networkId = (NetworkID)match.id, nodeId = (NodeID)node };

		public Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback)
		{
			var manager = GetComponent<NetworkManager>();
			var match = new Match
			{
				id = (ulong)System.Random.Shared.NextInt64(), name = matchName, maxSize = (int)matchSize, currentSize = 1, nodes = HostNode,
				isPrivate = !string.IsNullOrEmpty(matchPassword), password = matchPassword ?? "",
				address = manager != null ? manager.networkAddress : "127.0.0.1", port = manager != null ? manager.networkPort : 7777,
				domain = requestDomain, listed = matchAdvertise, hostProcess = Environment.ProcessId, hostStarted = s_processStarted,
			};
			Request(matches => { matches.Add(match); return match; });
			return Reply(() => callback?.Invoke(true, "", Info(match, HostNode)));
		}

		public Coroutine ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults, int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback)
		{
			var found = Request(matches => matches.FindAll(m => m.listed && m.domain == requestDomain && m.name.Contains(matchNameFilter ?? "")
				&& !(filterOutPrivateMatchesFromResults && m.isPrivate)));
			int skip = Math.Min(found.Count, Math.Max(0, startPageNumber) * resultPageSize);
			var page = found.GetRange(skip, Math.Min(resultPageSize, found.Count - skip)).ConvertAll(m => new MatchInfoSnapshot
			{
				networkId = (NetworkID)m.id, maxSize = m.maxSize, currentSize = m.currentSize,
			});
			return Reply(() => callback?.Invoke(true, "", page));
		}

		public Coroutine JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback)
		{
			string error = null;
			var info = Request(matches =>
			{
				var match = matches.Find(m => (NetworkID)m.id == netId && m.domain == requestDomain);
				error = match == null ? "Match not found" : match.password != (matchPassword ?? "") ? "Wrong password"
					: match.currentSize >= match.maxSize ? "Match is full" : null;
				if (error != null)
					return null;
				match.currentSize++;
				return Info(match, ++match.nodes);
			});
			return Reply(() => callback?.Invoke(error == null, error ?? "", info));
		}

		public Coroutine SetMatchAttributes(NetworkID networkId, bool isListed, int requestDomain, BasicResponseDelegate callback)
		{
			bool found = Request(matches =>
			{
				var match = matches.Find(m => (NetworkID)m.id == networkId && m.domain == requestDomain);
				if (match != null)
					match.listed = isListed;
				return match != null;
			});
			return Reply(() => callback?.Invoke(found, found ? "" : "Match not found"));
		}

		// A NetworkManager stopping: the host leaving ends the match, another node leaving frees its place.
		internal static void Leave(MatchInfo info)
		{
			Request(matches =>
			{
				var match = matches.Find(m => (NetworkID)m.id == info.networkId && m.domain == info.domain);
				if (match != null && info.nodeId == (NodeID)HostNode)
					matches.Remove(match);
				else if (match != null)
					match.currentSize = Math.Max(0, match.currentSize - 1);
				return match;
			});
		}
	}
}
