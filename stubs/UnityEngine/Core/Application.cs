// Stand-in for Unity's UnityEngine.Application, RuntimePlatform, Screen, Resolution, FullScreenMode, Cursor,
// SystemInfo, DeviceType, PlayerPrefs and Random (a desktop Linux player; paths and input come from Engine).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(Engine.persistentDataPath);
				return Engine.persistentDataPath;
			}
		}
		public static string dataPath => Engine.dataPath;
		public static string streamingAssetsPath => Engine.streamingAssetsPath;
		/// <summary>
		/// A fixed string in this stub; Unity returns the version set in the project's player
		/// settings.
		/// </summary>
		public static string version => "1.0";
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static int targetFrameRate { get; set; } = -1;

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			Engine.quitRequested = true;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
			Engine.openedURLs.Add(url);
		}
	}

	public enum RuntimePlatform
	{
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		/// <summary>
		/// Always 1920 by 1080 here, whatever SetResolution was given; Unity reports the display's
		/// current mode.
		/// </summary>
		public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public enum FullScreenMode
	{
		FullScreenWindow = 1,
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}

	public static class SystemInfo
	{
		public const string unsupportedIdentifier = "n/a";
		public static string deviceModel => "PC";
		public static string operatingSystem => Environment.OSVersion.ToString();
		public static DeviceType deviceType => DeviceType.Desktop;

		// Stable per data folder, so two players with their own folders are two devices.
		public static string deviceUniqueIdentifier
		{
			get
			{
				using (var sha = SHA1.Create())
					return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Engine.persistentDataPath))).Replace("-", "").ToLowerInvariant();
			}
		}
	}

	public enum DeviceType
	{
		Desktop = 3,
	}

	/// <summary>
	/// An empty class in this stub, unlike Unity's PlayerPrefs, which stores keyed values.
	/// </summary>
	public static class PlayerPrefs { }

	// Deterministic: a fixed seed at start and after Engine.Reset.
	public static class Random
	{
		static System.Random s_random = new System.Random(0);

		internal static void Reset() => s_random = new System.Random(0);

		public static float value => (float)s_random.NextDouble();
		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max) => min >= max ? min : s_random.Next(min, max);

		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = s_random.NextDouble() * 2 * Math.PI, r = Math.Sqrt(s_random.NextDouble());
				return new Vector2((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)));
			}
		}
	}
}
