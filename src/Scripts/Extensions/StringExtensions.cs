/*
 * Collects string helpers for random identifiers, number abbreviations, case conversion, paths
 * under Unity's data folders, light validation, rich-text colouring, JSON pretty printing and
 * host:port parsing.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BravoNo {
    public static class StringExtensions {
        /// <summary>
        /// Shared generator seeded once from the current time, used whenever no Random is passed
        /// in.
        /// </summary>
        private static System.Random _random = new System.Random((int)System.DateTime.Now.Timestamp());

        public static string RandomAlphaNumericString(int length) {
            return RandomAlphaNumericString(length, _random);
        }

        /// <summary>
        /// Picks length characters independently from the 62 listed; length 0 gives an empty
        /// string.
        /// </summary>
        public static string RandomAlphaNumericString(int length, System.Random random) {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            return new string(Enumerable.Repeat(chars, length)
                .Select(s => s[random.Next(s.Length)]).ToArray());
        }

        /// <summary>
        /// Floors to tenths when floor is set, e.g. 1,299,999 gives 12.99999, floored to 12, so
        /// "1.2M", and "1.3M" without flooring; thousands are abbreviated only on request, and
        /// smaller values, negatives included, print in full.
        /// </summary>
        public static string NumericAbbreviation(this int self, bool floor = true, bool abbreviateThousands = false) {
            if (self >= 1000000) {
                float value = self / 100000.0f;
                value = (floor ? Mathf.Floor(value) : value) / 10.0f;
                return String.Format("{0:0.0}M", value);
            } else if (abbreviateThousands && self >= 1000) {
                float value = self / 100.0f;
                value = (floor ? Mathf.Floor(value) : value) / 10.0f;
                return String.Format("{0:0.0}K", value);
            }

            return self.ToString();
        }

        /*
         * SPECIFIC FORMATTING
         */
        public static string ToUnderscore(this string self) {
            return self.ToLower().Replace(" ", "_");
        }

        public static string ToUnderscoreCase(this string self) {
            // An underscore goes before a capital that follows a word character, e.g.
            // "PlayerHealth" to "player_health"; matches do not overlap, so "ABC" becomes "a_bc".
            return Regex.Replace(self, @"(\w)([A-Z])", "$1_$2").ToLower();
        }

        public static bool IsEmpty(this string self) {
            return self == null || self.Length == 0;
        }

        public static string AsStreamingAssetsPath(this string self) {
            // A leading slash is added if missing, so "save.json" and "/save.json" map to the same
            // path.
            if (!self.StartsWith("/")) {
                self = $"/{self}";
            }

            return Application.streamingAssetsPath + self;
        }

        public static string AsPersistentDataPath(this string self) {
            if (!self.StartsWith("/")) {
                self = $"/{self}";
            }

            return Application.persistentDataPath + self;
        }

        public static string ShortenPersistentDataPath(this string self) {
            return self.Replace(Application.persistentDataPath, "data:/");
        }

        public static string FirstLetterToUpper(this string self) {
            if (self.IsEmpty()) {
                return self;
            }

            if (self.Length > 1) {
                return Char.ToUpper(self[0]) + self.Substring(1);
            }

            return self.ToUpper();
        }

        /// <summary>
        /// Only checks that '.' and '@' occur somewhere, the length is at least 5 and there is no
        /// whitespace.
        /// </summary>
        public static bool IsValidEmail(this string self) {
            if (self.IsEmpty()) {
                return false;
            }

            if (!self.Contains(".")) {
                return false;
            }

            if (!self.Contains("@")) {
                return false;
            }

            if (self.Length < 5) {
                return false;
            }

            if (self.ContainsWhitespace()) {
                return false;
            }

            return true;
        }

        public static bool ContainsWhitespace(this string self) {
            return self.Any(Char.IsWhiteSpace);
        }

        public static string TrimEmojis(this string self) {
            // \p{Cs} matches surrogate code units, so both halves of every character outside the
            // Basic Multilingual Plane are removed, not only emoji.
            const string pattern = @"\p{Cs}";
            return System.Text.RegularExpressions.Regex.Replace(self, pattern, string.Empty);
        }

        public static string Colored(this string self, string hexValue) {
            // Any '#' is removed first, so "ff0000" and "#ff0000" both produce a single leading
            // '#'.
            hexValue = hexValue.Replace("#", string.Empty);
            return $"<color=#{ hexValue }>{ self }</color>";
        }

        public static string Bracketed(this System.Object self) {
            return $"[{self}]";
        }

        public static string ToPrettyJSON(this string self) {
            if (self.IsEmpty()) {
                return string.Empty;
            }

            JToken parsedJson = JToken.Parse(self);
            return parsedJson.ToString(Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// hostName falls back to the whole string and only a single colon splits it; a non-numeric
        /// port becomes 0 through TryParse, while input with no colon or several colons leaves port
        /// as passed in.
        /// </summary>
        public static void ParseHost(this string self, ref string hostName, ref int port) {
            hostName = self;
            if (self.Contains(":")) {
                string[] splitString = self.Split(new[] { ':' });
                if (splitString.Length == 2) {
                    hostName = splitString[0];
                    Int32.TryParse(splitString[1], out port);
                }
            }
        }
    }
}
