// Stand-in for Unity's UnityEngine.Input and UnityEngine.KeyCode: state set by the host through Engine.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_pressed = new HashSet<KeyCode>();   // pressed since the last frame began
		static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();      // pressed for this frame
		internal static Vector3 s_mousePosition;

		public static Vector3 mousePosition => s_mousePosition;
		/// <summary>
		/// Unity's GetKeyUp, GetMouseButton and GetMouseButtonUp have no counterpart in this stub.
		/// </summary>
		public static bool GetKey(KeyCode key) => s_held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

		internal static void Set(KeyCode key, bool down)
		{
			if (down && s_held.Add(key))
				s_pressed.Add(key);
			else if (!down)
				s_held.Remove(key);
		}

		internal static void BeginFrame()
		{
			s_down.UnionWith(s_pressed);
			s_pressed.Clear();
		}

		internal static void EndFrame() => s_down.Clear();

		internal static void Reset()
		{
			s_held.Clear();
			s_pressed.Clear();
			s_down.Clear();
			s_mousePosition = Vector3.zero;
		}
	}

	/// <summary>
	/// Only a handful of Unity's KeyCode values are defined here; Unity's enum names many more
	/// keys.
	/// </summary>
	public enum KeyCode
	{
		Tab = 9,
		Return = 13,
		Escape = 27,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		B = 98,
		P = 112,
		S = 115,
		Z = 122,
		KeypadEnter = 271,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		RightCommand = 309,
		LeftCommand = 310,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325,
	}
}
