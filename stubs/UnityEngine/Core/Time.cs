// Stand-in for Unity's UnityEngine.Time: deterministic frames of 1/60 s (scaled by timeScale) and fixed steps.
namespace UnityEngine
{
	/// <summary>
	/// Advances a simulated clock by 1/60 s per frame, so unlike Unity, deltaTime and
	/// realtimeSinceStartup never follow the wall clock, and fixed steps catch up without a
	/// maximumDeltaTime cap.
	/// </summary>
	public static class Time
	{
		internal const double FrameDelta = 1.0 / 60.0;
		internal static double s_time, s_fixedTime, s_unscaledTime;
		static float s_deltaTime;
		static float s_fixedDeltaTime = 0.02f;
		static float s_timeScale = 1f;
		static int s_frameCount;
		static bool s_inFixedStep;

		public static float time => (float)(s_inFixedStep ? s_fixedTime : s_time);
		public static float deltaTime => s_inFixedStep ? s_fixedDeltaTime : s_deltaTime;
		public static float realtimeSinceStartup => (float)s_unscaledTime;
		public static float fixedDeltaTime { get => s_fixedDeltaTime; set => s_fixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
		public static float timeScale { get => s_timeScale; set => s_timeScale = value < 0f ? 0f : value; }
		public static int frameCount => s_frameCount;

		internal static void BeginFrame()
		{
			s_frameCount++;
			s_unscaledTime += FrameDelta;
			s_deltaTime = (float)(FrameDelta * s_timeScale);
			s_time += FrameDelta * s_timeScale;
		}

		// Advances to the next fixed step if one is due by the frame's time.
		internal static bool NextFixedStep()
		{
			if (s_fixedTime + s_fixedDeltaTime > s_time + 1e-9)
			{
				s_inFixedStep = false;
				return false;
			}
			s_fixedTime += s_fixedDeltaTime;
			s_inFixedStep = true;
			return true;
		}

		internal static void Reset()
		{
			s_time = s_fixedTime = s_unscaledTime = 0;
			s_deltaTime = 0f;
			s_fixedDeltaTime = 0.02f;
			s_timeScale = 1f;
			s_frameCount = 0;
			s_inFixedStep = false;
		}
	}
}
