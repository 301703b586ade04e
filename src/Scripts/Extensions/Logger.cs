using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace BravoNo {
    // The game's log: messages go to Unity's console, prefixed with their source.
    public static class Logger {
        // Removes <color> tags (for logs that are not shown in the editor console).
        public static bool stripColor;

        // Writes every message encrypted (see Encryption), for release builds.
        public static bool encrypt;

        public static void Log(string message) {
            Debug.Log(Format(message));
        }

        public static void Log(Type type, string message) {
            Log(type.Name.Bracketed() + " " + message);
        }

        public static void Log(int tick, string message) {
            Log(tick.Bracketed() + " " + message);
        }

        public static void LogWarning(Type type, string message) {
            Debug.LogWarning(Format(type.Name.Bracketed() + " " + message));
        }

        public static void LogError(Type type, string message) {
            LogError(type.Name, message);
        }

        public static void LogError(string tag, string message) {
            Debug.LogError(Format(tag.Bracketed() + " " + message));
        }

        private static string Format(string message) {
            if (stripColor) {
                message = Regex.Replace(message, "</?color[^>]*>", string.Empty);
            }

            return encrypt ? Encryption.Encrypt(message) : message;
        }
    }
}
