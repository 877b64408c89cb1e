// Part of the game server stand-in (see GameServer.cs): what the server keeps, the players' profiles
// with their cards, mission stats, inbox, troops and client data, the cartels and the chat rooms,
// saved to server.json in the save folder after every request and read back at start. Cards carry
// the fields of the game's MetaCard under the same short names, so the client reads them as they
// are stored.
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;

namespace LocalGameServer
{
	public sealed class StoredCard
	{
		public string FID;
		public string IID;
		public int V;
		public int VU;
		public int VP;
		public int VE;
		public string E;
		public int EV;
		public string T;
		public int P;
		public int[] U;
		public int S;
		public int[] X;
		public int[] Y;
		public int[] A;
		public string CT;
		public double VS;
		public string[] C;
		public int[] CR;
		public string[] R;
		public string[] AF;
		public string[] AI;
		public int[] AA;
		public string[] TS;
	}

	public sealed class StoredMissionStat
	{
		public string Hash;
		public int Stage;
		public int Played;
		public int Won;
		public int TotalWon;
		public int KilledBoss;
	}

	public sealed class StoredMessage
	{
		public string InternalID;
		public int MsgType;
		public int Group;
		public string[] Strs;
		public string Criteria;
		public string TimeStamp;
		public string OpenedDate;
		public string ExpiryDate;
	}

	public sealed class StoredBattle
	{
		public string TimeStamp;
		public string AttackerID;
		public bool Revenged;
	}

	public sealed class StoredProfile
	{
		public string ProfileID;
		public string Secret;
		public string AnalID;
		// Plain text; sent in the encoded form of MetaUTF8String.
		public string Name = string.Empty;
		public string InviteID;
		public string AdminID;
		public string FaceBookID = string.Empty;
		// The social account the profile is linked to (sign-in ID and provider).
		public string AuthID = string.Empty;
		public string AuthProvider = string.Empty;
		public string CartelUID;
		public string FirstLogin;
		public bool InviteUsed;
		public int RainDay;
		public string RainLastTime;
		public int InitialRewardIndex = -1;
		public string InitialRewardTime;
		public int ConstantRewardIndex = -1;
		public string ConstantRewardTime;
		public List<string> ConsumedOffers = new List<string>();
		public int PushNotifs;
		public double Random;
		public string TransferCode;
		public string TransferCodeValidTill;
		public List<StoredCard> Cards = new List<StoredCard>();
		public List<StoredMissionStat> MissionStats = new List<StoredMissionStat>();
		public List<string> ClientData = new List<string>();
		public List<StoredMessage> Inbox = new List<StoredMessage>();
		public List<string> Troops = new List<string>();
		public List<int> TroopCount = new List<int>();
		public string ShieldUntil;
		public List<StoredBattle> BattleLog = new List<StoredBattle>();
		// The base chosen by the last PvPFindEnemy, and the profiles chatted with in private.
		public string PvPTarget;
		public List<string> Friends = new List<string>();
	}

	public sealed class StoredChat
	{
		public string InternalID;
		public string TimeStamp;
		public string ProfileID;
		public string Name;
		public string[] Strs;
	}

	public sealed class StoredCartelMember
	{
		public string InternalID;
		public string ProfileID;
		public int Rank;
		public string LastActive;
	}

	public sealed class StoredCartel
	{
		public string InternalID;
		public string Name;
		public string Motto;
		public string Motd = string.Empty;
		public int Icon;
		public int Access;
		public int MinTrophies;
		public List<StoredCartelMember> Members = new List<StoredCartelMember>();
		// Profiles asking to join, and profiles invited.
		public List<string> JoinRequests = new List<string>();
		public List<string> Invited = new List<string>();
		public List<StoredChat> Chat = new List<StoredChat>();
	}

	public sealed class StoredRoom
	{
		public string RoomID;
		// For a private room, its two profiles.
		public List<string> Members = new List<string>();
		public List<StoredChat> Chat = new List<StoredChat>();
	}

	public sealed class StoredWorld
	{
		public long NextID = 1000;
		public List<StoredProfile> Profiles = new List<StoredProfile>();
		public List<StoredCartel> Cartels = new List<StoredCartel>();
		public List<StoredRoom> Rooms = new List<StoredRoom>();
	}

	/// <summary>
	/// The stored world, its sessions (in memory only) and its save file.
	/// </summary>
	sealed class ServerWorld
	{
		readonly string path;
		readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
		readonly Random random = new Random();

		public StoredWorld Data { get; private set; }

		public ServerWorld(string saveFolder)
		{
			path = Path.Combine(saveFolder, "server.json");
			Data = File.Exists(path) ? JsonMapper.ToObject<StoredWorld>(File.ReadAllText(path)) : new StoredWorld();
		}

		public void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			string temp = path + ".tmp";
			File.WriteAllText(temp, JsonMapper.ToJson(Data));
			File.Move(temp, path, true);
		}

		public string NewID()
		{
			return (Data.NextID++).ToString();
		}

		/// <summary>
		/// A random code of capitals and digits, for secrets, invites and transfer codes.
		/// </summary>
		public string NewCode(int length)
		{
			const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
			char[] code = new char[length];
			for (int i = 0; i < length; i++) {
				code[i] = letters[random.Next(letters.Length)];
			}
			return new string(code);
		}

		public int Random(int max)
		{
			return random.Next(max);
		}

		public string OpenSession(StoredProfile profile)
		{
			string session = "S" + NewCode(12);
			sessions[session] = profile.ProfileID;
			return session;
		}

		/// <summary>
		/// The profile a request speaks for: its session's, or the profile named by ID (before a
		/// session is open); null for "NewUser" or an unknown ID.
		/// </summary>
		public StoredProfile ProfileOf(string sessionOrProfile)
		{
			string profileID;
			if (sessionOrProfile == null) {
				return null;
			}
			if (!sessions.TryGetValue(sessionOrProfile, out profileID)) {
				profileID = sessionOrProfile;
			}
			return Profile(profileID);
		}

		public StoredProfile Profile(string profileID)
		{
			return Data.Profiles.Find(p => p.ProfileID == profileID);
		}

		public StoredCartel Cartel(string cartelID)
		{
			return Data.Cartels.Find(c => c.InternalID == cartelID);
		}

		public StoredRoom Room(string roomID, bool create)
		{
			StoredRoom room = Data.Rooms.Find(r => r.RoomID == roomID);
			if (room == null && create) {
				room = new StoredRoom();
				room.RoomID = roomID;
				Data.Rooms.Add(room);
			}
			return room;
		}
	}
}
