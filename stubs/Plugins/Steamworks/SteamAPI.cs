// Stand-in for Steamworks.NET's Steamworks.SteamAPI, SteamUser, SteamFriends and SteamApps, as they answer without a Steam client.
using System;

namespace Steamworks
{
	public static class SteamAPI
	{
		public static bool Init() => false;

		// Nothing to relaunch the game through, so it goes on as it was started.
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID) => false;

		internal static InvalidOperationException NotInitialized() => new InvalidOperationException("Steamworks is not initialized.");
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() => throw SteamAPI.NotInitialized();
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() => throw SteamAPI.NotInitialized();
	}

	public static class SteamApps
	{
		public static string GetCurrentGameLanguage() => throw SteamAPI.NotInitialized();
	}
}
