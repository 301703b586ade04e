/*
 * Sets up one persistent app-wide object at startup. It picks an environment, updates the stored
 * version record, and loads that environment's config into the server context. It also wires the
 * login and logout handlers and a handler for HTTP 403 responses. Awake must call SetUpEnvironment
 * before LoadConfig, because LoadConfig reads the environment chosen there. Start then applies the
 * saved audio and resolution settings from the device record. The static accessors return null
 * until the first instance has run Awake, and any later copy destroys itself.
 */
using System;
using System.IO;
using System.Linq;


using I2.Loc;

using Newtonsoft.Json;


using BravoNo;
using BravoNo.Networking;
using BravoNo.UI;

using UnityEngine;

[RequireComponent(typeof(RemoteUserManager))]
public class AppInitializer : MonoBehaviour {
	/// <summary>
	/// Set by the first instance to run Awake and never cleared in this class.
	/// </summary>
	private static AppInitializer _Instance;
	public int targetFrameRate;
	public Env.Type environment;
	public ColorPalette colorPalette;

	[ReadOnly]
	public AppInfo appInfo;

	[ReadOnly]
	public Config config;
	[ReadOnly]
	public UserDevice userDevice;

	private RemoteUserManager _userManager;

	#region Properties

	private static string LocalConfigFilePath() {
		return "dev_config".AsPersistentDataPath();
	}

	private static string DeviceSettingsFilePath() {
		return "device_settings".AsPersistentDataPath();
	}

	public static AppInitializer Instance {
		get {
			return _Instance;
		}
	}

	public static ColorPalette ColorPalette {
		get {
			// The null-conditional means this returns null rather than throwing before any
			// instance has run Awake.
			return Instance?.colorPalette;
		}
	}

	public static Config Config {
		get {
			return Instance?.config;
		}
	}

	public RemoteUserManager userManager {
		get {
			// Cached on first use; RequireComponent makes sure a RemoteUserManager is on the same
			// GameObject.
			if (_userManager == null) {
				_userManager = GetComponent<RemoteUserManager>();
			}
			return _userManager;
		}
	}

	private bool IsClientReleaseBuild {
		get {
			// True for non-debug builds that are not headless; SetUpEnvironment forces such builds
			// to Production.
			return !Debug.isDebugBuild && !Headless.IsHeadless();
		}
	}

	private bool ShouldUseLocalConfig {
		get {
			// The local environment override file is honored only inside the editor.
			return Application.isEditor && HasLocalConfig();
		}
	}

	private string AppInfoFileName {
		get {
			return "/app_info".AsPersistentDataPath();
		}
	}

	#endregion

	private void Awake() {
		// A second copy destroys itself at once, so the instance kept across scene loads stays the
		// only one.
		if (_Instance != null) {
			DestroyImmediate(gameObject);
			return;
		}

		_Instance = this;
		DontDestroyOnLoad(gameObject);

		Application.targetFrameRate = targetFrameRate;

		// Takes the settings object returned by the Json.NET default-settings delegate and sets it
		// to skip null values.
		var settings = JsonConvert.DefaultSettings.Invoke();
		settings.NullValueHandling = NullValueHandling.Ignore;

		// Color markup in log output is kept only in the editor.
		BravoNo.Logger.stripColor = !Application.isEditor;

		SetUpEnvironment();

		this.Log("Environment: " + environment);
		this.Log("Language: " + LocalizationManager.CurrentLanguage);
		this.Log("Target framerate: " + Application.targetFrameRate);
		this.Log("Persistent data path (data://): " + Application.persistentDataPath);

		LoadAppInfo();
		LoadConfig(environment);
		ListenForForbiddenServerResponse();

		userDevice = UserDevice.LoadUserDevice();
		// The device token is copied into the shared server context.
		ServerContext.Instance.deviceToken = userDevice.token;

		RemoteUserManager.OnLogin.AddListener((user) => {
			User.Current = user;
		});
		RemoteUserManager.OnLogout.AddListener((user) => {
			User.Current = new User();
			CampaignIndexCache.Clean();
			CampaignProgressCache.Clean();
			SceneTransitioner.TransitionToMasterLevelScene();
		});
	}

	private void SetUpEnvironment() {
		var definesEnv = Env.FromDefines();
		// Precedence: a release client build forces Production and encrypted logs. Otherwise the
		// scripting defines decide, then the saved local environment name in the editor. If none
		// applies, the serialized Inspector value stays.
		if (IsClientReleaseBuild) {
			this.Log("Using client release build settings");
			environment = Env.Type.Production;
			BravoNo.Logger.encrypt = true;
		} else if (definesEnv != null) {
			environment = (Env.Type)definesEnv;
			this.Log("Using scripting defines environment: " + environment);
		} else if (ShouldUseLocalConfig) {
			environment = Env.FromString(LocalConfigEnvironmentName());
			this.Log("Using locally set environment: " + environment);
		}
	}

	private void LoadAppInfo() {
		var fileName = AppInfoFileName;
		// An unreadable file clears the persistent data directory contents and starts a fresh
		// record. A missing file also starts fresh, and otherwise the stored record is used.
		if (!File.Exists(fileName)) {
			this.Log("Creating new app info");
			appInfo = new AppInfo();
		} else if (!FileManager.LoadObjectFromEncryptedFile(fileName, out appInfo)) {
			this.Log("Failed to load app info. Clearing persistent data directory and creating new app info");
			FileManager.DeleteContentsOfDirectory(Application.persistentDataPath, ".txt");
			appInfo = new AppInfo();
		} else {
			this.Log("Loaded app info from " + fileName.ShortenPersistentDataPath());
		}

		var currentAppVersion = Application.version;
		if (appInfo.firstAppVersion.IsEmpty()) {
			appInfo.firstAppVersion = currentAppVersion;
		}
		// Example: with stored appVersion 1.2 and running 1.3, lastAppVersion becomes 1.2 and
		// appVersion 1.3. On a fresh record both become 1.3, and firstAppVersion is set only once.
		appInfo.lastAppVersion = appInfo.appVersion.IsEmpty() ? currentAppVersion : appInfo.appVersion;
		appInfo.appVersion = currentAppVersion;
		// Saved on every launch, so the next launch sees this run's version as the previous one.
		FileManager.SaveObjectToEncryptedFile(appInfo, fileName);
	}

	public void LoadConfig(Env.Type environment) {
		// Callable after startup; it replaces the field, the config and the server URL together.
		this.environment = environment;
		config = Config.LoadEnvironment(environment);
		ServerContext.Instance.url = config.appServerURL;
	}

	public void SaveLocalConfig(Env.Type env) {
		var environmentName = Env.EnvironmentName(env);
		// Stores only the environment name. LocalConfigEnvironmentName reads it back, and
		// SetUpEnvironment uses it in the editor on a later launch.
		FileManager.SaveObjectToFile(environmentName, LocalConfigFilePath());
	}

	public void RemoveLocalConfig() {
		if (HasLocalConfig()) {
			FileManager.DeleteFile(LocalConfigFilePath());
		}
	}

	public bool HasLocalConfig() {
		return File.Exists(LocalConfigFilePath());
	}

	public string LocalConfigEnvironmentName() {
		string envName = null;
		FileManager.LoadObjectFromFile(LocalConfigFilePath(), out envName);
		return envName;
	}

	private void ListenForForbiddenServerResponse() {
		RemoteObjectManager.OnRequestFailed += (failureInfo) => {
			// A 403 from any remote request shows the activity view and logs out. The master level
			// scene is then loaded whatever the logout outcome.
			if (failureInfo.statusCode == System.Net.HttpStatusCode.Forbidden) {
				UICamera.canvas?.DisplayActivityView();
				userManager.Logout((success, error, status) => {
					UICamera.canvas?.DismissActivityView();
					SceneTransitioner.TransitionToMasterLevelScene(true);
				});
			}
		};
	}

	private void Start() {
		ApplyDeviceSettings(userDevice.settings);
	}

	public void ApplyDeviceSettings(UserDevice.Settings settings) {
		// Linear volume is turned into 20 times its natural log: 1 gives 0 and 0.5 gives about
		// -13.9. Zero is mapped to the -80 floor, since its log is minus infinity.
		AudioHelper.MasterMixer.SetFloat("musicVolume", settings.musicVolume.IsZero() ? -80 : Mathf.Log(settings.musicVolume) * 20);
		AudioHelper.MasterMixer.SetFloat("fxVolume", settings.fxVolume.IsZero() ? -80 : Mathf.Log(settings.fxVolume) * 20);

		switch (settings.screenResolution) {
			case UserDevice.Settings.ScreenResolution.P480:
				SetResolutionHeight(480);
				break;
			case UserDevice.Settings.ScreenResolution.P720:
				SetResolutionHeight(720);
				break;
			case UserDevice.Settings.ScreenResolution.P1080:
				SetResolutionHeight(1080);
				break;
			case UserDevice.Settings.ScreenResolution.Max:
				// Max keeps the monitor's own height; any other enum value leaves the resolution
				// untouched.
				SetResolutionHeight(Screen.currentResolution.height);
				break;
		}
	}

	private void SetResolutionHeight(int height) {
		var currentRes = Screen.currentResolution;
		// Width keeps the monitor's aspect ratio: on a 2560x1440 monitor with height 720, the
		// ratio of 1.777… gives 1280, then passes through RoundNearest(2).
		var ratio = (float)currentRes.width / (float)currentRes.height;
		var width = (ratio * height).RoundNearest(2).RoundToInt();
		// Skips SetResolution when the window already has this size.
		if (Screen.width != width || Screen.height != height) {
			Screen.SetResolution(width, height, FullScreenMode.FullScreenWindow);
			// The camera refresh is handed to OnUpdate instead of being called here, so it runs
			// later than SetResolution.
			this.OnUpdate(() => {
				FindObjectOfType<KRCamera>()?.UpdateResolution();
			});
		}
	}
}
