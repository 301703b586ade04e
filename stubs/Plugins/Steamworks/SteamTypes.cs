// Stand-in for Steamworks.NET's Steamworks ids and callback structs that the game names.
namespace Steamworks
{
	public struct AppId_t
	{
		public AppId_t(uint value) { }
	}

	public struct CSteamID
	{
		public ulong m_SteamID;
	}

	public struct GameOverlayActivated_t
	{
		public byte m_bActive;
	}

	public struct MicroTxnAuthorizationResponse_t
	{
		public byte m_bAuthorized;
	}
}
