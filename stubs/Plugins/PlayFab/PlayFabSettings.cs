// Stand-in for the PlayFab SDK's PlayFab.PlayFabSettings (only the title id is used).
namespace PlayFab
{
	public static class PlayFabSettings
	{
		public static string TitleId { get; set; }
	}
}
