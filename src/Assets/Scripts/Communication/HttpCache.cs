using System.Collections.Generic;

namespace BravoNo.Networking
{
    /// Responses kept by request path until the user changes (RemoteUserManager clears it at login and logout).
    public class HttpCache
    {
        public static HttpCache Instance { get; } = new HttpCache();

        readonly Dictionary<string, string> _responseStringByPath = new Dictionary<string, string>();

        public bool TryGetResponse(string path, out string responseString)
        {
            return _responseStringByPath.TryGetValue(path, out responseString);
        }

        public void StoreResponse(string path, string responseString)
        {
            _responseStringByPath[path] = responseString;
        }

        public void ClearCache()
        {
            _responseStringByPath.Clear();
        }
    }
}
