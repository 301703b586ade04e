using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BravoNo;

// Global namespace: its users import BravoNo, KR2.Extensions or no namespace of the game.
public static class ObjectExtensions {
    /*
     * LOGGING (prefixed with the caller's type)
     */
    public static void Log(this object self, string message) {
        Logger.Log(self.GetType(), message);
    }

    public static void LogWarning(this object self, string message) {
        Logger.LogWarning(self.GetType(), message);
    }

    public static void LogError(this object self, string message) {
        Logger.LogError(self.GetType(), message);
    }

    /*
     * JSON
     */
    public static string ToJSON(this object self) {
        return JsonConvert.SerializeObject(self);
    }

    public static string ToJSON(this object self, JsonSerializerSettings settings) {
        return JsonConvert.SerializeObject(self, settings);
    }

    // Only the named properties, e.g. for a partial update.
    public static string ToJSON(this object self, List<string> propertyNames) {
        JObject json = JObject.FromObject(self);
        foreach (JProperty property in json.Properties().ToList()) {
            if (!propertyNames.Contains(property.Name)) {
                property.Remove();
            }
        }
        return json.ToString(Formatting.None);
    }

    public static T FromJSON<T>(this string self) {
        return GenericHelper.FromJSON<T>(self);
    }

    // Copies the values found in the JSON onto this object.
    public static T MergeWithJSON<T>(this T self, string json) {
        JsonConvert.PopulateObject(json, self);
        return self;
    }

    // A deep copy, through JSON.
    public static T Clone<T>(this T self) {
        return self == null ? self : GenericHelper.FromJSON<T>(self.ToJSON());
    }
}
