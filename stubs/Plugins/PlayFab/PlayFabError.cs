// Stand-in for the PlayFab SDK's PlayFab.PlayFabError (a failed API call, as handed to the error callback).
namespace PlayFab
{
	public class PlayFabError
	{
		public string ApiEndpoint;
		public string ErrorMessage;

		public override string ToString() => ApiEndpoint + ": " + ErrorMessage;
	}
}
