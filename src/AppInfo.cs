/// <summary>
/// Serializable record of the current, previous and first-seen app version strings.
/// </summary>
[System.Serializable]
public class AppInfo {
	public string appVersion;
	public string lastAppVersion;
	public string firstAppVersion;
}
