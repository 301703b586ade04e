using System.Net;
using System.Net.Http;
using System.Text;
using KR2.Stubs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace KR2.Tests
{
    // Another player of the game server stand-in, who sets up what a test plays (a builder and the levels published).
    public class ServerAccount
    {
        readonly HttpClient _client;
        readonly string _url;

        // A new player (signed up, e-mail confirmed, signed in), or the admin.
        public ServerAccount(GameServer server, string username, string password = "password")
        {
            _url = server.Url;
            // Each account has its own cookie container, so cookies the server sets for this
            // client, such as the login's, go only with this account's later requests.
            _client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
            string email = username == "admin" ? GameServer.ADMIN_EMAIL : username + "@kr2.example";
            // The admin is never signed up, and its password is always GameServer's admin
            // password, whatever the caller passed.
            if (username == "admin")
            {
                password = GameServer.ADMIN_PASSWORD;
            }
            else
            {
                Send(HttpMethod.Post, "/users/signup", new { email, username, password });
                server.ConfirmEmail(email);
            }
            Send(HttpMethod.Post, "/users/login", new { email, password });
        }

        public JToken Send(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, _url + path);
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            // Result blocks the calling thread until the answer arrives, so Send is synchronous
            // for the test.
            var response = _client.SendAsync(request).Result;
            string text = response.Content.ReadAsStringAsync().Result;
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(method + " " + path + ": " + (int)response.StatusCode + " " + text);
            }
            // An empty body gives null instead of a parse error.
            return text.Length == 0 ? null : JToken.Parse(text);
        }

        // The admin's campaign: one level pack of these levels, published.
        public Level[] PublishCampaign(params Level[] levels)
        {
            var pack = (string)Send(HttpMethod.Post, "/levelPacks")["id"];
            var published = new Level[levels.Length];
            for (int i = 0; i < levels.Length; i++)
            {
                // The Level goes through JSON text and back into a JObject, so the body holds the
                // Level's serialized fields.
                var created = (JObject)Send(HttpMethod.Post, "/levelPacks/" + pack + "/levels", JObject.Parse(JsonConvert.SerializeObject(levels[i])));
                published[i] = PublishCreated(created, null);
            }
            Send(HttpMethod.Put, "/campaign/publish", new { levelPacks = new[] { new { id = pack } } });
            return published;
        }

        // Creates the level and publishes it (beaten: validated ground ids), with the hint if any.
        public Level Publish(Level level, UserLevelReplay hint = null)
        {
            return PublishCreated((JObject)Send(HttpMethod.Post, "/levels", JObject.Parse(JsonConvert.SerializeObject(level))), hint);
        }

        Level PublishCreated(JObject created, UserLevelReplay hint)
        {
            // The level is published with a validatedGroundIds array of one entry and a price of
            // zero, both set on the created object before it is posted back.
            created["validatedGroundIds"] = new JArray("validated");
            created["price"] = 0;
            Send(HttpMethod.Post, "/levels/" + created["id"] + "/publish", new JObject { ["level"] = created, ["hint"] = hint == null ? null : JObject.Parse(JsonConvert.SerializeObject(hint)) });
            // The returned Level is read from the edited object, so it includes these two changes.
            return created.ToObject<Level>();
        }
    }
}
