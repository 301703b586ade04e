/*
 * Settings page of the pullout menu. Device settings (volumes, resolution) are applied at once
 * through AppInitializer and saved locally on disable. Account settings (blood, spectate, email)
 * are written into the current user data as toggles change. Only the account settings that differ
 * from the snapshot taken in OnEnable are sent to the server, on disable for a confirmed user or
 * on logout. The action button quits the app and is hidden on Android and iOS.
 */
using System.Collections.Generic;
using BravoNo;
using BravoNo.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SettingsPageContent : PulloutPageContent, IPulloutPageActionHandler
{
	public Slider musicSlider;
	public Slider fxSlider;
	public AudioClip fxSampleClip;
	public SettingsToggleGroup resolutionToggleGroup;
	public BooleanToggleGroup bloodToggleGroup;
	public BooleanToggleGroup spectateToggleGroup;
	public BooleanToggleGroup emailToggleGroup;
  public Button logoutButton;
  public GameObject[] signInRequiredObjects;

  RemoteUserManager _userManager;
  public RemoteUserManager userManager
  {
    get
    {
      if (_userManager == null)
      {
        _userManager = GetComponent<RemoteUserManager>();
      }
      return _userManager;
    }
  }

  RemoteUserDataManager _userDataManager;
  public RemoteUserDataManager userDataManager
  {
    get
    {
      if (_userDataManager == null)
      {
        _userDataManager = GetComponent<RemoteUserDataManager>();
      }
      return _userDataManager;
    }
  }

  UserData _userData { get { return User.Current.userData; } }
  UserDevice _userDevice { get { return AppInitializer.Instance.userDevice; } }

  UserData _originalUserData;

  void OnEnable()
  {
    // Taken on every enable, so changes are measured from when the page was last shown.
    _originalUserData = _userData.Clone();
  }

	void Start ()
	{
		if (Application.platform == RuntimePlatform.Android ||
      Application.platform == RuntimePlatform.IPhonePlayer)
    {
			pulloutPage.SetActionButtonActive(false);
		}

    foreach (var gameObject in signInRequiredObjects)
    {
      gameObject.SetActive(User.Current.IsConfirmed);
		}

    logoutButton.SetLocalizedParam("USERNAME", User.Current.username);

    pulloutPage.actionButton.MakeGoldButton();

		musicSlider.value = _userDevice.settings.musicVolume;
		musicSlider.onValueChanged.AddListener(OnMusicSliderValueChanged);

    fxSlider.value = _userDevice.settings.fxVolume;
		fxSlider.onValueChanged.AddListener(OnFXSliderValueChanged);

  	// The effect sample plays on drag end and on click rather than on each value change. The fx
  	// slider must carry an EventTrigger component for these entries.
  	EventTrigger eventTrigger = fxSlider.GetComponent<EventTrigger>();
		EventTrigger.Entry endDragEntry = new EventTrigger.Entry { eventID = EventTriggerType.EndDrag };
    endDragEntry.callback.AddListener(OnFXSliderReleased);
		eventTrigger.triggers.Add(endDragEntry);

		EventTrigger.Entry pointerClickEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
		pointerClickEntry.callback.AddListener(OnFXSliderReleased);
		eventTrigger.triggers.Add(pointerClickEntry);

    // The enum value doubles as the toggle index, so toggle order must follow the enum.
    // SetToggleIndex stores the index first, so this restore fires no onIntChanged.
    resolutionToggleGroup.SetToggleIndex((int)_userDevice.settings.screenResolution);
    resolutionToggleGroup.onIntChanged.AddListener((toggleIndex) => OnResolutionChanged((UserDevice.Settings.ScreenResolution)toggleIndex));

		// Saved values are restored before listeners are attached, so this initial sync runs no
		// change handlers.
		bloodToggleGroup.SetIsOn(_userData.bloodEnabled);
		bloodToggleGroup.onBooleanChanged.AddListener(OnBloodEnabledChanged);

    spectateToggleGroup.SetIsOn(_userData.spectateEnabled);
    // Spectate and email only change user data here. They reach the server through
    // RemotelyUpdateChangedSettings.
    spectateToggleGroup.onBooleanChanged.AddListener((isOn) => _userData.spectateEnabled = isOn );

    emailToggleGroup.SetIsOn(_userData.emailNotificationsEnabled);
    emailToggleGroup.onBooleanChanged.AddListener((isOn) => _userData.emailNotificationsEnabled = isOn );
	}

	void OnMusicSliderValueChanged(float value)
  {
		// Each slider move reapplies the whole device settings object. Writing it to storage waits
		// for OnDisable.
		_userDevice.settings.musicVolume = value.Round(2);
		AppInitializer.Instance.ApplyDeviceSettings(_userDevice.settings);
	}

	void OnFXSliderValueChanged(float value)
  {
		_userDevice.settings.fxVolume = value.Round(2);
		AppInitializer.Instance.ApplyDeviceSettings(_userDevice.settings);
	}

  // Play the sample on drag end or on slider pressed
  void OnFXSliderReleased(BaseEventData pointerData)
  {
    // The cast holds because EndDrag and PointerClick deliver PointerEventData. Without an
    // AudioHelper the sample is skipped.
    fxSlider.OnPointerUp((PointerEventData) pointerData);
		if (AudioHelper.Instance == null) { return; }

		AudioHelper.Instance.PlayUISoundEffect(fxSampleClip);
	}

	void OnResolutionChanged(UserDevice.Settings.ScreenResolution resolution)
  {
		_userDevice.settings.screenResolution = resolution;
		AppInitializer.Instance.ApplyDeviceSettings(_userDevice.settings);
	}

	void OnBloodEnabledChanged(bool isOn)
  {
		_userData.bloodEnabled = isOn;
		// Besides storing the flag, a GameplayManager in the scene, if there is one, updates its
		// visuals at once.
		var gameplayManager = FindObjectOfType<GameplayManager>();
		if (gameplayManager != null)
		{
			gameplayManager.UpdateBloodyThings(User.Current.userData.bloodEnabled);
		}
	}

	public void Logout()
  {
    // Changed account settings are requested before the logout call is made.
    RemotelyUpdateChangedSettings();

    var parentCanvas = GetComponentInParent<Canvas>();
    parentCanvas.gameObject.DisplayActivityView();
      		userManager.Logout((success, error, status) =>
      {
        parentCanvas.gameObject.DismissActivityView();
        if(!success)
        {
          pulloutPage.DisplayErrorText(error.message, status);
        }
      });
	}

  void IPulloutPageActionHandler.DidClickActionButton()
  {
    Application.Quit();
  }

  void OnDisable()
  {
    // Device settings are saved on every disable. Account settings are sent only for a confirmed
    // user.
    UserDevice.Save(_userDevice);
    if(User.Current.IsConfirmed)
    {
      RemotelyUpdateChangedSettings();
    }
  }

  /// <summary>
  /// Collects the keys whose values differ from the OnEnable snapshot and sends them in one update
  /// with no callback. For example, toggling blood once sends only bloodEnabled, while toggling it
  /// twice sends nothing.
  /// </summary>
  void RemotelyUpdateChangedSettings()
  {
    var keys = new List<string>();
    if (_originalUserData.bloodEnabled != _userData.bloodEnabled)
    {
      keys.Add("bloodEnabled");
    }

    if (_originalUserData.spectateEnabled != _userData.spectateEnabled)
    {
      keys.Add("spectateEnabled");
    }

    if (_originalUserData.emailNotificationsEnabled != _userData.emailNotificationsEnabled)
    {
      keys.Add("emailNotificationsEnabled");
    }

    if (!keys.IsEmpty())
    {
      userDataManager.UpdateUserData(keys, null, null);
    }
  }
}
