// Stand-in for Steamworks.NET's SteamManager script: no Steam client runs here, so Steam never initializes.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	static SteamManager _instance;
	bool _initialized;

	static SteamManager Instance => _instance != null ? _instance : new GameObject("SteamManager").AddComponent<SteamManager>();

	public static bool Initialized => Instance._initialized;

	void Awake()
	{
		if (_instance != null)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
		DontDestroyOnLoad(gameObject);
		_initialized = SteamAPI.Init();
		if (!_initialized)
			Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed: no Steam client is running.");
	}
}
