// Stand-in for Unity's UnityEngine.Debug: the log goes to stdout.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		// A development build: the game then takes its environment from its config rather than forcing Production.
		public static bool isDebugBuild => true;

		public static void Log(object message) => Console.WriteLine(message ?? "Null");
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
		public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
		public static void LogException(Exception exception, Object context) => LogException(exception);
	}
}
