/*
 * Deserializes JSON to T with Json.NET's default settings.
 */
using Newtonsoft.Json;

namespace BravoNo {
    public static class GenericHelper {
        public static T FromJSON<T>(string json) {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
