// Stand-in for the PlayFab SDK's PlayFab.Internal.PlayFabHttp (whether a client has logged in).
namespace PlayFab.Internal
{
	public static class PlayFabHttp
	{
		internal static string _loggedInPlayFabId;

		public static bool IsClientLoggedIn() => _loggedInPlayFabId != null;
	}
}
