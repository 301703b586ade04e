/*
 * Loads an environment's settings, the app server URL and the lobby's host and port, by parsing
 * the JSON of a text asset under Resources/Config.
 */
using System;
using UnityEngine;

namespace BravoNo {
	/// The settings of an environment, read from Resources/Config/<environment name>.json.
	[Serializable]
	public class Config {
		[Serializable]
		public class Lobby {
			public string host;
			public int port;
		}

		public string appServerURL;
		public Lobby lobby;

		public static Config LoadEnvironment(Env.Type environment) {
			var textAsset = Resources.Load<TextAsset>("Config/" + Env.EnvironmentName(environment));
			return textAsset.text.FromJSON<Config>();
		}
	}
}
