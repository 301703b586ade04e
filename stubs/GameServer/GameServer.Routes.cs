// Stand-in for the game's app server: the routes the game's Remote*Manager classes call, and what each does to the state.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace KR2.Stubs
{
	public partial class GameServer
	{
		const int STARTING_GOLD = 100;
		const int MAX_UNPUBLISHED_LEVELS = 10;
		const int GOLD_PER_LEVEL = 3;
		// The game's CurrencyType values.
		const int CURRENCY_FIAT = 1, CURRENCY_GOLD = 2, CURRENCY_GEMS = 3;
		// Error codes the game reads (PublishPageContent: -3 refreshes the builder-item prices).
		const int NOT_ENOUGH_GOLD = -2, PRICE_CHANGED = -3;
		static readonly string[] USER_DATA_KEYS = { "playFabId", "startingCampaignLevelId", "hasSeenBuilderTutorial", "bloodEnabled", "spectateEnabled", "emailNotificationsEnabled", "equippedRabbit" };
		static readonly string[] LEVEL_CONTENT_KEYS = { "jsonDefinition", "gridSize", "theme", "objectCountByName", "price", "validatedGroundIds", "hintNotificationAttempt" };
		static readonly string[] RABBIT_KEYS = { "family", "rarity", "isSellable", "price", "currencyType", "initialQuantity" };

		object Route(Request r)
		{
			// Users
			if (Is(r, "POST", "users/signup")) return Signup(r);
			if (Is(r, "POST", "users/login")) return Login(r);
			if (Is(r, "GET", "users/logout")) return Logout(r);
			if (Is(r, "POST", "users/resendConfirmation")) return ResendConfirmation(r);
			if (Is(r, "GET", "users/confirm/*")) return Confirm(r);
			if (Is(r, "POST", "users/forgotPassword")) return ForgotPassword(r);
			// User data
			if (Is(r, "GET", "userData")) return UserDataJson(SignedIn(r));
			if (Is(r, "PUT", "userData")) return UpdateUserData(r);
			if (Is(r, "PUT", "userLevelData/*")) return UpdateUserLevelData(r);
			// Levels
			if (Is(r, "POST", "levels")) return CreateLevel(r, SignedIn(r), false);
			if (Is(r, "GET", "levels/newLevelAvailable")) return CheckNewLevelAvailable(SignedIn(r));
			if (Is(r, "GET", "levels/user")) return new JArray(_levels.Where(l => l.ownerId == SignedIn(r).id && !IsCampaign(l)).Select(l => l.level));
			if (Is(r, "GET", "levels/quickplay")) return Quickplay(SignedIn(r));
			if (Is(r, "GET", "levels/*")) return VisibleLevel(r).level;
			if (Is(r, "GET", "levels/*/play")) return PlayLevel(SignedIn(r), VisibleLevel(r));
			if (Is(r, "PUT", "levels/*/name")) { EditableLevel(r).level["name"] = Required(r.body, "name"); return new JObject(); }
			if (Is(r, "PUT", "levels/*/content")) return UpdateLevelContent(r);
			if (Is(r, "POST", "levels/*/publish")) return PublishLevel(r);
			if (Is(r, "POST", "levels/*/unpublish")) return UnpublishLevel(r);
			if (Is(r, "DELETE", "levels/*")) { DeleteLevel(EditableLevel(r)); return new JObject(); }
			// Campaign and level packs (admin), campaign data (players)
			if (Is(r, "GET", "campaign/data")) return CampaignData(SignedIn(r));
			if (Is(r, "GET", "campaign")) return CampaignJson(Admin(r));
			if (Is(r, "PUT", "campaign")) return UpdateCampaign(r, false);
			if (Is(r, "PUT", "campaign/publish")) return UpdateCampaign(r, true);
			if (Is(r, "POST", "levelPacks")) return CreateLevelPack(r);
			if (Is(r, "GET", "levelPacks/*")) return PackJson(Pack(r));
			if (Is(r, "PUT", "levelPacks/*")) { Pack(r).name = Required(r.body, "name"); return new JObject(); }
			if (Is(r, "DELETE", "levelPacks/*")) return DeleteLevelPack(r);
			if (Is(r, "POST", "levelPacks/*/levels")) return CreatePackLevel(r);
			if (Is(r, "PUT", "levelPacks/*/levels")) return UpdateLevelsOrder(r);
			if (Is(r, "DELETE", "levelPacks/*/levels/*")) return DeletePackLevel(r);
			// Builder items
			if (Is(r, "GET", "builderItems")) { SignedIn(r); return new JArray(_builderItems); }
			if (Is(r, "GET", "builderItems/*")) { SignedIn(r); return BuilderItem(r); }
			if (Is(r, "POST", "builderItems")) return CreateBuilderItem(r);
			if (Is(r, "PUT", "builderItems/*")) { Admin(r); BuilderItem(r)["price"] = (int?)r.body["price"] ?? 0; return new JObject(); }
			if (Is(r, "DELETE", "builderItems/*")) { Admin(r); _builderItems.Remove(BuilderItem(r)); return new JObject(); }
			// Rabbits (admin)
			if (Is(r, "GET", "rabbits")) { Admin(r); return new JArray(_rabbits); }
			if (Is(r, "GET", "rabbits/*")) { Admin(r); return Rabbit(r); }
			if (Is(r, "POST", "rabbits")) return CreateRabbit(r);
			if (Is(r, "PUT", "rabbits/*")) return UpdateRabbit(r);
			if (Is(r, "DELETE", "rabbits/*")) { Admin(r); _rabbits.Remove(Rabbit(r)); return new JObject(); }
			// Inventory, store, purchases
			if (Is(r, "GET", "inventory")) return InventoryJson(SignedIn(r));
			if (Is(r, "POST", "inventory/redeem")) return Redeem(r);
			if (Is(r, "POST", "inventory/hints/*")) return UseHint(r);
			if (Is(r, "GET", "storeProducts/*")) return StoreProducts(r);
			if (Is(r, "POST", "purchases")) return CreatePurchase(r);
			if (Is(r, "POST", "purchases/*/steam")) { OwnPurchase(r).purchase["steam"] = r.body; return new JObject(); }
			if (Is(r, "POST", "purchases/*/validate")) return ValidatePurchase(r);
			// Sessions and replays
			if (Is(r, "POST", "userLevelSessions/level/*")) return CreateSession(r);
			if (Is(r, "GET", "userLevelSessions/spectate")) return Spectate(r);
			if (Is(r, "POST", "userLevelReplays/*/failure")) return SubmitReplayFailure(r);
			throw Error(404, $"No route {r.method} /{string.Join("/", r.path)}");
		}

		#region Users

		object Signup(Request r)
		{
			var email = Required(r.body, "email").Trim();
			var username = Required(r.body, "username").Trim();
			var password = Required(r.body, "password");
			if (UserWithEmail(email) != null) throw Error(409, "An account already uses this e-mail address");
			if (_users.Any(u => string.Equals(u.username, username, StringComparison.OrdinalIgnoreCase))) throw Error(409, "This username is taken");
			var user = new UserRecord { id = NewId("u"), username = username, email = email, password = password };
			_users.Add(user);
			SendMail(user, "confirmation");
			return UserJson(user);
		}

		UserRecord WithCredentials(Request r)
		{
			var user = UserWithEmail((string)r.body["email"]);
			return user != null && user.password == (string)r.body["password"] ? user : throw Error(401, "Incorrect e-mail or password");
		}

		object Login(Request r)
		{
			var user = WithCredentials(r);
			if (user.confirmedAt == null) throw Error(412, "Please confirm your e-mail address");
			var token = Guid.NewGuid().ToString("N");
			_userIdBySession[token] = user.id;
			r.setCookie = $"{SESSION_COOKIE}={token}; Path=/; HttpOnly";
			return new JObject { ["user"] = UserJson(user) };
		}

		object Logout(Request r)
		{
			if (r.session != null) _userIdBySession.Remove(r.session);
			return new JObject();
		}

		object ResendConfirmation(Request r)
		{
			var user = WithCredentials(r);
			if (user.confirmedAt != null) throw Error(409, "This e-mail address is already confirmed");
			SendMail(user, "confirmation");
			return new JObject();
		}

		/// The confirmation mail's link.
		object Confirm(Request r)
		{
			var user = Found(_users.Find(u => u.confirmationToken == r.args[0]), "Confirmation link");
			user.confirmedAt = user.confirmedAt ?? DateTime.UtcNow;
			return new JObject { ["message"] = "Your e-mail address is confirmed: you can log in" };
		}

		object ForgotPassword(Request r)
		{
			var user = UserWithEmail(Required(r.body, "email")) ?? throw Error(404, "No account uses this e-mail address");
			SendMail(user, "passwordReset");
			return new JObject();
		}

		/// Sends the mail ("confirmation", "passwordReset"): kept for the tests and printed on the console, a confirmation with its link.
		void SendMail(UserRecord user, string mail)
		{
			user.sentMail.Add(mail);
			Console.WriteLine($"[Mail] To {user.email}: {mail}" + (mail == "confirmation" ? $" {Url}/users/confirm/{user.confirmationToken}" : ""));
		}

		JObject UserJson(UserRecord user) => new JObject
		{
			["id"] = user.id, ["username"] = user.username, ["email"] = user.email,
			["confirmedAt"] = user.confirmedAt, ["isAdmin"] = user.isAdmin, ["userData"] = UserDataJson(user)
		};

		JObject UserDataJson(UserRecord user)
		{
			var userData = (JObject)user.prefs.DeepClone();
			userData["goldRemaining"] = user.gold;
			userData["inventory"] = InventoryJson(user);
			return userData;
		}

		object UpdateUserData(Request r)
		{
			var user = SignedIn(r);
			var rabbitId = (string)r.body["equippedRabbit"]?["id"];
			if (!string.IsNullOrEmpty(rabbitId) && !user.rabbitIds.Contains(rabbitId)) throw Error(409, "This rabbit is not in your collection");
			foreach (var key in USER_DATA_KEYS.Where(k => r.body[k] != null)) user.prefs[key] = r.body[key];
			return UserDataJson(user);
		}

		object UpdateUserLevelData(Request r)
		{
			var user = SignedIn(r);
			var record = Found(_userLevelData.Find(d => d.userId == user.id && (string)d.data["id"] == r.args[0]), "User level data");
			var tip = (int?)r.body["builderTip"];
			if (tip > 0 && record.data["builderTip"] == null)
			{
				var level = _levels.Find(l => (string)l.level["id"] == record.levelId);
				if (tip > user.gold) throw Error(409, "Not enough gold to tip", NOT_ENOUGH_GOLD);
				user.gold -= tip.Value;
				var builder = _users.Find(u => u.id == level?.ownerId);
				if (builder != null) builder.gold += tip.Value;
			}
			else r.body.Remove("builderTip");
			r.body.Remove("id");
			record.data.Merge(r.body);
			// A result for a level of the published campaign is where the player starts again, as CampaignPlayScene keeps
			// it: that level, or once it is won the campaign's next level.
			var campaignLevelIds = _publishedPacks.SelectMany(p => p.levelIds).Where(id => _levels.Any(l => (string)l.level["id"] == id)).ToList();
			var index = campaignLevelIds.IndexOf(record.levelId);
			if (index >= 0) user.prefs["startingCampaignLevelId"] = record.data["wonAt"] != null && index + 1 < campaignLevelIds.Count ? campaignLevelIds[index + 1] : record.levelId;
			var rated = _levels.Find(l => (string)l.level["id"] == record.levelId);
			if (rated != null) rated.level["rating"] = _userLevelData.Where(d => d.levelId == record.levelId).Sum(d => (int?)d.data["rating"] ?? 0);
			return record.data;
		}

		#endregion

		#region Levels

		static bool IsCampaign(LevelRecord level) => (bool?)level.level["isCampaign"] == true;
		static bool IsPublished(LevelRecord level) => level.level["publishedAt"] != null && level.level["publishedAt"].Type != JTokenType.Null;

		LevelRecord Level(string id) => Found(_levels.Find(l => (string)l.level["id"] == id), "Level");

		LevelRecord VisibleLevel(Request r)
		{
			var user = SignedIn(r);
			var level = Level(r.args[0]);
			return level.ownerId == user.id || user.isAdmin || IsPublished(level) || IsCampaign(level) ? level : throw Error(404, "Level not found");
		}

		LevelRecord EditableLevel(Request r)
		{
			var user = SignedIn(r);
			var level = Level(r.args[0]);
			return level.ownerId == user.id || user.isAdmin ? level : throw Error(403, "This level is not yours");
		}

		object CheckNewLevelAvailable(UserRecord user)
		{
			if (_levels.Count(l => l.ownerId == user.id && !IsCampaign(l) && !IsPublished(l)) >= MAX_UNPUBLISHED_LEVELS)
				throw Error(409, $"You already have {MAX_UNPUBLISHED_LEVELS} unpublished levels: publish or delete one first");
			return new JObject { ["available"] = true };
		}

		JObject CreateLevel(Request r, UserRecord user, bool isCampaign)
		{
			if (!isCampaign) CheckNewLevelAvailable(user);
			var level = (JObject)r.body.DeepClone();
			foreach (var key in new[] { "publishedAt", "sharingToken", "validatedGroundIds", "hasHint" }) level.Remove(key);
			level["id"] = NewId("l");
			if (string.IsNullOrEmpty((string)level["name"])) level["name"] = "Level " + (_levels.Count(l => l.ownerId == user.id) + 1);   // a new level's name
			level["username"] = user.username;
			level["isCampaign"] = isCampaign;
			level["rating"] = 0;
			level["objectCountByName"] = ObjectCountByName((string)level["jsonDefinition"]);   // as the builder counts its tile objects
			level["price"] = PriceOf(level);
			_levels.Add(new LevelRecord { ownerId = user.id, level = level });
			return level;
		}

		object Quickplay(UserRecord user)
		{
			var playable = _levels.Where(l => IsPublished(l) && !IsCampaign(l) && l.ownerId != user.id).ToList();
			var level = playable.Find(l => !_userLevelData.Any(d => d.userId == user.id && d.levelId == (string)l.level["id"] && (d.data["wonAt"] != null || d.data["skippedAt"] != null)))
				?? playable.FirstOrDefault() ?? throw Error(404, "There are no community levels to play yet");
			return PlayLevel(user, level);
		}

		JObject UserLevelData(UserRecord user, string levelId)
		{
			var record = _userLevelData.Find(d => d.userId == user.id && d.levelId == levelId);
			if (record == null)
			{
				record = new UserLevelDataRecord { userId = user.id, levelId = levelId, data = new JObject { ["id"] = NewId("d"), ["goldFoundMask"] = 0, ["plays"] = 0, ["timePlayed"] = 0, ["rating"] = 0 } };
				_userLevelData.Add(record);
			}
			return record.data;
		}

		object PlayLevel(UserRecord user, LevelRecord level) => new JObject { ["level"] = level.level, ["userLevelData"] = UserLevelData(user, (string)level.level["id"]) };

		void CopyContent(JObject from, JObject to)
		{
			foreach (var key in LEVEL_CONTENT_KEYS)
			{
				if (from[key] != null) to[key] = from[key].DeepClone();
				else to.Remove(key);
			}
		}

		object UpdateLevelContent(Request r)
		{
			var level = EditableLevel(r);
			if (IsPublished(level)) throw Error(409, "Unpublish the level to edit it");
			CopyContent(r.body, level.level);
			return new JObject();
		}

		/// The count of each name among the tiles' objects (not their contained objects) of the level definition.
		static JObject ObjectCountByName(string jsonDefinition)
		{
			var counts = new JObject();
			var names = JObject.Parse(jsonDefinition ?? "{}").SelectTokens("tiles[*].objects[*].name").Select(n => (string)n);
			foreach (var group in names.GroupBy(n => n)) counts[group.Key] = group.Count();
			return counts;
		}

		int PriceOf(JObject level)
		{
			var counts = level["objectCountByName"] as JObject;
			return counts == null ? 0 : counts.Properties().Sum(p => (int)p.Value * ((int?)_builderItems.Find(i => (string)i["name"] == p.Name)?["price"] ?? 0));
		}

		object PublishLevel(Request r)
		{
			var user = SignedIn(r);
			var level = EditableLevel(r);
			var sent = r.body["level"] as JObject ?? throw Error(400, "Missing level");
			if (IsPublished(level)) throw Error(409, "This level is already published");
			if (!(sent["validatedGroundIds"] is JArray validated) || validated.Count == 0) throw Error(409, "Beat the level with all its gold before publishing it");
			var price = PriceOf(sent);
			if (((int?)sent["price"] ?? 0) != price) throw Error(409, "The builder item prices have changed", PRICE_CHANGED);
			var owner = _users.Find(u => u.id == level.ownerId);
			if (!IsCampaign(level))
			{
				if (owner.gold < price) throw Error(409, "Not enough gold to publish this level", NOT_ENOUGH_GOLD);
				owner.gold -= price;
				level.paidPrice = price;
			}
			CopyContent(sent, level.level);
			level.hint = r.body["hint"] as JObject ?? level.hint;
			level.level["hasHint"] = level.hint != null;
			level.level["publishedAt"] = DateTime.UtcNow;
			level.level["sharingToken"] = Guid.NewGuid().ToString("N").Substring(0, 8);
			return new JObject { ["updates"] = level.level, ["userData"] = UserDataJson(owner) };
		}

		object UnpublishLevel(Request r)
		{
			var level = EditableLevel(r);
			if (!IsPublished(level)) throw Error(409, "This level is not published");
			var owner = _users.Find(u => u.id == level.ownerId);
			owner.gold += level.paidPrice;
			level.paidPrice = 0;
			level.level.Remove("publishedAt");
			level.level.Remove("sharingToken");
			return new JObject { ["updates"] = level.level, ["userData"] = UserDataJson(owner) };
		}

		bool DeleteLevel(LevelRecord level)
		{
			var id = (string)level.level["id"];
			foreach (var pack in _packs) pack.levelIds.Remove(id);
			return _levels.Remove(level);
		}

		#endregion

		#region Campaign and level packs

		PackRecord Pack(Request r)
		{
			Admin(r);
			return Found(_packs.Find(p => p.id == r.args[0]), "Level pack");
		}

		JObject PackJson(PackRecord pack)
		{
			var levels = pack.levelIds.Select(id => _levels.Find(l => (string)l.level["id"] == id)).Where(l => l != null).ToList();
			return new JObject
			{
				["id"] = pack.id, ["name"] = pack.name, ["levels"] = new JArray(levels.Select(l => l.level)),
				["isComplete"] = levels.Count > 0 && levels.All(IsPublished)
			};
		}

		JObject CampaignJson(UserRecord admin) => new JObject { ["levelPacks"] = new JArray(_packs.Select(PackJson)), ["publishedAt"] = _campaignPublishedAt };

		object UpdateCampaign(Request r, bool publish)
		{
			var admin = Admin(r);
			var order = (r.body["levelPacks"] as JArray)?.Select(p => (string)p["id"]).ToList() ?? new List<string>();
			_packs.Sort((a, b) => IndexIn(order, a.id).CompareTo(IndexIn(order, b.id)));
			if (publish)
			{
				if (_packs.Count == 0 || !_packs.All(p => (bool)PackJson(p)["isComplete"])) throw Error(409, "Every level pack needs levels, all published, before the campaign is published");
				_campaignPublishedAt = DateTime.UtcNow;
				_publishedPacks = _packs.Select(p => new PackRecord { id = p.id, name = p.name, levelIds = p.levelIds.ToList() }).ToList();
			}
			return CampaignJson(admin);
		}

		static int IndexIn(List<string> order, string id) => order.Contains(id) ? order.IndexOf(id) : int.MaxValue;

		object CampaignData(UserRecord user)
		{
			var levelPackIndexes = new JArray();
			var progressByLevelPackId = new JObject();
			var progressByLevelId = new JObject();
			foreach (var pack in _publishedPacks)
			{
				var levels = pack.levelIds.Select(id => _levels.Find(l => (string)l.level["id"] == id)).Where(l => l != null).ToList();
				levelPackIndexes.Add(new JObject
				{
					["id"] = pack.id, ["name"] = pack.name, ["goldCount"] = GOLD_PER_LEVEL * levels.Count,
					["levelIndexes"] = new JArray(levels.Select(l => new JObject { ["id"] = l.level["id"], ["name"] = l.level["name"] }))
				});
				var packGold = 0;
				foreach (var data in _userLevelData.Where(d => d.userId == user.id && pack.levelIds.Contains(d.levelId)))
				{
					var gold = Convert.ToString((int?)data.data["goldFoundMask"] ?? 0, 2).Count(c => c == '1');
					packGold += gold;
					progressByLevelId[data.levelId] = new JObject { ["goldFoundCount"] = gold, ["wonAt"] = data.data["wonAt"] };
				}
				progressByLevelPackId[pack.id] = new JObject { ["goldFoundCount"] = packGold };
			}
			return new JObject
			{
				["campaignIndex"] = new JObject { ["levelPackIndexes"] = levelPackIndexes },
				["campaignProgress"] = new JObject { ["progressByLevelPackId"] = progressByLevelPackId, ["progressByLevelId"] = progressByLevelId }
			};
		}

		object CreateLevelPack(Request r)
		{
			Admin(r);
			var pack = new PackRecord { id = NewId("p"), name = "Level Pack " + (_packs.Count + 1) };
			_packs.Add(pack);
			return PackJson(pack);
		}

		object DeleteLevelPack(Request r)
		{
			var pack = Pack(r);
			_levels.RemoveAll(l => pack.levelIds.Contains((string)l.level["id"]));
			_packs.Remove(pack);
			return new JObject();
		}

		object CreatePackLevel(Request r)
		{
			var pack = Pack(r);
			var level = CreateLevel(r, r.user, true);
			pack.levelIds.Add((string)level["id"]);
			return level;
		}

		object UpdateLevelsOrder(Request r)
		{
			var pack = Pack(r);
			var order = (r.body["levels"] as JArray)?.Select(l => (string)l["id"]).ToList() ?? new List<string>();
			pack.levelIds = pack.levelIds.OrderBy(id => IndexIn(order, id)).ToList();
			return PackJson(pack);
		}

		object DeletePackLevel(Request r)
		{
			var pack = Pack(r);
			var level = Level(r.args[1]);
			if (!pack.levelIds.Contains(r.args[1])) throw Error(404, "Level not in this level pack");
			DeleteLevel(level);
			return new JObject();
		}

		#endregion

		#region Builder items and rabbits

		JObject BuilderItem(Request r) => Found(_builderItems.Find(i => (string)i["id"] == r.args[0]), "Builder item");

		object CreateBuilderItem(Request r)
		{
			Admin(r);
			var name = Required(r.body, "name");
			if (_builderItems.Any(i => (string)i["name"] == name)) throw Error(409, $"The builder item {name} exists already");
			var item = new JObject { ["id"] = NewId("b"), ["name"] = name, ["price"] = 0 };
			_builderItems.Add(item);
			return item;
		}

		JObject Rabbit(Request r) => Found(_rabbits.Find(i => (string)i["id"] == r.args[0]), "Rabbit");

		object CreateRabbit(Request r)
		{
			Admin(r);
			var skinName = Required(r.body, "skinName");
			var id = NewId("r");
			var rabbit = new JObject
			{
				["id"] = id, ["productId"] = "rabbit." + id, ["skinName"] = skinName, ["variation"] = _rabbits.Where(i => (string)i["skinName"] == skinName).Select(i => (int)i["variation"] + 1).DefaultIfEmpty(0).Max(),
				["family"] = 0, ["rarity"] = 0, ["isSellable"] = false, ["price"] = 0, ["currencyType"] = 0, ["initialQuantity"] = -1
			};
			_rabbits.Add(rabbit);
			return rabbit;
		}

		object UpdateRabbit(Request r)
		{
			Admin(r);
			var rabbit = Rabbit(r);
			foreach (var key in RABBIT_KEYS.Where(k => r.body[k] != null)) rabbit[key] = r.body[key];
			return new JObject();
		}

		static JObject LightRabbit(JObject rabbit) => new JObject { ["id"] = rabbit["id"], ["productId"] = rabbit["productId"], ["skinName"] = rabbit["skinName"], ["variation"] = rabbit["variation"] };

		#endregion

		#region Inventory, store and purchases

		JObject InventoryJson(UserRecord user) => new JObject
		{
			["hintsRemaining"] = user.hints,
			["rabbits"] = new JArray(_rabbits.Where(i => user.rabbitIds.Contains((string)i["id"])).Select(LightRabbit))
		};

		void AddProduct(string store, string itemClass, int currencyType, int price, int quantity)
		{
			var id = NewId("s");
			_products.Add(new ProductRecord { store = store, product = Product(id, itemClass, currencyType, price, quantity, true) });
		}

		static JObject Product(string id, string itemClass, int currencyType, int price, int quantity, bool isConsumable) => new JObject
		{
			["id"] = id, ["productId"] = id, ["catalogVersion"] = 1, ["localPrice"] = price, ["quantity"] = quantity, ["isConsumable"] = isConsumable,
			["currencyType"] = currencyType, ["itemClass"] = itemClass,
			["displayPrice"] = price == 0 ? "FREE" : currencyType == CURRENCY_FIAT ? $"${price / 100}.{price % 100:00}" : price + (currencyType == CURRENCY_GEMS ? " GEMS" : " GOLD")
		};

		/// The store's products; the rabbit store lists the sellable rabbits that are not sold out.
		List<JObject> ProductsIn(string store)
		{
			if (store != "rabbits") return _products.Where(p => p.store == store).Select(p => p.product).ToList();
			return _rabbits.Where(i => (bool)i["isSellable"] && !SoldOut(i))
				.Select(i => Product((string)i["productId"], "rabbit", (int)i["currencyType"], (int)i["price"], 1, false)).ToList();
		}

		bool SoldOut(JObject rabbit)
		{
			int sold;
			_soldByRabbitId.TryGetValue((string)rabbit["id"], out sold);
			return (int)rabbit["initialQuantity"] >= 0 && sold >= (int)rabbit["initialQuantity"];
		}

		JObject ProductWithId(string id) => Found(_products.Select(p => p.product).Concat(ProductsIn("rabbits")).FirstOrDefault(p => (string)p["id"] == id), "Store product");

		JObject RabbitOf(JObject product) => _rabbits.Find(i => (string)i["productId"] == (string)product["productId"]);

		object StoreProducts(Request r)
		{
			var user = SignedIn(r);
			var products = ProductsIn(r.args[0]);
			var rabbitByProductId = new JObject();
			foreach (var rabbit in products.Select(RabbitOf).Where(i => i != null)) rabbitByProductId[(string)rabbit["productId"]] = LightRabbit(rabbit);
			return new JObject { ["storeProducts"] = new JArray(products), ["goldRemaining"] = user.gold, ["remainingUses"] = user.hints, ["rabbitByProductId"] = rabbitByProductId };
		}

		void CheckCanOwn(UserRecord user, JObject product)
		{
			var rabbit = RabbitOf(product);
			if (rabbit != null && user.rabbitIds.Contains((string)rabbit["id"])) throw Error(409, "This rabbit is already in your collection");
		}

		void Grant(UserRecord user, JObject product)
		{
			var quantity = (int)product["quantity"];
			switch ((string)product["itemClass"])
			{
				case "gold": user.gold += quantity; break;
				case "hint": user.hints += quantity; break;
				case "rabbit":
					var rabbit = RabbitOf(product);
					if (rabbit == null || user.rabbitIds.Contains((string)rabbit["id"])) break;
					user.rabbitIds.Add((string)rabbit["id"]);
					_soldByRabbitId[(string)rabbit["id"]] = (_soldByRabbitId.TryGetValue((string)rabbit["id"], out var sold) ? sold : 0) + 1;
					break;
			}
		}

		object Redeem(Request r)
		{
			var user = SignedIn(r);
			var product = ProductWithId(Required(r.body, "storeProductId"));
			if ((int)product["localPrice"] != 0) throw Error(409, "This product is not free");
			if (user.redeemedProductIds.Contains((string)product["id"])) throw Error(409, "You have redeemed this product already");
			CheckCanOwn(user, product);
			user.redeemedProductIds.Add((string)product["id"]);
			Grant(user, product);
			return new JObject();
		}

		object UseHint(Request r)
		{
			var user = SignedIn(r);
			var level = VisibleLevel(r);
			if (level.hint == null) throw Error(404, "This level has no hint");
			var data = UserLevelData(user, r.args[0]);
			if (data["hintUsedAt"] == null)
			{
				if (user.hints <= 0) throw Error(409, "No hints remaining");
				user.hints--;
				data["hintUsedAt"] = DateTime.UtcNow;
			}
			return level.hint;
		}

		object CreatePurchase(Request r)
		{
			var user = SignedIn(r);
			var product = ProductWithId(Required(r.body, "storeProduct"));
			var price = (int)product["localPrice"];
			if (price == 0) throw Error(409, "Free products are redeemed, not bought");
			CheckCanOwn(user, product);
			var purchase = (JObject)r.body.DeepClone();
			purchase["id"] = NewId("o");
			var record = new PurchaseRecord { userId = user.id, purchase = purchase };
			switch ((int)product["currencyType"])
			{
				case CURRENCY_GOLD:
					if (user.gold < price) throw Error(409, "Not enough gold", NOT_ENOUGH_GOLD);
					user.gold -= price;
					record.paid = true;
					Grant(user, product);
					break;
				case CURRENCY_GEMS:
					throw Error(409, "Not enough gems");
			}
			_purchases.Add(record);
			return purchase;
		}

		PurchaseRecord OwnPurchase(Request r)
		{
			var user = SignedIn(r);
			return Found(_purchases.Find(p => p.userId == user.id && (string)p.purchase["id"] == r.args[0]), "Purchase");
		}

		object ValidatePurchase(Request r)
		{
			var purchase = OwnPurchase(r);
			purchase.purchase.Merge(r.body);
			return purchase.paid ? new JObject() : throw Error(402, "This purchase has not been paid");
		}

		#endregion

		#region Sessions and replays

		object CreateSession(Request r)
		{
			var user = SignedIn(r);
			Level(r.args[0]);
			var session = (JObject)r.body.DeepClone();
			session["username"] = user.username;
			foreach (var replay in (session["replays"] as JArray ?? new JArray()).OfType<JObject>()) replay["id"] = NewId("x");
			_sessions.Add(new SessionRecord { userId = user.id, levelId = r.args[0], session = session });
			return new JObject();
		}

		object Spectate(Request r)
		{
			var user = SignedIn(r);
			var sessions = Enumerable.Reverse(_sessions).Where(s => s.userId != user.id
				&& (bool?)_users.Find(u => u.id == s.userId)?.prefs["spectateEnabled"] != false
				&& _levels.Any(l => (string)l.level["id"] == s.levelId)).ToList();
			if (sessions.Count == 0) throw Error(404, "Nobody to spectate right now");
			user.spectateIndex = r.query["isSkip"] == "1" ? (user.spectateIndex + 1) % sessions.Count : 0;
			var session = sessions[user.spectateIndex];
			return new JObject { ["session"] = session.session, ["level"] = Level(session.levelId).level };
		}

		object SubmitReplayFailure(Request r)
		{
			SignedIn(r);
			var replay = Found(_sessions.SelectMany(s => (s.session["replays"] as JArray ?? new JArray()).OfType<JObject>()).FirstOrDefault(x => (string)x["id"] == r.args[0]), "Replay");
			_replayFailures.Add(new JObject { ["replayId"] = r.args[0], ["failure"] = r.body });
			return replay;
		}

		#endregion
	}
}
