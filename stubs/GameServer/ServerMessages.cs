// Part of the game server stand-in (see GameServer.cs): the answer to each message type the game
// sends. A message carries the session fields and Strs, Ints and IIDs (CardMessageMulti); the reply
// is a list of lines, each with its "CID" (MetaMessageResponseID). A handler applies what the
// message asks to the stored profile in the plainest way and adds the lines the client's handler
// reads; the cards, profile fields and troops it changed are then sent as Card, RemoveCard, Profile
// and Troops lines. A refused message changes nothing and answers one Error line ("type:detail",
// the types of ServerDataManager's error map).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LitJson;

namespace LocalGameServer
{
	/// <summary>
	/// Ends a message with an Error line; the profile is left as it was.
	/// </summary>
	sealed class Refusal : Exception
	{
		public Refusal(string error) : base(error)
		{
		}
	}

	sealed class Message
	{
		public string Type;
		public string[] Strs;
		public int[] Ints;
		public string[] IIDs;
		public StoredProfile Profile;
		public List<JsonData> Lines = new List<JsonData>();

		public string Str(int i)
		{
			return i < Strs.Length ? Strs[i] : null;
		}

		public int Int(int i)
		{
			return i < Ints.Length ? Ints[i] : 0;
		}

		public string IID(int i)
		{
			return i < IIDs.Length ? IIDs[i] : null;
		}
	}

	sealed class ServerMessages
	{
		enum Line
		{
			Error = 1, Generic = 2, Time = 4, Profile = 5, Cards = 7, RemoveCard = 8, Messages = 9,
			CartelOverview = 10, Cartel = 11, CartelMembers = 12, ChatMessages = 13, Troops = 14,
			BattleLog = 15, MissionStat = 16, Command = 18,
		}

		readonly ServerDataFiles files;
		readonly ServerWorld world;
		readonly Dictionary<string, Action<Message>> handlers = new Dictionary<string, Action<Message>>();
		// Messages that may come before a profile exists.
		readonly HashSet<string> beforeLogin = new HashSet<string> { "Connect", "DataFilesHashes", "DataFileRequest", "CreateProfile", "LogIn", "Time", "Log", "LogQ", "LogValue" };
		// Messages too frequent to log.
		readonly HashSet<string> quiet = new HashSet<string> { "Log", "LogQ", "LogValue", "DataFileRequest", "PvPHeartBeat" };

		public ServerMessages(ServerDataFiles files, ServerWorld world)
		{
			this.files = files;
			this.world = world;
			RegisterSession();
			RegisterCards();
			RegisterMissions();
			RegisterSocial();
			RegisterRewards();
			RegisterDebug();
		}

		/// <summary>
		/// The reply (JSON list of lines) to one message.
		/// </summary>
		public string Handle(string type, string json)
		{
			JsonData body = JsonMapper.ToObject(json);
			Message m = new Message();
			m.Type = type;
			m.Strs = ServerDataFiles.Strs(body, "Strs");
			m.Ints = ServerDataFiles.Ints(body, "Ints");
			m.IIDs = ServerDataFiles.Strs(body, "IIDs");
			m.Profile = world.ProfileOf(ServerDataFiles.Str(body, "sessionID"));

			Action<Message> handler;
			if (!handlers.TryGetValue(type, out handler)) {
				return Refuse(m, "Server refused:Unknown message " + type);
			}
			if (m.Profile == null && !beforeLogin.Contains(type)) {
				return Refuse(m, "Server refused:No session");
			}

			StoredProfile profile = m.Profile;
			string saved = profile != null ? JsonMapper.ToJson(profile) : null;
			Dictionary<string, string> cardsBefore = profile != null ? CardMap(profile) : null;
			string profileBefore = profile != null ? ClientProfile(profile).ToJson() : null;
			string troopsBefore = profile != null ? ClientTroops(profile) : null;
			try {
				if (profile != null) {
					Promote(profile);
				}
				handler(m);
				if (profile != null) {
					UpdateCollections(profile);
				}
			} catch (Refusal r) {
				if (profile != null) {
					world.Data.Profiles[world.Data.Profiles.IndexOf(profile)] = JsonMapper.ToObject<StoredProfile>(saved);
				}
				return Refuse(m, r.Message);
			}

			if (profile != null && world.Profile(profile.ProfileID) == profile) {
				AddChanges(m, profile, cardsBefore, profileBefore, troopsBefore);
			}
			world.Save();
			if (!quiet.Contains(type)) {
				System.Console.WriteLine("[GameServer] " + type + " -> " + m.Lines.Count + " line(s)");
			}
			return Reply(m.Lines);
		}

		string Refuse(Message m, string error)
		{
			System.Console.WriteLine("[GameServer] " + m.Type + " refused: " + error);
			JsonData line = NewLine(Line.Error);
			line["Str"] = error;
			return Reply(new List<JsonData> { line });
		}

		static string Reply(List<JsonData> lines)
		{
			JsonData list = new JsonData();
			list.SetJsonType(JsonType.Array);
			foreach (JsonData line in lines) {
				list.Add(line);
			}
			return list.ToJson();
		}

		void Register(string type, Action<Message> handler)
		{
			handlers[type] = handler;
		}

		#region Lines
		static JsonData NewLine(Line id)
		{
			JsonData line = new JsonData();
			line["CID"] = (int)id;
			return line;
		}

		static JsonData List(IEnumerable<string> items)
		{
			JsonData list = new JsonData();
			list.SetJsonType(JsonType.Array);
			foreach (string item in items) {
				list.Add(item);
			}
			return list;
		}

		static JsonData List(IEnumerable<int> items)
		{
			JsonData list = new JsonData();
			list.SetJsonType(JsonType.Array);
			foreach (int item in items) {
				list.Add(item);
			}
			return list;
		}

		static void Generic(Message m, string[] strs, int[] ints)
		{
			JsonData line = NewLine(Line.Generic);
			line["Strs"] = List(strs ?? new string[0]);
			line["Ints"] = List(ints ?? new int[0]);
			m.Lines.Add(line);
		}

		static void Add(Message m, Line id, string dataObject)
		{
			JsonData line = NewLine(id);
			line["DataObject"] = dataObject;
			m.Lines.Add(line);
		}

		static void AddTime(Message m)
		{
			JsonData line = NewLine(Line.Time);
			line["Time"] = Stamp(DateTime.UtcNow);
			m.Lines.Add(line);
		}

		static string CardJson(StoredCard card)
		{
			JsonData wrapped = new JsonData();
			wrapped["J"] = JsonMapper.ToJson(card);
			return wrapped.ToJson();
		}

		static void AddCards(Message m, IEnumerable<StoredCard> cards)
		{
			Add(m, Line.Cards, "[" + string.Join(",", cards.Select(CardJson)) + "]");
		}

		static void AddMissionStat(Message m, StoredMissionStat stat)
		{
			Add(m, Line.MissionStat, JsonMapper.ToJson(stat));
		}

		void AddInbox(Message m, StoredProfile profile)
		{
			JsonData list = new JsonData();
			list.SetJsonType(JsonType.Array);
			foreach (StoredMessage msg in profile.Inbox) {
				JsonData item = JsonMapper.ToObject(JsonMapper.ToJson(msg));
				item["Strs"] = List((msg.Strs ?? new string[0]).Select(Encode));
				item["Criteria"] = Encode(msg.Criteria);
				list.Add(item);
			}
			Add(m, Line.Messages, list.ToJson());
		}

		// The time of something that never happened yet.
		const string NeverTime = "2000-01-01T00:00:00Z";

		static string Stamp(DateTime time)
		{
			return time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
		}

		static DateTime? ParseTime(string text)
		{
			DateTime time;
			if (!string.IsNullOrEmpty(text) && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time)) {
				return time;
			}
			return null;
		}

		// MetaUTF8String's form of player text, and back.
		static string Encode(string plain)
		{
			return plain == null ? null : Uri.EscapeDataString(plain);
		}

		static string Decode(string encoded)
		{
			return encoded == null ? null : Uri.UnescapeDataString(encoded);
		}
		#endregion

		#region Changes
		static Dictionary<string, string> CardMap(StoredProfile profile)
		{
			Dictionary<string, string> map = new Dictionary<string, string>();
			foreach (StoredCard card in profile.Cards) {
				map[card.IID] = JsonMapper.ToJson(card);
			}
			return map;
		}

		void AddChanges(Message m, StoredProfile profile, Dictionary<string, string> cardsBefore, string profileBefore, string troopsBefore)
		{
			List<StoredCard> changed = new List<StoredCard>();
			foreach (StoredCard card in profile.Cards) {
				string before;
				if (!cardsBefore.TryGetValue(card.IID, out before) || before != JsonMapper.ToJson(card)) {
					changed.Add(card);
				}
				cardsBefore.Remove(card.IID);
			}
			if (changed.Count > 0) {
				AddCards(m, changed);
			}
			foreach (string removed in cardsBefore.Keys) {
				JsonData id = new JsonData();
				id["IID"] = removed;
				Add(m, Line.RemoveCard, id.ToJson());
			}
			string profileNow = ClientProfile(profile).ToJson();
			if (profileNow != profileBefore) {
				Add(m, Line.Profile, profileNow);
			}
			string troopsNow = ClientTroops(profile);
			if (troopsNow != troopsBefore) {
				Add(m, Line.Troops, troopsNow);
			}
		}

		/// <summary>
		/// The profile as the game's Profile class reads it.
		/// </summary>
		JsonData ClientProfile(StoredProfile profile)
		{
			JsonData data = new JsonData();
			data["Name"] = Encode(profile.Name);
			data["AdminID"] = profile.AdminID;
			data["InviteID"] = profile.InviteID;
			data["CartelUID"] = profile.CartelUID;
			StoredCartel cartel = world.Cartel(profile.CartelUID);
			data["ReqCartelMsg"] = null;
			data["FirstLogin"] = profile.FirstLogin;
			data["LastHealthUpdate"] = profile.FirstLogin;
			data["Health"] = 100;
			data["FaceBookID"] = profile.FaceBookID;
			data["InviteUsed"] = profile.InviteUsed;
			data["DEPRECATED_RainDay"] = profile.RainDay;
			data["DEPRECATED_RainLastTime"] = profile.RainLastTime ?? NeverTime;
			data["InitialRewardIndex"] = profile.InitialRewardIndex;
			data["InitialRewardTime"] = profile.InitialRewardTime ?? NeverTime;
			data["ConstantRewardIndex"] = profile.ConstantRewardIndex;
			data["ConstantRewardTime"] = profile.ConstantRewardTime ?? NeverTime;
			data["ConsumedOffers"] = List(profile.ConsumedOffers);
			data["Random"] = profile.Random;
			data["PushNotifs"] = profile.PushNotifs;
			if (cartel == null) {
				data["CartelUID"] = null;
			}
			return data;
		}

		static string ClientTroops(StoredProfile profile)
		{
			JsonData data = new JsonData();
			data["Troops"] = List(profile.Troops);
			data["TroopCount"] = List(profile.TroopCount);
			data["ShieldUntil"] = profile.ShieldUntil;
			return data.ToJson();
		}
		#endregion

		#region Rules
		/// <summary>
		/// Cards whose timer has run out move on to their next level (or stay, when the definition
		/// names none), with the level-up reward added to the card's rewards.
		/// </summary>
		void Promote(StoredProfile profile)
		{
			DateTime now = DateTime.UtcNow;
			foreach (StoredCard card in profile.Cards) {
				DateTime? due = ParseTime(card.T);
				if (due == null || due.Value > now) {
					continue;
				}
				JsonData def = files.Card(card.FID);
				string next = ServerDataFiles.Str(def, "levelUpID");
				card.T = null;
				if (!string.IsNullOrEmpty(next)) {
					card.FID = next;
					AddRewards(card, ServerDataFiles.Strs(def, "levelUpReward"));
				}
			}
		}

		/// <summary>
		/// Keeps the collection cards: a collection lists the best card the player holds of each
		/// of its members (by base ID, "squadRifle_1_2" for "squadRifle"); once every member is
		/// held at a rank the collection names, that rank is earned and its reward waits on the
		/// collection card until collected.
		/// </summary>
		void UpdateCollections(StoredProfile profile)
		{
			foreach (JsonData def in files.CardsOfType("collection")) {
				List<string> best = new List<string>();
				foreach (string member in ServerDataFiles.Strs(def, "collectionIDs")) {
					StoredCard held = profile.Cards.Where(c => ServerDataFiles.Str(files.Card(c.FID), "baseID") == member)
						.OrderByDescending(c => Rank(c.FID)).FirstOrDefault();
					if (held != null) {
						best.Add(held.FID);
					}
				}
				string fid = ServerDataFiles.Str(def, "friendlyID");
				StoredCard collection = FindCard(profile, fid);
				if (best.Count == 0 || (collection != null && collection.C != null && collection.C.SequenceEqual(best))) {
					continue;
				}
				collection = collection ?? NewCard(profile, fid);
				collection.C = best.ToArray();
				if (best.Count < ServerDataFiles.Strs(def, "collectionIDs").Length) {
					continue;
				}
				int rank = best.Min(Rank);
				int[] ranks = ServerDataFiles.Ints(def, "collectionRanks");
				string[] rewards = ServerDataFiles.Strs(def, "collectionRewards");
				for (int i = 0; i < ranks.Length; i++) {
					if (ranks[i] <= rank && (collection.CR == null || !collection.CR.Contains(ranks[i]))) {
						collection.CR = (collection.CR ?? new int[0]).Concat(new[] { ranks[i] }).ToArray();
						AddRewards(collection, i < rewards.Length ? new[] { rewards[i] } : new string[0]);
					}
				}
			}
		}

		int Rank(string fid)
		{
			return ServerDataFiles.Int(files.Card(fid), "rank");
		}

		static void AddRewards(StoredCard card, string[] rewards)
		{
			if (rewards.Length > 0) {
				card.R = (card.R ?? new string[0]).Concat(rewards).ToArray();
			}
		}

		StoredCard NewCard(StoredProfile profile, string fid)
		{
			StoredCard card = new StoredCard();
			card.FID = fid;
			card.IID = world.NewID();
			profile.Cards.Add(card);
			return card;
		}

		static StoredCard FindCard(StoredProfile profile, string fid)
		{
			return profile.Cards.Find(c => c.FID == fid);
		}

		static StoredCard CardByID(StoredProfile profile, string iid)
		{
			StoredCard card = profile.Cards.Find(c => c.IID == iid);
			if (card == null) {
				throw new Refusal("Server refused:No card " + iid);
			}
			return card;
		}

		string CardType(string fid)
		{
			return ServerDataFiles.Str(files.Card(fid), "cardType");
		}

		static void Split(string entry, out string fid, out int amount)
		{
			string[] parts = entry.Split(':');
			fid = parts[0];
			amount = 1;
			if (parts.Length > 1) {
				int.TryParse(parts[1], out amount);
			}
		}

		int Commodity(StoredProfile profile, string fid)
		{
			StoredCard card = FindCard(profile, fid);
			return card != null ? card.V : 0;
		}

		void AddCommodity(StoredProfile profile, string fid, int amount)
		{
			StoredCard card = FindCard(profile, fid) ?? NewCard(profile, fid);
			card.V += amount;
		}

		/// <summary>
		/// Takes the commodity costs ("commodityGold:500"); refused when one is short. Costs that
		/// are not commodities are left to the messages that consume cards.
		/// </summary>
		void Pay(StoredProfile profile, IEnumerable<string> costs)
		{
			List<KeyValuePair<string, int>> take = new List<KeyValuePair<string, int>>();
			foreach (string cost in costs) {
				string fid;
				int amount;
				Split(cost, out fid, out amount);
				if (CardType(fid) != "commodity") {
					continue;
				}
				if (Commodity(profile, fid) < amount) {
					throw new Refusal("Server refused:Not enough " + fid);
				}
				take.Add(new KeyValuePair<string, int>(fid, amount));
			}
			foreach (KeyValuePair<string, int> cost in take) {
				AddCommodity(profile, cost.Key, -cost.Value);
			}
		}

		/// <summary>
		/// Grants rewards: a commodity adds its amount, a gacha pack one of its rewards at random,
		/// any other card that many new cards.
		/// </summary>
		void Grant(StoredProfile profile, IEnumerable<string> rewards)
		{
			foreach (string reward in rewards) {
				if (string.IsNullOrEmpty(reward)) {
					continue;
				}
				string fid;
				int amount;
				Split(reward, out fid, out amount);
				JsonData pack = files.Gacha(fid);
				if (pack != null && CardType(fid) != "commodity") {
					for (int i = 0; i < Math.Max(1, amount); i++) {
						Grant(profile, new[] { PickFrom(pack) });
					}
				} else if (CardType(fid) == "commodity") {
					AddCommodity(profile, fid, amount);
				} else if (files.Card(fid) != null) {
					for (int i = 0; i < Math.Max(1, amount); i++) {
						NewCard(profile, fid);
					}
				} else {
					System.Console.WriteLine("[GameServer] unknown reward " + reward);
				}
			}
		}

		string PickFrom(JsonData pack)
		{
			string[] rewards = ServerDataFiles.Strs(pack, "Rewards");
			return rewards.Length > 0 ? rewards[world.Random(rewards.Length)] : null;
		}

		string[] Tweak(string key)
		{
			return ServerDataFiles.Strs(files.Tweak, key);
		}

		/// <summary>
		/// The gems a value is worth by one of the tweak's tables of (value, gems) pairs, linear
		/// between them and rounded up (the last pair's gems past its end).
		/// </summary>
		int Hard(string table, double value)
		{
			int[] ranges = ServerDataFiles.Ints(files.Tweak, table);
			for (int i = 2; i + 1 < ranges.Length; i += 2) {
				if (ranges[i] > value) {
					double share = (value - ranges[i - 2]) / (ranges[i] - ranges[i - 2]);
					return (int)Math.Ceiling(ranges[i - 1] + share * (ranges[i + 1] - ranges[i - 1]));
				}
			}
			return ranges.Length > 1 ? ranges[ranges.Length - 1] : 0;
		}

		// The gems that finish that much build time now; a time under the free upgrade time is free.
		int TimeToHard(double seconds)
		{
			seconds = Math.Ceiling(seconds);
			return seconds < ServerDataFiles.Int(files.Tweak, "freeUpgradeTime") ? 0 : Hard("timeToHard", seconds);
		}

		/// <summary>
		/// One level up of a card: its level-up cost is paid, and the card moves to the next level
		/// when its timer runs out, or now when it has no build time. An immediate level-up is paid
		/// in gems alone: its build time and its gold, oil and elixir costs in gems.
		/// </summary>
		void LevelUp(StoredProfile profile, StoredCard card, bool immediate, bool payCost)
		{
			JsonData def = files.Card(card.FID);
			string next = ServerDataFiles.Str(def, "levelUpID");
			if (string.IsNullOrEmpty(next) || next == card.FID) {
				throw new Refusal("Server refused:" + card.FID + " is at its top level");
			}
			if (card.T != null) {
				throw new Refusal("Server refused:" + card.FID + " is already levelling up");
			}
			if (payCost && immediate) {
				int gems = TimeToHard(ServerDataFiles.Int(def, "levelUpTime"));
				foreach (string cost in ServerDataFiles.Strs(def, "levelUpCost")) {
					string fid;
					int amount;
					Split(cost, out fid, out amount);
					string table = fid == "commodityGold" ? "goldToHard" : fid == "commodityOil" ? "oilToHard" : fid == "commodityElixir" ? "elixirToHard" : null;
					gems += table != null ? Hard(table, amount) : 0;
				}
				Pay(profile, new[] { "commodityGem:" + gems });
			} else if (payCost) {
				Pay(profile, ServerDataFiles.Strs(def, "levelUpCost"));
			}
			int time = ServerDataFiles.Int(def, "levelUpTime");
			if (immediate || time <= 0) {
				card.FID = next;
				AddRewards(card, ServerDataFiles.Strs(def, "levelUpReward"));
			} else {
				card.T = Stamp(DateTime.UtcNow.AddSeconds(time));
			}
		}

		StoredMissionStat Stat(StoredProfile profile, string hash)
		{
			StoredMissionStat stat = profile.MissionStats.Find(s => s.Hash == hash);
			if (stat == null) {
				stat = new StoredMissionStat();
				stat.Hash = hash;
				profile.MissionStats.Add(stat);
			}
			return stat;
		}

		static int Trophies(StoredProfile profile)
		{
			StoredCard card = FindCard(profile, "commodityTrophy");
			return card != null ? card.V : 0;
		}

		/// <summary>
		/// The ID other players see for a profile (the analytics ID; the profile ID logs in).
		/// </summary>
		StoredProfile PublicProfile(string id)
		{
			return world.Data.Profiles.Find(p => p.AnalID == id || p.ProfileID == id);
		}

		/// <summary>
		/// Another player's base as MetaProfilePeek reads it; with all its cards for the preview
		/// of a profile transfer. The cards go with their fields in plain view: the transfer
		/// preview reads them as they come (RequestVerifyCode), and UnpackCards leaves such cards
		/// as they are.
		/// </summary>
		string Peek(StoredProfile profile, bool allCards = false)
		{
			StoredCartel cartel = world.Cartel(profile.CartelUID);
			JsonData data = new JsonData();
			data["Name"] = Encode(profile.Name);
			data["CartelName"] = cartel != null ? cartel.Name : null;
			data["CartelUID"] = cartel != null ? cartel.InternalID : null;
			data["Icon"] = cartel != null ? cartel.Icon : -1;
			data["WinTrophy"] = 10;
			data["LoseTrophy2"] = 5;
			data["Winnable"] = string.Empty;
			data["Troops"] = List(profile.Troops);
			data["TroopCount"] = List(profile.TroopCount);
			JsonData cards = new JsonData();
			cards.SetJsonType(JsonType.Array);
			foreach (StoredCard card in profile.Cards) {
				string type = CardType(card.FID);
				if (allCards || type == "building" || type == "placement" || type == "island" || type == "attribute" || type == "misc") {
					cards.Add(JsonMapper.ToObject(JsonMapper.ToJson(card)));
				}
			}
			data["Cards"] = cards;
			return data.ToJson();
		}
		#endregion

		#region Session and profile
		void RegisterSession()
		{
			Register("Connect", m => {
				JsonData connect = new JsonData();
				connect["ScheduleDown"] = false;
				Add(m, Line.Generic, connect.ToJson());
				AddTime(m);
			});
			Register("Time", AddTime);
			Register("DataFilesHashes", m => Generic(m, files.HashList(), null));
			Register("DataFileRequest", m => {
				string file = files.Encoded(m.Str(0));
				if (file == null) {
					throw new Refusal("Server refused:No data file " + m.Str(0));
				}
				Generic(m, new[] { m.Str(0), file }, null);
			});
			Register("CreateProfile", CreateProfile);
			Register("LogIn", m => {
				StoredProfile profile = m.Profile;
				if (profile == null || profile.Secret != m.IID(0)) {
					throw new Refusal("Server refused:Unknown profile");
				}
				LinkAccount(profile, m.Str(4), m.Str(5));
				Generic(m, new[] { world.OpenSession(profile), profile.AnalID }, new[] { 1 });
				AddTime(m);
			});
			Register("QueryGameCentre", m => {
				StoredProfile profile = m.Profile;
				string account = m.Str(0) ?? string.Empty;
				StoredProfile owner = account.Length > 0 ? world.Data.Profiles.Find(p => p.AuthID == account) : null;
				bool linked = profile.AuthID.Length > 0;
				int permutation;
				if (account.Length == 0) {
					permutation = linked ? 2 : 1;
				} else if (owner == profile) {
					permutation = 6;
				} else if (owner != null) {
					permutation = linked ? 7 : 5;
				} else if (linked) {
					permutation = 4;
				} else {
					LinkAccount(profile, account, m.Str(1));
					permutation = 3;
				}
				Generic(m, null, new[] { permutation });
			});
			Register("Profile", m => {
				Add(m, Line.Profile, ClientProfile(m.Profile).ToJson());
				AddCards(m, m.Profile.Cards);
				AddInbox(m, m.Profile);
				Add(m, Line.Troops, ClientTroops(m.Profile));
				AddBattleLog(m);
				AddTime(m);
			});
			Register("GetCards", m => AddCards(m, m.Profile.Cards));
			Register("ProfileRename", m => m.Profile.Name = Decode(m.Str(0)) ?? string.Empty);
			Register("RegisterFB", m => m.Profile.FaceBookID = m.Str(0) ?? string.Empty);
			Register("RegisterNotifications", m => m.Profile.PushNotifs = m.Int(0));
			Register("GetClientData2Q", m => Generic(m, m.Profile.ClientData.ToArray(), null));
			Register("SetClientData2Q", m => m.Profile.ClientData = new List<string>(m.Strs));
			Register("ProfilePeek", m => {
				StoredProfile other = PublicProfile(m.IID(0));
				if (other == null) {
					throw new Refusal("Server refused:No profile " + m.IID(0));
				}
				Add(m, Line.Generic, Peek(other));
			});
			Register("RedeemInvite", m => {
				StoredProfile inviter = world.Data.Profiles.Find(p => p.InviteID == m.Str(0));
				if (inviter == null || inviter == m.Profile || m.Profile.InviteUsed) {
					throw new Refusal("Server refused:Invite not valid");
				}
				m.Profile.InviteUsed = true;
				Grant(m.Profile, Tweak("rewardForRedeem"));
				Grant(inviter, Tweak("rewardForInvite"));
			});
			Register("GenerateCode", m => {
				// "SG:" marks a code the server made; the client shows the part after it and adds
				// it back to what the player types.
				m.Profile.TransferCode = "SG:" + world.NewCode(8);
				m.Profile.TransferCodeValidTill = Stamp(DateTime.UtcNow.AddDays(1));
				Add(m, Line.Generic, TransferCode(m.Profile));
			});
			Register("VerifyCode", m => Add(m, Line.Generic, Peek(TransferSource(m), true)));
			Register("TransferProfile", m => {
				// The profile of the code goes to this device's social account: the next boot, which
				// has no UID file, recovers it through CreateProfile with that account.
				StoredProfile source = TransferSource(m);
				if (string.IsNullOrEmpty(m.Str(1))) {
					throw new Refusal("GracefulFail:CODE:1");
				}
				foreach (StoredProfile p in world.Data.Profiles.Where(p => p.AuthID == m.Str(1))) {
					p.AuthID = string.Empty;
				}
				source.AuthID = m.Str(1);
				source.AuthProvider = m.Str(2) ?? string.Empty;
				string code = TransferCode(source);
				source.TransferCode = null;
				Add(m, Line.Generic, code);
			});
			Register("Log", m => { });
			Register("LogQ", m => { });
			Register("LogValue", m => { });
		}

		/// <summary>
		/// A new profile with the starting island, or, for a social account linked to a profile
		/// already, that profile (recovered on a new device).
		/// </summary>
		void CreateProfile(Message m)
		{
			string account = m.Str(4) ?? string.Empty;
			StoredProfile profile = account.Length > 0 ? world.Data.Profiles.Find(p => p.AuthID == account) : null;
			if (profile == null) {
				profile = new StoredProfile();
				profile.ProfileID = "P" + world.NewID() + world.NewCode(6);
				profile.Secret = world.NewCode(16);
				profile.AnalID = "A" + world.NewID();
				profile.InviteID = world.NewCode(6);
				profile.AdminID = world.NewCode(8);
				profile.Name = Decode(m.Str(1)) ?? string.Empty;
				profile.FirstLogin = Stamp(DateTime.UtcNow);
				profile.Random = world.Random(10000) / 100.0;
				profile.PushNotifs = (1 << 30) | (1 << 29); // notifications allowed by the player and the device
				world.Data.Profiles.Add(profile);
				StartingCards(profile);
				LinkAccount(profile, account, m.Str(5));
			}
			Generic(m, new[] { profile.ProfileID, world.OpenSession(profile), profile.Secret, profile.AnalID }, new[] { 1 });
			AddTime(m);
		}

		/// <summary>
		/// The starting profile: commodities, the hero, three squads and the tutorial barracks, the
		/// home island with its HQ, a gold mine, a vault and a turret, and two builders.
		/// </summary>
		void StartingCards(StoredProfile profile)
		{
			string now = Stamp(DateTime.UtcNow);
			foreach (string commodity in new[] { "commodityGold:2000", "commodityOil:1000", "commodityElixir:1000", "commodityGem:100", "commodityXP:0", "commodityHero:0", "commodityTrophy:0" }) {
				string fid;
				int amount;
				Split(commodity, out fid, out amount);
				NewCard(profile, fid).V = amount;
			}
			foreach (string fid in new[] { "heroCommander_1", "squadRifle_1_1", "squadHeavy_1_1", "squadSniper_1_1", "barrackTutorial_0_0", "attributeBuilders_0" }) {
				NewCard(profile, fid);
			}
			StoredCard island = NewCard(profile, "islandHome_1");
			island.X = new int[0];
			island.Y = new int[0];
			island.A = new int[0];
			foreach (string building in new[] { "buildingHQ_1:12:12", "buildingGoldMine_1:11:13", "buildingGoldStorage_1:13:12", "buildingTurret_1:12:14" }) {
				string[] parts = building.Split(':');
				StoredCard card = NewCard(profile, parts[0]);
				card.X = new[] { int.Parse(parts[1]) };
				card.Y = new[] { int.Parse(parts[2]) };
				card.A = new[] { 0 };
				card.CT = now;
			}
			UpdateCollections(profile);
		}

		void LinkAccount(StoredProfile profile, string account, string provider)
		{
			if (!string.IsNullOrEmpty(account) && profile.AuthID.Length == 0 && world.Data.Profiles.Find(p => p.AuthID == account) == null) {
				profile.AuthID = account;
				profile.AuthProvider = provider ?? string.Empty;
			}
		}

		StoredProfile TransferSource(Message m)
		{
			StoredProfile source = world.Data.Profiles.Find(p => p.TransferCode != null && p.TransferCode == m.Str(0));
			DateTime? validTill = source != null ? ParseTime(source.TransferCodeValidTill) : null;
			if (source == null || validTill == null || validTill.Value < DateTime.UtcNow) {
				throw new Refusal("GracefulFail:CODE:1");
			}
			return source;
		}

		static string TransferCode(StoredProfile profile)
		{
			JsonData code = new JsonData();
			code["Code"] = profile.TransferCode;
			code["ValidTill"] = profile.TransferCodeValidTill;
			return code.ToJson();
		}

		void AddBattleLog(Message m)
		{
			if (m.Profile.BattleLog.Count == 0) {
				Add(m, Line.BattleLog, "null");
				return;
			}
			JsonData list = new JsonData();
			list.SetJsonType(JsonType.Array);
			foreach (StoredBattle battle in m.Profile.BattleLog) {
				JsonData entry = new JsonData();
				entry["TimeStamp"] = battle.TimeStamp;
				entry["Revenged"] = battle.Revenged;
				list.Add(entry);
			}
			Add(m, Line.BattleLog, list.ToJson());
		}
		#endregion

		#region Cards
		void RegisterCards()
		{
			Register("LevelUp", m => {
				StoredCard card = CardByID(m.Profile, m.IID(0));
				// Several levels at once only when each completes at once.
				int levels = Math.Max(1, m.Ints.Length > 1 ? m.Int(1) : 1);
				LevelUp(m.Profile, card, m.Int(0) == 1, true);
				for (int i = 1; i < levels && card.T == null; i++) {
					LevelUp(m.Profile, card, m.Int(0) == 1, true);
				}
			});
			Register("LevelUpSpecific", m => {
				StoredCard card = CardByID(m.Profile, m.IID(0));
				foreach (string consumed in m.IIDs.Skip(1)) {
					m.Profile.Cards.Remove(CardByID(m.Profile, consumed));
				}
				LevelUp(m.Profile, card, m.Int(0) == 1, true);
			});
			Register("FinishLevelUp", m => {
				// The time left is paid in gems.
				StoredCard card = CardByID(m.Profile, m.IID(0));
				if (card.T != null) {
					Pay(m.Profile, new[] { "commodityGem:" + TimeToHard((ParseTime(card.T).Value - DateTime.UtcNow).TotalSeconds) });
					card.T = Stamp(DateTime.UtcNow.AddSeconds(-1));
					Promote(m.Profile);
				}
			});
			Register("MoveItems", m => {
				foreach (JsonData move in JsonMapper.ToObject(m.Str(0))) {
					StoredCard card = CardByID(m.Profile, ServerDataFiles.Str(move, "internalID"));
					int[] xya = ServerDataFiles.Ints(move, "XYAs");
					card.X = new[] { xya[0] };
					card.Y = new[] { xya[1] };
					card.A = new[] { xya.Length > 2 ? xya[2] : 0 };
				}
			});
			Register("SellCards", m => {
				foreach (string iid in m.IIDs) {
					StoredCard card = CardByID(m.Profile, iid);
					JsonData def = files.Card(card.FID);
					m.Profile.Cards.Remove(card);
					Grant(m.Profile, ServerDataFiles.Strs(def, "sellReward").Concat(ServerDataFiles.Strs(def, "removeReward")));
				}
			});
			Register("CollectRewards", m => {
				foreach (string iid in m.IIDs) {
					StoredCard card = CardByID(m.Profile, iid);
					string[] rewards = card.R ?? new string[0];
					card.R = null;
					Grant(m.Profile, rewards);
				}
			});
			Register("Prestige", m => {
				StoredCard card = CardByID(m.Profile, m.IID(0));
				JsonData def = files.Card(card.FID);
				Pay(m.Profile, ServerDataFiles.Strs(def, "prestigeCost"));
				string prestige = ServerDataFiles.Str(def, "prestigeID");
				if (!string.IsNullOrEmpty(prestige)) {
					card.FID = prestige;
				}
				card.P++;
			});
			Register("BuffSpin", m => {
				StoredCard card = CardByID(m.Profile, m.IID(0));
				JsonData baseDef = files.Card(ServerDataFiles.Str(files.Card(card.FID), "baseID"));
				int buffs = ServerDataFiles.Strs(baseDef, "validBuffs").Length;
				Pay(m.Profile, Tweak("squadGeneralSpinBuffCost"));
				card.U = buffs > 0 ? new[] { world.Random(buffs) } : new int[0];
				card.S++;
			});
			Register("SpinBuildBuff", m => {
				StoredCard card = CardByID(m.Profile, m.IID(0));
				JsonData def = files.Card(card.FID);
				JsonData baseDef = files.Card(ServerDataFiles.Str(def, "baseID")) ?? def;
				int boosts = ServerDataFiles.Strs(baseDef, "availableBoosts").Length;
				Pay(m.Profile, ServerDataFiles.Strs(baseDef, "boostShuffleCost"));
				card.U = boosts > 0 ? new[] { world.Random(boosts) } : new int[0];
				card.S++;
			});
			Register("Overload", m => {
				StoredCard card = CardByID(m.Profile, m.IID(0));
				JsonData def = files.Card(card.FID);
				JsonData baseDef = files.Card(ServerDataFiles.Str(def, "baseID")) ?? def;
				Pay(m.Profile, ServerDataFiles.Strs(baseDef, "overloadCost"));
				card.E = Stamp(DateTime.UtcNow.AddSeconds(ServerDataFiles.Int(files.Tweak, "buildingOverloadTime")));
			});
			Register("UseBarracks", m => {
				StoredCard card = CardByID(m.Profile, m.IID(0));
				card.TS = new[] { Stamp(DateTime.UtcNow.AddSeconds(ServerDataFiles.Int(files.Card(card.FID), "coolDownTime"))) };
			});
			Register("CoolBarracks", m => {
				// The cool-down left is paid in gems (no free time here).
				StoredCard card = CardByID(m.Profile, m.IID(0));
				DateTime? cool = card.TS != null && card.TS.Length > 0 ? ParseTime(card.TS[0]) : null;
				if (cool != null && cool.Value > DateTime.UtcNow) {
					Pay(m.Profile, new[] { "commodityGem:" + Hard("coolTimeToHard", Math.Ceiling((cool.Value - DateTime.UtcNow).TotalSeconds)) });
				}
				card.TS = null;
			});
			Register("GoldBarracks", m => {
				StoredCard card = CardByID(m.Profile, m.IID(0));
				int gold = card.U != null && card.U.Length > 0 ? card.U[0] : 0;
				string[] costs = ServerDataFiles.Strs(files.Card(card.FID), "goldSquareCosts");
				if (gold >= costs.Length) {
					throw new Refusal("Server refused:No more gold squares");
				}
				Pay(m.Profile, new[] { costs[gold] });
				card.U = new[] { gold + 1 };
			});
			Register("PickSquad", m => {
				if (CardType(m.Str(0)) != "squad") {
					throw new Refusal("Server refused:Not a squad " + m.Str(0));
				}
				NewCard(m.Profile, m.Str(0));
			});
			Register("StartBuilding", m => {
				// Starts the next level of a card: a building placed at (column, row, angle), or
				// with no place (-1, or 0 for research) the player's card of that name, else a new
				// one. A name without its level ("buildingGoldMine") stands for its level 0; a card
				// with no next level (a consumable) is bought again for its costs.
				string fid = m.Str(0) ?? string.Empty;
				bool placed = m.Int(0) > 0 || m.Int(1) > 0;
				StoredCard card = placed ? null : m.Profile.Cards.Find(c => c.FID == fid || c.FID.StartsWith(fid + "_"));
				if (card != null) {
					fid = card.FID;
				} else if (files.Card(fid + "_0") != null && string.IsNullOrEmpty(ServerDataFiles.Str(files.Card(fid), "levelUpID"))) {
					fid += "_0";
				}
				JsonData def = files.Card(fid);
				if (def == null) {
					throw new Refusal("Server refused:No card " + m.Str(0));
				}
				if (string.IsNullOrEmpty(ServerDataFiles.Str(def, "levelUpID"))) {
					Pay(m.Profile, ServerDataFiles.Strs(def, "costs"));
					NewCard(m.Profile, fid);
					return;
				}
				if (card == null) {
					card = NewCard(m.Profile, fid);
					if (placed) {
						card.X = new[] { m.Int(0) };
						card.Y = new[] { m.Int(1) };
						card.A = new[] { m.Int(2) };
					}
					card.CT = Stamp(DateTime.UtcNow);
				}
				LevelUp(m.Profile, card, false, true);
			});
			Register("CollectCommodity", m => {
				DateTime now = DateTime.UtcNow;
				foreach (string iid in m.IIDs) {
					StoredCard card = CardByID(m.Profile, iid);
					JsonData def = files.Card(card.FID);
					string produce = ServerDataFiles.Str(def, "produceFID");
					DateTime? since = ParseTime(card.CT);
					if (string.IsNullOrEmpty(produce) || since == null) {
						continue;
					}
					double made = (now - since.Value).TotalDays * ServerDataFiles.Int(def, "produceRate") + card.VS;
					int amount = (int)Math.Max(0, Math.Min(made, ServerDataFiles.Int(def, "produceCap")));
					AddCommodity(m.Profile, produce, amount);
					card.CT = Stamp(now);
					card.VS = 0;
				}
			});
			Register("MoveLand", m => {
				StoredCard island = m.Profile.Cards.Find(c => CardType(c.FID) == "island");
				List<int> x = new List<int>(island.X ?? new int[0]), y = new List<int>(island.Y ?? new int[0]), a = new List<int>(island.A ?? new int[0]);
				for (int i = 0; i + 2 < m.Ints.Length; i += 3) {
					int at = Enumerable.Range(0, x.Count).FirstOrDefault(j => x[j] == m.Ints[i] && y[j] == m.Ints[i + 1], -1);
					if (at < 0) {
						x.Add(m.Ints[i]);
						y.Add(m.Ints[i + 1]);
						a.Add(m.Ints[i + 2]);
					} else {
						a[at] = m.Ints[i + 2];
					}
				}
				island.X = x.ToArray();
				island.Y = y.ToArray();
				island.A = a.ToArray();
			});
			Register("MovePaths", m => {
				// Each path is its ID, its length and that many (row, column) pairs; stored as the
				// card's X and Y the way MetaCard.PierPath decodes them.
				StoredCard paths = FindCard(m.Profile, "miscIslandPath") ?? NewCard(m.Profile, "miscIslandPath");
				List<int> x = new List<int>(), y = new List<int>();
				for (int i = 0; i + 1 < m.Ints.Length;) {
					int count = m.Ints[i + 1];
					x.Add(m.Ints[i]);
					y.Add(count);
					for (int j = 0; j < count; j++) {
						x.Add(m.Ints[i + 2 + 2 * j]);
						y.Add(m.Ints[i + 3 + 2 * j]);
					}
					i += 2 + 2 * count;
				}
				paths.X = x.ToArray();
				paths.Y = y.ToArray();
			});
			Register("UncoverArch", m => {
				StoredCard uncover = FindCard(m.Profile, "miscArchUncover") ?? NewCard(m.Profile, "miscArchUncover");
				List<int> x = new List<int>(uncover.X ?? new int[0]), y = new List<int>(uncover.Y ?? new int[0]);
				int[] size = ServerDataFiles.Ints(files.ArchipelagoCosts, "hexGridSize");
				int[] costs = ServerDataFiles.Ints(files.ArchipelagoCosts, "hexGridDef");
				for (int i = 0; i + 1 < m.Ints.Length; i += 2) {
					int cell = m.Ints[i + 1] * size[1] + m.Ints[i];
					Pay(m.Profile, new[] { "commodityGold:" + (cell < costs.Length ? costs[cell] : 0) });
					x.Add(m.Ints[i]);
					y.Add(m.Ints[i + 1]);
				}
				uncover.X = x.ToArray();
				uncover.Y = y.ToArray();
			});
			Register("AssignConsumable2", m => CardByID(m.Profile, m.IID(0)).AF = m.Strs);
			Register("AssignIIDs", m => {
				StoredCard card = CardByID(m.Profile, m.IID(0));
				card.AI = m.IIDs.Skip(1).ToArray();
				foreach (string iid in card.AI) {
					CardByID(m.Profile, iid);
				}
			});
			Register("SellTree", m => {
				// Gives back the skill tree: its attribute cards go, for the reclaim cost.
				Pay(m.Profile, Tweak("skillTreeReclaimCost"));
				foreach (JsonData item in files.AttributeLayout) {
					if (ServerDataFiles.Int(item, "tree") == m.Int(0)) {
						string prefix = ServerDataFiles.Str(item, "friendlyID") + "_";
						m.Profile.Cards.RemoveAll(c => c.FID.StartsWith(prefix));
					}
				}
			});
			Register("PurchaseItem", m => {
				JsonData item = files.Purchase(m.Str(0));
				string[] costs = ServerDataFiles.Strs(item, "costs");
				if (item == null || costs.Any(c => c.StartsWith("commodityCash"))) {
					// Items for real money are bought through the store, which answers unpaid.
					throw new Refusal("Server refused:Not for sale " + m.Str(0));
				}
				Pay(m.Profile, costs);
				Grant(m.Profile, ServerDataFiles.Strs(item, "items"));
			});
			Register("PurchasePreValidate", m => { });
			foreach (string store in new[] { "PurchaseValidateApple", "PurchaseValidateApple3", "PurchaseValidateGoogle", "PurchaseValidateAmazon" }) {
				// No store can confirm a receipt here: the stand-in billing never sells.
				Register(store, m => { throw new Refusal("AppStoreError:Receipt not verified"); });
			}
		}
		#endregion

		#region Missions and PvP
		void RegisterMissions()
		{
			Register("AllMissionDataQ", m => {
				foreach (StoredMissionStat stat in m.Profile.MissionStats) {
					AddMissionStat(m, stat);
				}
			});
			Register("MissionDataQ", m => {
				foreach (StoredMissionStat stat in m.Profile.MissionStats.Where(s => m.Strs.Contains(s.Hash))) {
					AddMissionStat(m, stat);
				}
			});
			Register("StartMission", m => {
				List<JsonData> stages = files.Mission(m.Str(0));
				if (stages == null || stages.Count == 0) {
					throw new Refusal("Server refused:No mission " + m.Str(0));
				}
				StoredMissionStat stat = Stat(m.Profile, m.Str(0));
				JsonData stage = stages[Math.Min(stat.Stage, stages.Count - 1)];
				int playLimit = ServerDataFiles.Int(stage, "playLimit");
				if (playLimit != -1 && stat.Played >= playLimit) {
					if (ServerDataFiles.Strs(stage, "replayCost").Length == 0) {
						throw new Refusal("Server refused:No plays left");
					}
					Pay(m.Profile, ServerDataFiles.Strs(stage, "replayCost"));
				} else {
					Pay(m.Profile, ServerDataFiles.Strs(stage, "playCost"));
				}
				stat.Played++;
				Add(m, Line.Generic, "{}");
				AddMissionStat(m, stat);
			});
			Register("EndMission3", m => {
				JsonData end = JsonMapper.ToObject(m.Str(0));
				string hash = ServerDataFiles.Str(end, "Hash");
				List<JsonData> stages = files.Mission(hash);
				if (stages == null || stages.Count == 0) {
					throw new Refusal("Server refused:No mission " + hash);
				}
				StoredMissionStat stat = Stat(m.Profile, hash);
				if (end.ContainsKey("Won") && end["Won"].IsBoolean && (bool)end["Won"]) {
					JsonData stage = stages[Math.Min(stat.Stage, stages.Count - 1)];
					Grant(m.Profile, ServerDataFiles.Strs(stage, "winReward").Concat(ServerDataFiles.Strs(stage, "winResources")));
					stat.Won++;
					stat.TotalWon++;
					stat.Stage = Math.Min(stat.Stage + 1, stages.Count);
				}
				AddMissionStat(m, stat);
			});
			Register("CartelMDQ", m => {
				// The mission's stats of the named cartel members.
				JsonData list = new JsonData();
				list.SetJsonType(JsonType.Array);
				foreach (string id in m.IIDs) {
					StoredProfile member = PublicProfile(id);
					StoredMissionStat stat = member != null ? member.MissionStats.Find(s => s.Hash == m.Str(0)) : null;
					if (stat != null) {
						list.Add(JsonMapper.ToObject(JsonMapper.ToJson(stat)));
					}
				}
				Add(m, Line.Generic, list.ToJson());
			});
			Register("PvPHeartBeat", m => { });
			Register("PvPGetTroopData", m => Add(m, Line.Troops, ClientTroops(m.Profile)));
			Register("PvPFindEnemy", m => {
				// Another player's base (one with buildings, not under a shield), or none.
				List<StoredProfile> enemies = world.Data.Profiles.Where(p => p != m.Profile && !Shielded(p) && p.Cards.Any(c => CardType(c.FID) == "building")).ToList();
				if (enemies.Count == 0) {
					throw new Refusal("GracefulFail:NOENEMY:1");
				}
				StoredProfile enemy = enemies[world.Random(enemies.Count)];
				m.Profile.PvPTarget = enemy.ProfileID;
				Add(m, Line.Generic, Peek(enemy));
			});
			Register("DebugPvPGetEnemy", m => {
				StoredProfile enemy = world.Data.Profiles.Find(p => p.AdminID == m.Str(0));
				if (enemy == null) {
					throw new Refusal("GracefulFail:NOENEMY:1");
				}
				m.Profile.PvPTarget = enemy.ProfileID;
				Add(m, Line.Generic, Peek(enemy));
			});
			Register("PvPRevengeEnemy", m => {
				StoredBattle battle = m.Profile.BattleLog.Find(b => b.TimeStamp == m.Str(0));
				StoredProfile enemy = battle != null ? world.Profile(battle.AttackerID) : null;
				if (enemy == null) {
					throw new Refusal("GracefulFail:NOENEMY:1");
				}
				battle.Revenged = true;
				m.Profile.PvPTarget = enemy.ProfileID;
				Add(m, Line.Generic, Peek(enemy));
			});
			Register("PvPAttackStart", m => {
				if (world.Profile(m.Profile.PvPTarget) == null) {
					throw new Refusal("Server refused:No enemy chosen");
				}
			});
			Register("PvPAttackEnd2", m => {
				// A win takes the PvP mission's reward and adds the day's stars; the defender's
				// battle log gets the attack.
				JsonData end = JsonMapper.ToObject(m.Str(0));
				StoredProfile enemy = world.Profile(m.Profile.PvPTarget);
				if (enemy == null) {
					throw new Refusal("Server refused:No enemy chosen");
				}
				bool won = end.ContainsKey("Won") && end["Won"].IsBoolean && (bool)end["Won"];
				if (won) {
					List<JsonData> stages = files.Mission(ServerDataFiles.Str(files.Tweak, "missionUID_pvpEnemy"));
					if (stages != null && stages.Count > 0) {
						Grant(m.Profile, ServerDataFiles.Strs(stages[0], "winReward"));
					}
				}
				AddStars(m.Profile, ServerDataFiles.Int(end, "Stars"));
				StoredBattle battle = new StoredBattle();
				battle.TimeStamp = Stamp(DateTime.UtcNow);
				battle.AttackerID = m.Profile.ProfileID;
				enemy.BattleLog.Add(battle);
				m.Profile.PvPTarget = null;
				Add(m, Line.Generic, "{}");
			});
		}

		static bool Shielded(StoredProfile profile)
		{
			DateTime? until = ParseTime(profile.ShieldUntil);
			return until != null && until.Value > DateTime.UtcNow;
		}

		// The day's stars, counted in halves on commodityStar's event value for that day.
		void AddStars(StoredProfile profile, int stars)
		{
			string today = Stamp(DateTime.UtcNow.Date);
			StoredCard card = FindCard(profile, "commodityStar") ?? NewCard(profile, "commodityStar");
			if (card.E != today) {
				card.E = today;
				card.EV = 0;
			}
			card.EV += 2 * Math.Max(0, stars);
		}
		#endregion

		#region Inbox, cartels, chat and leaderboards
		void RegisterSocial()
		{
			Register("PostBox", m => AddInbox(m, m.Profile));
			Register("GlobalPostBoxQ", m => { });
			Register("PostBoxNumQ", m => Generic(m, null, new[] { m.Profile.Inbox.Count(msg => msg.OpenedDate == null) }));
			Register("ReadPost", m => {
				foreach (StoredMessage msg in Inbox(m)) {
					msg.OpenedDate = Stamp(DateTime.UtcNow);
				}
			});
			Register("DismissPost", m => {
				foreach (StoredMessage msg in Inbox(m)) {
					m.Profile.Inbox.Remove(msg);
				}
			});
			Register("ActionPost", m => {
				// A card message grants its card (Strs[2], or Strs[0] for a cartel gift), then goes.
				foreach (StoredMessage msg in Inbox(m)) {
					int index = msg.MsgType == 2 ? 0 : 2;
					if (msg.MsgType != 0 && msg.Strs != null && msg.Strs.Length > index) {
						Grant(m.Profile, new[] { msg.Strs[index] });
					}
					m.Profile.Inbox.Remove(msg);
				}
			});

			Register("CreateCartel2", m => {
				if (world.Cartel(m.Profile.CartelUID) != null) {
					throw new Refusal("Server refused:Already in a cartel");
				}
				Pay(m.Profile, new[] { ServerDataFiles.Str(files.Tweak, "cartelCostToCreate2") ?? string.Empty });
				StoredCartel cartel = new StoredCartel();
				cartel.InternalID = "C" + world.NewID();
				cartel.Name = m.Str(0);
				cartel.Motto = m.Str(1);
				cartel.Icon = m.Int(0);
				cartel.Access = m.Int(1);
				cartel.MinTrophies = m.Int(2);
				world.Data.Cartels.Add(cartel);
				Join(cartel, m.Profile, 4);
				AddCartel(m, cartel);
			});
			Register("ChangeCartelDetails2", m => {
				StoredCartel cartel = OwnCartel(m, 3);
				cartel.Motto = m.Str(0);
				cartel.Icon = m.Int(0);
				cartel.Access = m.Int(1);
				cartel.MinTrophies = m.Int(2);
				AddCartel(m, cartel);
			});
			Register("RandomCartels", m => AddOverview(m, world.Data.Cartels.Take(Math.Max(1, m.Int(0)))));
			Register("CartelSearch2", m => {
				string name = (Decode(m.Str(0)) ?? string.Empty).ToLowerInvariant();
				AddOverview(m, world.Data.Cartels.Where(c => (Decode(c.Name) ?? string.Empty).ToLowerInvariant().Contains(name)).Take(Math.Max(1, m.Int(0))));
			});
			Register("CartelDataQ", m => AddCartel(m, CartelByID(m.IID(0))));
			Register("CartelMembers", m => AddMembers(m, CartelByID(m.IID(0))));
			Register("JoinCartel", m => {
				StoredCartel cartel = CartelByID(m.IID(0));
				if (world.Cartel(m.Profile.CartelUID) != null) {
					throw new Refusal("Server refused:Already in a cartel");
				}
				bool invited = cartel.Invited.Contains(m.Profile.ProfileID);
				if (!invited && (cartel.Access != 0 || Trophies(m.Profile) < cartel.MinTrophies)) {
					throw new Refusal("Server refused:Cartel closed");
				}
				Join(cartel, m.Profile, 2);
				AddCartel(m, cartel);
			});
			Register("CartelChatRequestJoin", m => {
				StoredCartel cartel = CartelByID(m.IID(0));
				cartel.JoinRequests.Remove(m.Profile.ProfileID);
				cartel.JoinRequests.Add(m.Profile.ProfileID);
				cartel.Chat.Add(NewChat(m.Profile, new[] { m.Str(0) }));
			});
			Register("CartelActionRequest", m => {
				// Accepts or declines a join request; the ID is the asking player's.
				StoredCartel cartel = OwnCartel(m, 3);
				StoredProfile asking = PublicProfile(m.IID(0));
				if (asking == null || !cartel.JoinRequests.Remove(asking.ProfileID)) {
					throw new Refusal("Server refused:No such request");
				}
				if (m.Int(0) == 1 && world.Cartel(asking.CartelUID) == null) {
					Join(cartel, asking, 2);
				}
				AddMembers(m, cartel);
			});
			Register("LeaveCartel", m => {
				StoredCartel cartel = OwnCartel(m, 0);
				Leave(cartel, m.Profile);
			});
			Register("ChangeCartelMemberRank", m => {
				StoredCartel cartel = OwnCartel(m, 3);
				StoredCartelMember member = cartel.Members.Find(x => x.InternalID == m.IID(0) || PublicID(x.ProfileID) == m.IID(0));
				if (member == null) {
					throw new Refusal("Server refused:No such member");
				}
				if (m.Int(0) <= 1) {
					Leave(cartel, world.Profile(member.ProfileID));
				} else {
					member.Rank = m.Int(0);
				}
				AddMembers(m, cartel);
			});
			Register("CartelInviteMember", m => {
				StoredCartel cartel = OwnCartel(m, 3);
				StoredProfile invited = PublicProfile(m.IID(0));
				if (invited == null) {
					throw new Refusal("Server refused:No profile " + m.IID(0));
				}
				cartel.Invited.Add(invited.ProfileID);
				StoredMessage msg = new StoredMessage();
				msg.InternalID = "M" + world.NewID();
				msg.MsgType = 0;
				msg.Strs = new[] { Decode(cartel.Name), Decode(m.Str(0)), cartel.InternalID };
				msg.TimeStamp = Stamp(DateTime.UtcNow);
				invited.Inbox.Add(msg);
			});
			Register("CartelRequestTroops", m => OwnCartel(m, 0).Chat.Add(NewChat(m.Profile, new[] { m.Str(0) })));
			Register("CartelDonateTroops", m => {
				// The troops go to the member who asked (named by member, profile or chat entry).
				StoredCartel cartel = OwnCartel(m, 0);
				StoredChat ask = cartel.Chat.Find(c => c.InternalID == m.IID(0));
				StoredCartelMember member = cartel.Members.Find(x => x.InternalID == m.IID(0) || PublicID(x.ProfileID) == m.IID(0) || (ask != null && x.ProfileID == ask.ProfileID));
				StoredProfile receiver = member != null ? world.Profile(member.ProfileID) : null;
				if (receiver == null) {
					throw new Refusal("Server refused:No such member");
				}
				foreach (string troop in m.Strs) {
					int at = receiver.Troops.IndexOf(troop);
					if (at < 0) {
						receiver.Troops.Add(troop);
						receiver.TroopCount.Add(1);
					} else {
						receiver.TroopCount[at]++;
					}
				}
				Grant(m.Profile, Tweak("donateTroopRewards"));
			});
			Register("CartelMotdPut", m => OwnCartel(m, 3).Motd = Decode(m.Str(0)));
			Register("CartelChatPut2", m => OwnCartel(m, 0).Chat.Add(NewChat(m.Profile, m.Strs.Select(Decode).ToArray())));
			Register("CartelChatGetAllQ", m => Add(m, Line.Generic, ChatAll(OwnCartel(m, 0).Chat, m.Str(0), m.Int(0))));
			Register("CartelChatGetItems", m => {
				StoredCartel cartel = OwnCartel(m, 0);
				Add(m, Line.ChatMessages, ChatList(cartel.Chat.Where(c => m.IIDs.Contains(c.InternalID))).ToJson());
			});
			Register("CartelMemberQ", AddOwnMember);
			Register("CartelMemberUpdate", m => {
				StoredCartel cartel = world.Cartel(m.Profile.CartelUID);
				StoredCartelMember member = cartel != null ? cartel.Members.Find(x => x.ProfileID == m.Profile.ProfileID) : null;
				if (member != null) {
					member.LastActive = Stamp(DateTime.UtcNow);
				}
				AddOwnMember(m);
			});

			Register("ChatFindChatRoom", m => Generic(m, new[] { "global" }, null));
			Register("ChatPut2", m => world.Room(m.IID(0) ?? "global", true).Chat.Add(NewChat(m.Profile, m.Strs.Select(Decode).ToArray())));
			Register("ChatGetAllQ", m => {
				StoredRoom room = world.Room(m.IID(0) ?? "global", true);
				Add(m, Line.Generic, ChatAll(room.Chat, m.Str(0), m.Int(0)));
			});
			Register("PrivateChatInviteFriend", m => {
				StoredProfile friend = PublicProfile(m.IID(0));
				if (friend == null) {
					throw new Refusal("Server refused:No profile " + m.IID(0));
				}
				Befriend(m.Profile, friend);
			});
			Register("PrivateChatPutMessage", m => {
				StoredProfile friend = PublicProfile(m.IID(0));
				if (friend == null) {
					throw new Refusal("Server refused:No profile " + m.IID(0));
				}
				Befriend(m.Profile, friend);
				world.Room(PrivateRoom(m.Profile, friend), true).Chat.Add(NewChat(m.Profile, m.Strs.Select(Decode).ToArray()));
			});
			Register("PrivateChatGetMessagesQ", m => {
				List<StoredChat> chat = new List<StoredChat>();
				foreach (string friend in m.Profile.Friends) {
					StoredRoom room = world.Room(PrivateRoom(m.Profile, world.Profile(friend)), false);
					if (room != null) {
						chat.AddRange(room.Chat);
					}
				}
				Add(m, Line.Generic, ChatAll(chat.OrderBy(c => long.Parse(c.InternalID.Substring(1))).ToList(), m.Str(0), m.Int(0)));
			});
			Register("PrivateChatGetAllFriendsQ", m => Add(m, Line.Generic, Friends(m.Profile.Friends)));
			Register("PrivateChatGetFriendsQ", m => Add(m, Line.Generic, Friends(m.Profile.Friends.Where(f => m.IIDs.Contains(PublicID(f))))));

			Register("PLBQ", m => Add(m, Line.Generic, PersonalBoard(m.Profile)));
			Register("PersonalLeagueQ", m => Add(m, Line.Generic, PersonalBoard(m.Profile)));
			Register("CLBQ", m => {
				List<StoredCartel> ranked = world.Data.Cartels.OrderByDescending(CartelTrophies).ToList();
				JsonData board = new JsonData();
				JsonData top = new JsonData();
				top.SetJsonType(JsonType.Array);
				foreach (StoredCartel cartel in ranked) {
					JsonData slot = new JsonData();
					slot["CartelID"] = cartel.InternalID;
					slot["CartelName"] = cartel.Name;
					slot["CartelIcon"] = cartel.Icon;
					slot["NumMembers"] = cartel.Members.Count;
					slot["Trophies"] = CartelTrophies(cartel);
					slot["XP"] = 0;
					top.Add(slot);
				}
				board["TopN"] = top;
				board["AroundUs"] = top;
				board["OurPosition"] = ranked.FindIndex(c => c.InternalID == m.Profile.CartelUID);
				Add(m, Line.Generic, board.ToJson());
			});
		}

		IEnumerable<StoredMessage> Inbox(Message m)
		{
			List<StoredMessage> list = m.Profile.Inbox.Where(msg => m.IIDs.Contains(msg.InternalID)).ToList();
			if (list.Count != m.IIDs.Distinct().Count()) {
				throw new Refusal("Server refused:No such message");
			}
			return list;
		}

		string PublicID(string profileID)
		{
			StoredProfile profile = world.Profile(profileID);
			return profile != null ? profile.AnalID : profileID;
		}

		StoredCartel CartelByID(string id)
		{
			StoredCartel cartel = world.Cartel(id);
			if (cartel == null) {
				throw new Refusal("Server refused:No cartel " + id);
			}
			return cartel;
		}

		/// <summary>
		/// The player's cartel, where the player's rank is at least minRank; refused otherwise.
		/// </summary>
		StoredCartel OwnCartel(Message m, int minRank)
		{
			StoredCartel cartel = world.Cartel(m.Profile.CartelUID);
			StoredCartelMember member = cartel != null ? cartel.Members.Find(x => x.ProfileID == m.Profile.ProfileID) : null;
			if (member == null) {
				throw new Refusal("Server refused:Not in a cartel");
			}
			if (member.Rank < minRank) {
				throw new Refusal("Server refused:Rank too low");
			}
			return cartel;
		}

		void Join(StoredCartel cartel, StoredProfile profile, int rank)
		{
			StoredCartelMember member = new StoredCartelMember();
			member.InternalID = "CM" + world.NewID();
			member.ProfileID = profile.ProfileID;
			member.Rank = rank;
			member.LastActive = Stamp(DateTime.UtcNow);
			cartel.Members.Add(member);
			cartel.Invited.Remove(profile.ProfileID);
			profile.CartelUID = cartel.InternalID;
		}

		void Leave(StoredCartel cartel, StoredProfile profile)
		{
			cartel.Members.RemoveAll(x => x.ProfileID == profile.ProfileID);
			profile.CartelUID = null;
			if (cartel.Members.Count == 0) {
				world.Data.Cartels.Remove(cartel);
			} else if (!cartel.Members.Any(x => x.Rank == 4)) {
				cartel.Members[0].Rank = 4;
			}
		}

		int CartelTrophies(StoredCartel cartel)
		{
			return cartel.Members.Select(x => world.Profile(x.ProfileID)).Where(p => p != null).Sum(Trophies);
		}

		JsonData ClientCartel(StoredCartel cartel)
		{
			JsonData data = new JsonData();
			data["InternalID"] = cartel.InternalID;
			data["Name"] = cartel.Name;
			data["Motto"] = cartel.Motto;
			data["Icon"] = cartel.Icon;
			data["Access"] = cartel.Access;
			data["MinTrophies"] = cartel.MinTrophies;
			data["NumMembers"] = cartel.Members.Count;
			data["Trophies"] = CartelTrophies(cartel);
			data["MaxVIPToken"] = 0;
			data["HaloCartel"] = null;
			return data;
		}

		void AddCartel(Message m, StoredCartel cartel)
		{
			JsonData line = NewLine(Line.Cartel);
			line["CartelData"] = ClientCartel(cartel);
			m.Lines.Add(line);
		}

		void AddOverview(Message m, IEnumerable<StoredCartel> cartels)
		{
			JsonData list = new JsonData();
			list.SetJsonType(JsonType.Array);
			foreach (StoredCartel cartel in cartels) {
				list.Add(ClientCartel(cartel));
			}
			JsonData line = NewLine(Line.CartelOverview);
			line["Cartels"] = list;
			m.Lines.Add(line);
		}

		JsonData ClientMember(StoredCartelMember member)
		{
			StoredProfile profile = world.Profile(member.ProfileID);
			JsonData data = new JsonData();
			data["InternalID"] = member.InternalID;
			data["ProfileID"] = PublicID(member.ProfileID);
			data["Name"] = Encode(profile != null ? profile.Name : string.Empty);
			data["Rank"] = member.Rank;
			data["XP"] = profile != null ? Commodity(profile, "commodityXP") : 0;
			data["League"] = 0;
			data["Trophies"] = profile != null ? Trophies(profile) : 0;
			data["VIPTokens"] = 0;
			data["FaceBookID"] = profile != null ? profile.FaceBookID : string.Empty;
			data["LastActive"] = member.LastActive;
			return data;
		}

		void AddMembers(Message m, StoredCartel cartel)
		{
			JsonData list = new JsonData();
			list.SetJsonType(JsonType.Array);
			foreach (StoredCartelMember member in cartel.Members) {
				list.Add(ClientMember(member));
			}
			JsonData line = NewLine(Line.CartelMembers);
			line["Members"] = list;
			m.Lines.Add(line);
		}

		void AddOwnMember(Message m)
		{
			StoredCartel cartel = world.Cartel(m.Profile.CartelUID);
			StoredCartelMember member = cartel != null ? cartel.Members.Find(x => x.ProfileID == m.Profile.ProfileID) : null;
			if (member != null) {
				Add(m, Line.Generic, ClientMember(member).ToJson());
			}
		}

		StoredChat NewChat(StoredProfile profile, string[] strs)
		{
			StoredChat chat = new StoredChat();
			chat.InternalID = "M" + world.NewID();
			chat.TimeStamp = Stamp(DateTime.UtcNow);
			chat.ProfileID = profile.ProfileID;
			chat.Name = profile.Name;
			chat.Strs = strs;
			return chat;
		}

		JsonData ChatList(IEnumerable<StoredChat> chat)
		{
			JsonData list = new JsonData();
			list.SetJsonType(JsonType.Array);
			foreach (StoredChat entry in chat) {
				JsonData item = new JsonData();
				item["InternalID"] = entry.InternalID;
				item["TimeStamp"] = entry.TimeStamp;
				item["ProfileID"] = PublicID(entry.ProfileID);
				item["Name"] = Encode(entry.Name);
				item["Strs"] = List((entry.Strs ?? new string[0]).Select(Encode));
				list.Add(item);
			}
			return list;
		}

		/// <summary>
		/// The last count entries of a chat as MetaChatMessageAll reads them; the hash is the ID of
		/// the last entry, and New holds the entries after the client's hash.
		/// </summary>
		string ChatAll(List<StoredChat> chat, string clientHash, int count)
		{
			List<StoredChat> last = chat.Skip(Math.Max(0, chat.Count - (count > 0 ? count : chat.Count))).ToList();
			int seen = chat.FindIndex(c => c.InternalID == clientHash);
			JsonData all = new JsonData();
			all["Hash"] = chat.Count > 0 ? chat[chat.Count - 1].InternalID : string.Empty;
			all["All"] = ChatList(last);
			all["Del"] = ChatList(new StoredChat[0]);
			all["Mod"] = ChatList(new StoredChat[0]);
			all["New"] = ChatList(seen >= 0 ? chat.Skip(seen + 1) : last);
			return all.ToJson();
		}

		static string PrivateRoom(StoredProfile a, StoredProfile b)
		{
			return string.CompareOrdinal(a.ProfileID, b.ProfileID) < 0 ? a.ProfileID + "|" + b.ProfileID : b.ProfileID + "|" + a.ProfileID;
		}

		static void Befriend(StoredProfile a, StoredProfile b)
		{
			if (!a.Friends.Contains(b.ProfileID)) {
				a.Friends.Add(b.ProfileID);
			}
			if (!b.Friends.Contains(a.ProfileID)) {
				b.Friends.Add(a.ProfileID);
			}
		}

		string Friends(IEnumerable<string> friends)
		{
			JsonData list = new JsonData();
			list.SetJsonType(JsonType.Array);
			foreach (string friend in friends) {
				JsonData item = new JsonData();
				item["ProfileID"] = PublicID(friend);
				list.Add(item);
			}
			return list.ToJson();
		}

		/// <summary>
		/// Every player ranked by trophies, as MetaPersonalLB reads it.
		/// </summary>
		string PersonalBoard(StoredProfile self)
		{
			List<StoredProfile> ranked = world.Data.Profiles.OrderByDescending(Trophies).ToList();
			JsonData top = new JsonData();
			top.SetJsonType(JsonType.Array);
			foreach (StoredProfile profile in ranked) {
				StoredCartel cartel = world.Cartel(profile.CartelUID);
				JsonData slot = new JsonData();
				slot["ProfileID"] = profile.AnalID;
				slot["Name"] = Encode(profile.Name);
				slot["XP"] = Commodity(profile, "commodityXP");
				slot["League"] = 0;
				slot["Trophies"] = Trophies(profile);
				slot["Value"] = Trophies(profile);
				slot["FaceBookID"] = profile.FaceBookID;
				slot["CartelID"] = cartel != null ? cartel.InternalID : null;
				slot["CartelName"] = cartel != null ? cartel.Name : null;
				slot["CartelIcon"] = cartel != null ? cartel.Icon : -1;
				top.Add(slot);
			}
			JsonData board = new JsonData();
			board["TopN"] = top;
			board["AroundUs"] = top;
			board["OurPosition"] = ranked.IndexOf(self);
			return board.ToJson();
		}
		#endregion

		#region Rewards
		void RegisterRewards()
		{
			Register("PullGacha", m => {
				// A free pack: ready when its card's timer has run out; the pull restarts the timer
				// and grants one of the pack's rewards.
				JsonData pack = files.Gacha(m.Str(0));
				if (pack == null || CardType(m.Str(0)) == null) {
					throw new Refusal("Server refused:No gacha " + m.Str(0));
				}
				StoredCard card = FindCard(m.Profile, m.Str(0));
				if (card != null && card.T != null) {
					throw new Refusal("Server refused:Gacha not ready");
				}
				card = card ?? NewCard(m.Profile, m.Str(0));
				card.T = Stamp(DateTime.UtcNow.AddSeconds(ServerDataFiles.Int(files.Card(m.Str(0)), "levelUpTime")));
				Grant(m.Profile, new[] { PickFrom(pack) });
			});
			Register("DailyReward", m => {
				if (m.Ints.Length >= 2) {
					// The daily login's rain: its cash, and one pull of the special pack per special.
					Grant(m.Profile, new[] { "commodityCash:" + m.Int(0) });
					for (int i = 0; i < m.Int(1); i++) {
						Grant(m.Profile, new[] { "miscGachaFree" });
					}
					m.Profile.RainDay++;
					m.Profile.RainLastTime = Stamp(DateTime.UtcNow);
				} else {
					m.Profile.InitialRewardIndex++;
					m.Profile.InitialRewardTime = Stamp(DateTime.UtcNow);
				}
			});
			Register("ConstantReward", m => {
				// Claims the reward of a slot (0 the initial, 1 the constant one): the profile's
				// index of that slot into ConstantRewards, cleared once claimed.
				JsonData rewards = files.ConstantRewards;
				int index = m.Int(0) == 0 ? m.Profile.InitialRewardIndex : m.Profile.ConstantRewardIndex;
				if (index < 0 || index >= rewards.Count) {
					throw new Refusal("Server refused:No constant reward in slot " + m.Int(0));
				}
				Grant(m.Profile, ServerDataFiles.Strs(rewards[index], "rewards"));
				if (m.Int(0) == 0) {
					m.Profile.InitialRewardIndex = -1;
				} else {
					m.Profile.ConstantRewardIndex = -1;
				}
			});
			Register("ConsumeOffer", m => {
				if (!m.Profile.ConsumedOffers.Contains(m.Str(0))) {
					m.Profile.ConsumedOffers.Add(m.Str(0));
				}
			});
			Register("QuestFinish", m => {
				JsonData quest = files.Quest(m.Str(0));
				StoredCard done = FindCard(m.Profile, "miscQuest");
				if (quest == null || (done != null && done.C != null && done.C.Contains(m.Str(0)))) {
					throw new Refusal("Server refused:Quest not open " + m.Str(0));
				}
				done = done ?? NewCard(m.Profile, "miscQuest");
				done.C = (done.C ?? new string[0]).Concat(new[] { m.Str(0) }).ToArray();
				Grant(m.Profile, ServerDataFiles.Strs(quest, "reward"));
			});
			Register("DailyStar", m => {
				// Enough stars today: the league's star reward, once a day.
				string today = Stamp(DateTime.UtcNow.Date);
				StoredCard stars = FindCard(m.Profile, "commodityStar");
				int have = stars != null && stars.E == today ? stars.EV : 0;
				StoredCard claimed = FindCard(m.Profile, "miscDailyStar");
				if (have < ServerDataFiles.Int(files.Tweak, "dailyStarsNeeded") || (claimed != null && claimed.TS != null && claimed.TS.Contains(today))) {
					throw new Refusal("Server refused:No daily star reward");
				}
				claimed = claimed ?? NewCard(m.Profile, "miscDailyStar");
				claimed.TS = new[] { today };
				StoredCard league = FindCard(m.Profile, "miscLeagueLevel");
				Grant(m.Profile, ServerDataFiles.Strs(files.League(league != null ? league.V : 0), "winFromStars"));
			});
			Register("RetentionReward", m => {
				// The retention pull of the day since first login.
				DateTime first = ParseTime(m.Profile.FirstLogin) ?? DateTime.UtcNow;
				StoredCard pulled = FindCard(m.Profile, "miscPullRet");
				int day = (DateTime.UtcNow.Date - first.Date).Days;
				if (pulled != null && pulled.V > day) {
					throw new Refusal("Server refused:Already pulled today");
				}
				pulled = pulled ?? NewCard(m.Profile, "miscPullRet");
				pulled.V = day + 1;
				Grant(m.Profile, ServerDataFiles.Strs(files.RetentionPull(day), "reward"));
			});
			foreach (string advert in new[] { "FreeGem", "FreeSpeedup", "FreeCooldown", "FreeXP", "FreeAttackBoost" }) {
				// Rewards for watched adverts: no advert is ever shown here, so none is granted.
				Register(advert, m => { throw new Refusal("GracefulFail:NOAD:1"); });
			}
		}
		#endregion

		#region Debug
		void RegisterDebug()
		{
			Register("DebugAddReward", m => Grant(m.Profile, m.Strs));
			Register("DebugRemoveCard", m => m.Profile.Cards.Remove(CardByID(m.Profile, m.IID(0))));
			Register("DebugRemoveAllCards", m => m.Profile.Cards.Clear());
			Register("DebugAddPost", m => {
				StoredMessage msg = new StoredMessage();
				msg.InternalID = "M" + world.NewID();
				msg.MsgType = m.Int(0) == 1 ? 1 : 0;
				msg.Strs = m.Strs;
				msg.TimeStamp = Stamp(DateTime.UtcNow);
				m.Profile.Inbox.Add(msg);
				if (m.Int(1) == 1 && msg.MsgType == 1 && m.Strs.Length > 2) {
					Grant(m.Profile, new[] { m.Strs[2] });
					m.Profile.Inbox.Remove(msg);
				}
			});
			Register("DebugResetAllMissions", m => {
				m.Profile.MissionStats.Clear();
				Add(m, Line.Command, "CAMSD");
			});
			Register("DebugEmptyTroops", m => {
				m.Profile.Troops.Clear();
				m.Profile.TroopCount.Clear();
			});
			Register("DebugResetGameCentre", m => {
				m.Profile.AuthID = string.Empty;
				m.Profile.AuthProvider = string.Empty;
			});
			Register("DebugPutAllPLB", m => { });
			Register("DebugTestFunction", m => { });
			Register("DebugTestFunction2", m => { });
			Register("DebugReportPvPState", m => { });
		}
		#endregion
	}
}
