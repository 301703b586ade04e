/*
 * Loads or creates the per-install device record, kept in an encrypted file under the persistent
 * data path. LoadUserDevice reads the file when it exists. Otherwise it builds a record from
 * SystemInfo, using a random token where the platform gives no unique identifier, and writes it at
 * once through Save so later loads find it. Settings holds the audio and resolution preferences
 * saved in the same file.
 */
using BravoNo;
using System;
using System.IO;
using UnityEngine;
using Logger = BravoNo.Logger;

[Serializable]
public class UserDevice
{
    public string token;
    public string model;
    public string os;
    public int platform;
    public Settings settings;

    static string DeviceFilePath
    {
        get { return "/device".AsPersistentDataPath(); }
    }

    public static UserDevice LoadUserDevice()
    {
        var path = DeviceFilePath;

        UserDevice userDevice = null;
        if (File.Exists(path))
        {
            Logger.Log(typeof(UserDevice), "Loading device from: " + path.ShortenPersistentDataPath());
            FileManager.LoadObjectFromEncryptedFile<UserDevice>(path, out userDevice);
        }
        else
        {
            Logger.Log(typeof(UserDevice), "Creating new device at: " + path.ShortenPersistentDataPath());

            var deviceToken = SystemInfo.deviceUniqueIdentifier;
            if (deviceToken == SystemInfo.unsupportedIdentifier)
            {
                // The token becomes "RS" plus 30 random alphanumeric characters, 32 characters in
                // all.
                deviceToken = "RS" + 30.RandomAlphaNumericString();
            }

            userDevice = new UserDevice()
            {
                model = SystemInfo.deviceModel,
                os = SystemInfo.operatingSystem,
                platform = (int)SystemInfo.deviceType,
                token = deviceToken,
                settings = new Settings()
            };
            Save(userDevice);
        }

        return userDevice;
    }

    public static void Save(UserDevice userDevice)
    {
        // Logs only when the save call reports success; a failed save produces no message here.
        if (FileManager.SaveObjectToEncryptedFile<UserDevice>(userDevice, DeviceFilePath))
        {
            Logger.Log(typeof(UserDevice), "User device saved");
        }
    }

    #region Subclasses

    public class Settings
    {
        public enum ScreenResolution
        {
            P480,  // 480p
            P720,  // 720p
            P1080, // 1080p
            Max,
        }

        public float musicVolume = 0.9f;
        public float fxVolume = 0.9f;
        public ScreenResolution screenResolution = ScreenResolution.P1080;
    }

    #endregion
}
