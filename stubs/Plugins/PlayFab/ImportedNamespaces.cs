// Stand-in for the PlayFab SDK's PlayFab.GroupsModels and PlayFab.AuthenticationModels, which the game only imports.
namespace PlayFab.GroupsModels
{
	internal static class Imported { }
}

namespace PlayFab.AuthenticationModels
{
	internal static class Imported { }
}
