// Stand-in for the game's app server: HTTP plumbing, state kept in memory, and the hooks a test may call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace KR2.Stubs
{
	public partial class GameServer
	{
		public const string ADMIN_EMAIL = "admin@kr2.example";
		public const string ADMIN_PASSWORD = "admin-password";
		const string SESSION_COOKIE = "session";

		#region State

		class UserRecord
		{
			public string id, username, email, password, confirmationToken = Guid.NewGuid().ToString("N");
			public DateTime? confirmedAt;
			public bool isAdmin;
			public JObject prefs = new JObject { ["bloodEnabled"] = true, ["spectateEnabled"] = true, ["emailNotificationsEnabled"] = true, ["hasSeenBuilderTutorial"] = false };
			public int gold = STARTING_GOLD, hints, spectateIndex;
			public List<string> rabbitIds = new List<string>(), redeemedProductIds = new List<string>(), sentMail = new List<string>();
		}

		class LevelRecord { public string ownerId; public JObject level, hint; public int paidPrice; }
		class UserLevelDataRecord { public string userId, levelId; public JObject data; }
		class SessionRecord { public string userId, levelId; public JObject session; }
		class PackRecord { public string id, name; public List<string> levelIds = new List<string>(); }
		class ProductRecord { public string store; public JObject product; }
		class PurchaseRecord { public string userId; public JObject purchase; public bool paid; }

		readonly object _lock = new object();
		readonly List<UserRecord> _users = new List<UserRecord>();
		readonly Dictionary<string, string> _userIdBySession = new Dictionary<string, string>();
		readonly List<LevelRecord> _levels = new List<LevelRecord>();
		readonly List<UserLevelDataRecord> _userLevelData = new List<UserLevelDataRecord>();
		readonly List<SessionRecord> _sessions = new List<SessionRecord>();
		readonly List<JObject> _replayFailures = new List<JObject>();
		readonly List<PackRecord> _packs = new List<PackRecord>();
		List<PackRecord> _publishedPacks = new List<PackRecord>();
		DateTime? _campaignPublishedAt;
		readonly List<JObject> _builderItems = new List<JObject>();
		readonly List<JObject> _rabbits = new List<JObject>();
		readonly Dictionary<string, int> _soldByRabbitId = new Dictionary<string, int>();
		readonly List<ProductRecord> _products = new List<ProductRecord>();
		readonly List<PurchaseRecord> _purchases = new List<PurchaseRecord>();
		int _lastId;

		#endregion

		HttpListener _listener;

		public int Port { get; private set; }
		public string Url => "http://127.0.0.1:" + Port;

		public GameServer()
		{
			_users.Add(new UserRecord { id = NewId("u"), username = "admin", email = ADMIN_EMAIL, password = ADMIN_PASSWORD, confirmedAt = DateTime.UtcNow, isAdmin = true });
			AddProduct("gold", "gold", CURRENCY_FIAT, 99, 100);
			AddProduct("gold", "gold", CURRENCY_FIAT, 399, 500);
			AddProduct("gold", "gold", CURRENCY_FIAT, 799, 1200);
			AddProduct("hints", "hint", CURRENCY_GOLD, 0, 1);
			AddProduct("hints", "hint", CURRENCY_GOLD, 50, 5);
			AddProduct("hints", "hint", CURRENCY_GOLD, 100, 12);
		}

		#region Start and stop

		/// Starts serving on 127.0.0.1 at the port (0: a free port) and returns the port.
		public int Start(int port = 0)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			_listener = new HttpListener();
			_listener.Prefixes.Add(Url + "/");
			_listener.Start();
			Task.Run(Listen);
			return port;
		}

		public void Stop()
		{
			_listener?.Close();
			_listener = null;
		}

		async Task Listen()
		{
			var listener = _listener;
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Serve(context));
			}
		}

		#endregion

		#region Test hooks

		/// Confirms the account's e-mail address, as following the link of the confirmation mail would.
		public bool ConfirmEmail(string email)
		{
			lock (_lock)
			{
				var user = UserWithEmail(email);
				if (user == null) return false;
				user.confirmedAt = user.confirmedAt ?? DateTime.UtcNow;
				return true;
			}
		}

		/// The mails the server would have sent to the address ("confirmation", "passwordReset"), oldest first.
		public List<string> SentMail(string email)
		{
			lock (_lock) return UserWithEmail(email)?.sentMail.ToList() ?? new List<string>();
		}

		#endregion

		#region HTTP

		class Request
		{
			public string method;
			public string[] path;
			public string[] args = new string[2];
			public System.Collections.Specialized.NameValueCollection query;
			public JObject body;
			public UserRecord user;
			public string session, setCookie;
		}

		class ServerError : Exception
		{
			public readonly int status, code;
			public ServerError(int status, string message, int code = 0) : base(message) { this.status = status; this.code = code; }
		}

		void Serve(HttpListenerContext context)
		{
			int status = 200;
			object result;
			var request = new Request { method = context.Request.HttpMethod, path = context.Request.Url.AbsolutePath.Trim('/').Split('/'), query = context.Request.QueryString };
			try
			{
				string text;
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) text = reader.ReadToEnd();
				request.body = text.Trim().Length == 0 ? new JObject() : JObject.Parse(text);
				lock (_lock)
				{
					string userId;
					request.session = context.Request.Cookies[SESSION_COOKIE]?.Value;
					if (request.session != null && _userIdBySession.TryGetValue(request.session, out userId)) request.user = _users.Find(u => u.id == userId);
					result = Route(request);
				}
			}
			catch (ServerError e)
			{
				status = e.status;
				result = new JObject { ["message"] = e.Message, ["code"] = e.code };
			}
			catch (JsonException e)
			{
				status = 400;
				result = new JObject { ["message"] = "Malformed JSON: " + e.Message };
			}
			var response = context.Response;
			var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
			response.StatusCode = status;
			response.ContentType = "application/json";
			if (request.setCookie != null) response.Headers.Add("Set-Cookie", request.setCookie);
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		/// True when the request's method and path match; each "*" of the pattern is stored in request.args.
		static bool Is(Request request, string method, string pattern)
		{
			var parts = pattern.Split('/');
			if (request.method != method || parts.Length != request.path.Length) return false;
			for (int i = 0, arg = 0; i < parts.Length; i++)
			{
				if (parts[i] == "*") request.args[arg++] = Uri.UnescapeDataString(request.path[i]);
				else if (parts[i] != request.path[i]) return false;
			}
			return true;
		}

		static ServerError Error(int status, string message, int code = 0) => new ServerError(status, message, code);

		static UserRecord SignedIn(Request request) => request.user ?? throw Error(403, "Please sign in");

		static UserRecord Admin(Request request)
		{
			var user = SignedIn(request);
			return user.isAdmin ? user : throw Error(403, "Must be an admin");
		}

		static string Required(JToken body, string key) => (string)body?[key] is string value && value.Trim().Length > 0 ? value : throw Error(400, $"Missing {key}");

		static T Found<T>(T record, string what) where T : class => record ?? throw Error(404, what + " not found");

		string NewId(string prefix) => prefix + ++_lastId;

		UserRecord UserWithEmail(string email) => _users.Find(u => string.Equals(u.email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

		#endregion
	}
}
