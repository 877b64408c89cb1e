/*
 * Builds analytics events from session, mission, game-point, purchase and device data, serializes
 * them to JSON with LitJson, and passes them to ProfileManager log requests. Every send goes
 * through SA_Skip, which drops the event unless the profile and server data singletons exist, the
 * profile reports it is safe to request, and the event's bit in eventInhibitMask is clear. A
 * session can start only after PlayerProfileChanged_Async has recorded a profile UID. Application
 * pause ends the session and sets sessionPaused, and the next Update starts it again. Mission
 * fields build up in dicMission until GetMissionValues serializes and clears them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LitJson;

public sealed class AnalyticsDataManager : MonoSingletonAuto<AnalyticsDataManager>
{
	/// <summary>
	/// Values are bit indexes into the 64-bit eventInhibitMask (see SA_Skip), and LogError takes 33
	/// by following 32. Because C# masks a long shift count to its low six bits, a value of 64
	/// would land on bit 0.
	/// </summary>
	public enum EventMask 
	{
		PlayerStartSession			= 0,
		PlayerFinishesSession		= 1,
		PlayerStartsMission			= 2,
		PlayerCompletesMission		= 3,
		PlayerReceivesItem			= 4,
		PlayerReceivesXp			= 5,
		PlayerReceivesIntel			= 6,
		PlayerWatchesAd				= 7,
		IapAction					= 8,
		PlayerPurchasesItem			= 9,
		PurchasedItemPayment		= 10,
		PlayerInitiatesBuildAction	= 11,
		PlayerJoinsLeavesClan		= 12,
		PlayerRequestsTroops		= 13,
		PlayerDonatesTroops			= 14,
		MarmiteTest					= 15,
		OfferMadeToPlayer			= 16,
		PlayerUpgradesItem			= 17,
		PlayerClaimsEventReward		= 18,
		PlayerClaimsQuestReward		= 19,
		PlayerReachesCheckpoint		= 20,
		PlayerConnectsToGame		= 21,
		HeartBeat					= 22,
		ChatAdAction				= 23,
		PatchInfo					= 24,
		PlayerVisitsStore			= 32,
		LogError,
	}
	
	#region Private Fields
	
	private string profileIdCurrent = string.Empty;
	
	/// <summary>
	/// Stamped by PauseGame(true) and read back by PauseGame(false).
	/// </summary>
	private System.DateTime gamePausedStartTime;
	
	/// <summary>
	/// Total paused time, which is reset to zero at each session start.
	/// </summary>
	private System.TimeSpan gamePausedDuration;
	
	/// <summary>
	/// Once set, GetServerTime keeps using the ProfileManager clock even if ProfileValid later
	/// returns false.
	/// </summary>
	private bool	useServerTime;
	
	/// <summary>
	/// When true, an application pause does not end the session.
	/// </summary>
	private bool	sessionEndIgnore;
	
	/// <summary>
	/// Set when a pause ends the session, so OnSessionEnd cannot end it twice; Update clears it and
	/// restarts the session on the next frame.
	/// </summary>
	private bool	sessionPaused;
	
	/// <summary>
	/// Stops a second start or end from running while the session is already in that state.
	/// </summary>
	private bool	sessionStarted;
	
	/// <summary>
	/// Copied from meta constants at each session start, and a set bit suppresses the EventMask
	/// value equal to its index. It stays zero until the first start, so nothing is inhibited
	/// before then.
	/// </summary>
	private long	eventInhibitMask;

	/// <summary>
	/// Shared buffer for SetMissionValue, emptied at each use.
	/// </summary>
	private StringBuilder	stringBuf = new StringBuilder(512);
	
	Dictionary<string,object>			dicMission = new Dictionary<string, object>(16);

	/// <summary>
	/// Created from GetCommonPayload on the first session start and reused afterwards, with the
	/// per-session keys overwritten each time.
	/// </summary>
	private Dictionary<string,object>		_sessionStartDic = null;

	/// <summary>
	/// Last "msnend" value seen by GetMissionValues, sent with survey answers.
	/// </summary>
	private string				_lastMissionEnd = string.Empty;
	
	private string				_lastGamePoint = string.Empty;
	
	/// <summary>
	/// Previous game point, sent as "luip" with IAP events.
	/// </summary>
	private string				_lastGamePoint2 = string.Empty;
	
	#endregion

	#region Unity Entry Points
	
	void Start()
	{
	}
	
	void Update()
	{
		// Runs once after a pause has ended the session.
		if (sessionPaused == true)
		{
			sessionPaused = false;
			OnSessionStart();
		}
	}

	void OnApplicationPause()
	{
		if (false == sessionEndIgnore)
			OnSessionEnd();
	}
	#endregion
	
	#region Game Point Definitions
	
	public static readonly string gamePoints_Boot			= "Boot";
	
	public static readonly string gamePoints_LoadingUI	= "LoadingUI";
	
	public static readonly string gamePoints_LoadingGame	= "LoadingGame";
	
	public static readonly string gamePoints_PlayGame		= "PlayGame";

	public static readonly string gamePoints_InGame_CoverPoint	= "InGame_Point";

	public static readonly string gamePoints_uiDialog_Shop	= "uiDialog_Shop";

	#endregion

	#region Public Interface

	public void PauseGame(bool pause)
	{
		// Example: pausing at 10:00:00 and resuming at 10:00:30 adds 30 seconds to
		// gamePausedDuration.
		if (pause == true)
			gamePausedStartTime = GetServerTime();
		else
			gamePausedDuration += (GetServerTime() - gamePausedStartTime);
	}
	
	public System.DateTime GetServerTime()
	{
		// only need server time once we're logged in, otherwise it's just waste of time
		System.DateTime servTime;
		// Before login this returns the device UTC clock; after the first valid profile it stays
		// on server time.
		if (useServerTime == true || ProfileValid() == true)
		{
			useServerTime = true;
			servTime = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
		}
		else
			servTime = System.DateTime.UtcNow;
		return servTime;
	}
	
	bool	ProfileValid()
	{
		bool	isValid = false;

		// Both singletons must exist before SafeToRequest is consulted.
		if (MonoSingletonAuto<ProfileManager>.ValidInstance() == true 
			&& MonoSingletonAuto<ServerDataManager>.ValidInstance() == true)
			isValid = MonoSingletonAuto<ProfileManager>.Instance.SafeToRequest();

		return isValid;
	}
	
	public void PlayerProfileChanging()
	{
		// Ends the outgoing profile's session if one was recorded; the ID is cleared even when the
		// profile is no longer valid.
		if (profileIdCurrent != string.Empty)
		{
			if (ProfileValid() == true)
				PlayerEndsSession();
			profileIdCurrent = string.Empty;
		}
	}
	
	/// <summary>
	/// Coroutine that finishes in its first step, and the callback receives true whether or not a
	/// profile was valid.
	/// </summary>
	public IEnumerator PlayerProfileChanged_Async(System.Action<bool> del)
	{
		profileIdCurrent = string.Empty;
		if (ProfileValid() == true)
		{
			profileIdCurrent = (string)MonoSingletonAuto<ProfileManager>.Instance.GetUID();
			PlayerStartsSession();
			del(true);
		}
		else
			del(true);
		yield break;
	}
	
	#endregion
	
	#region Session Handling
	
	void OnSessionStart()
	{
		PlayerStartsSession();
	}
	
	void OnSessionEnd()
	{
		if (sessionPaused == false)
		{
			sessionPaused = true;
			PlayerEndsSession();
		}
	}
	
	public void IgnoreSessionEnd(bool flag)
	{
		sessionEndIgnore = flag;
	}

	void PlayerStartsSession()
	{
		try
		{
			// Needs a recorded UID, a valid profile and no running session.
			if (profileIdCurrent != string.Empty && ProfileValid() == true && sessionStarted == false)
			{
				sessionStarted = true;
				gamePausedDuration = new System.TimeSpan(0);

				// Refreshed here, so inhibit changes take effect from the next session.
				eventInhibitMask = MetaConstsManager.metaConsts.eventInhibitMask;
				
				SA_SessionStart();
			}
		}
		catch (System.Exception e)
		{
			Debug.LogError("PlayerStartsSession() : " + e.ToString());
		}
	}
	
	public void PlayerEndsSession()
	{
		try
		{
			// Only clears the flag so that a later start can go through.
			if (profileIdCurrent != string.Empty && ProfileValid() == true && sessionStarted == true)
			{
				sessionStarted = false;
			}
		}
		catch (System.Exception e)
		{
			Debug.LogError("PlayerEndsSession() : " + e.ToString());
		}
	}
	
	#endregion

	#region Game Events
	
	public void SetGamePoint(string gpName, string buildingType = "", int buildingLevel = 0, int attackPathIndex = 0, string missionId = "")
	{
		// ANALYTICS-SetGamePoint
			SA_SetGamePoint(gpName, buildingType, buildingLevel, attackPathIndex, missionId);
	}
	
	public void SetUIGamePoint(MenuController.MenuModes gamePoint)
	{
		// The menu mode's enum name is prefixed with "uiMode_" to form the game point.
		string uigp = "uiMode_" + EnumHelper.EnumName(typeof(MenuController.MenuModes), (int)gamePoint);
		SetGamePoint(uigp, string.Empty, 0, 0, string.Empty);
	}

	public void ClearMissionValues()
	{
		dicMission.Clear();
	}

	// unwrap arrays, since backend cannot reconstruct them nicely
	public void SetMissionValue(string key, object val)
	{
		// Strings are not ICollection and are stored unchanged. Example: a list {"a", "", 3}
		// becomes "a,3", because empty entries are skipped and the trailing comma is removed.
		if (val is System.Collections.ICollection)
		{
			stringBuf.Length = 0;
			foreach (System.Object v in (val as System.Collections.ICollection))
			{
				string s = v.ToString();
				if (string.IsNullOrEmpty(s) == false)
					stringBuf.Append(s).Append(',');
			}
			if (stringBuf.Length != 0)
				stringBuf.Length -= 1;
			dicMission[key] = stringBuf.ToString();
		}
		else
			dicMission[key] = val;
	}

	public string GetMissionValues(EventMask msk)
	{
		string	msgVal = string.Empty;

		// A skipped event still clears the collected values and returns an empty string.
		if (!SA_Skip(msk))
		{
			if (msk == EventMask.PlayerCompletesMission)
			{
				// "lcltd" is local UTC minus server time, converted to seconds by TimeSpanAsSecs.
				dicMission["lcltd"] = ZALVATIAAnalyticsManager.TimeSpanAsSecs(System.DateTime.UtcNow - GetServerTime());
				dicMission["sysVol"] = DeviceSettings.AudioVolume();
			}
			object	valLastMissionEnd;
			// Remembered so that a later survey answer can report the last mission end.
			if (dicMission.TryGetValue("msnend", out valLastMissionEnd) == true)
				_lastMissionEnd = (string)valLastMissionEnd;
			msgVal = JsonMapper.ToJson(dicMission);
		}
		dicMission.Clear();

		return msgVal;
	}

	public void IapAction(string actionSource, PurchaseManager.PurchaseErrorCodes errorCode, string errorText
		, string transactionId = "")
	{
		try
		{
			PurchaseManager pm = MonoSingletonAuto<PurchaseManager>.Instance;
			string uid = pm.PurchaseUid;
			string storeName = pm.PurchaseStoreName;
			string iapId = pm.PurchaseIapId;
			int goldQuantity = pm.PurchaseGoldQuantity;
			float totalPricePaid = pm.PurchaseTotalPricePaid;
			string currencyCode = pm.PurchaseCurrencyCode;

			bool actionSuccess = false;
			// Only Completed and None count as success.
			switch (errorCode)
			{
			case PurchaseManager.PurchaseErrorCodes.Completed:
			case PurchaseManager.PurchaseErrorCodes.None:
				actionSuccess = true;
				break;
			}

			Dictionary<string,object> dic = new Dictionary<string,object>()
			{
				{"actsor",  ZALVATIAAnalyticsManager.FixNull(actionSource)},
				{"actsuc",  actionSuccess},
				{"errco",   errorCode.ToString().ToLower()},
				{"errtx",   ZALVATIAAnalyticsManager.FixNull(errorText)},
				{"uid",	    uid},
				{"stnam",   storeName},
				{"iapID",   iapId},
				{"prmqt",   goldQuantity},
				{"tprip",   totalPricePaid},
				{"curr",    currencyCode},
				{"luip",    _lastGamePoint2},
				{"txid",	transactionId},
			};
			SA_Iap(dic);
		}
		catch (System.Exception)
		{
		}
	}

	public void MarmiteTest(bool lovedIt)
	{
		SA_AnswerSurvey(lovedIt);
	}

	/// <summary>
	/// Reports patch information to the analytics server.
	/// Payload example:
	/// {
	///		"id": "evt_patchInfo",
	///		"dat": "abc123" 
	/// }
	/// </summary>
	public void PatchInfo(string id, string data)
	{
		Dictionary<string, object> dataDic = new Dictionary<string, object>()
			{
				{"id", id},
				{"dat", data}
			};

		SA_SendGeneric(EventMask.PatchInfo, dataDic);
	}

	#region Endpoint Calls

	/// <summary>
	/// Device and build fields, mostly lowercased. "dvc" joins model, system device and hardware
	/// with '|', and "insta" is the first install time in ISO 8601.
	/// </summary>
	static Dictionary<string,object> GetCommonPayload()
	{
		string devString = ZALVATIAAnalyticsManager.FixNull(ZALVATIAAnalyticsManager.GetDeviceModel()).ToLower()
			+ '|' + ZALVATIAAnalyticsManager.FixNull(ZALVATIAAnalyticsManager.GetSystemDevice()).ToLower()
			+ '|' + ZALVATIAAnalyticsManager.FixNull(ZALVATIAAnalyticsManager.GetSystemHardware()).ToLower()
			;
		System.DateTime	installTime = ZALVATIAAnalyticsManager.FromEpochTime(ZALVATIAAnalyticsManager.FirstInstallTime);
		Dictionary<string,object> cpyld = new Dictionary<string,object>()
		{
			{"venID",		 ZALVATIAAnalyticsManager.FixNull(SystemInfo.deviceUniqueIdentifier).ToLower()},
			{"ostp",		 ZALVATIAAnalyticsManager.FixNull(ZALVATIAAnalyticsManager.GetOsType()).ToLower()},
			{"osver",		 ZALVATIAAnalyticsManager.FixNull(SystemInfo.operatingSystem).ToLower()},

			{"dvc",			 devString},

			{"swver",		 ZALVATIAAnalyticsManager.FixNull(ZALVATIAAnalyticsManager.BundleVersion).ToLower()},
			{"swbun",		 ZALVATIAAnalyticsManager.FixNull(ZALVATIAAnalyticsManager.BundleIdentifier).ToLower()},
			{"bldnum",		 ZALVATIAAnalyticsManager.FixNull(GlobalVersion.Version).ToLower()},
			{"cntco",		 ZALVATIAAnalyticsManager.FixNull(ZALVATIAAnalyticsManager.GetCountry()).ToLower()},
			{"insta", 		 ZALVATIAAnalyticsManager.FixNull(ZALVATIAAnalyticsManager.ToISO8601(installTime))},
			{"jbin",		 DeviceSettings.IsJailBroken()},

			{"syslan",		 ZALVATIAAnalyticsManager.FixNull(ZALVATIAAnalyticsManager.GetSysLanguage()).ToLower()},
		};
		
		return cpyld;
	}

	void SA_SessionStart()
	{
		if (SA_Skip(EventMask.PlayerStartSession) == true)
			return;

		if (_sessionStartDic == null)
			_sessionStartDic = GetCommonPayload();

		// bscst is the summed hit points of the player's buildings.
		float bscst, msc;
		GetBaseVals(out bscst, out msc);

		_sessionStartDic["gmlg"] = ZALVATIAAnalyticsManager.FixNull(MonoSingletonAuto<LanguageManager>.Instance.GameLanguage);
		_sessionStartDic["bscst"] = bscst;
		_sessionStartDic["msc"] = msc;
		_sessionStartDic["sysVol"] = DeviceSettings.AudioVolume();
		SA_SendGeneric(EventMask.PlayerStartSession, _sessionStartDic);
	}

	void SA_SetGamePoint(string gpName, string buildingType, int buildingLevel, int attackPathIndex, string missionId)
	{
		if (SA_Skip(EventMask.PlayerReachesCheckpoint) == true)
			return;
		// A repeated game point is dropped, except the cover point, which is sent every time; the
		// previous point moves into _lastGamePoint2.
		if (_lastGamePoint != gpName || gpName == gamePoints_InGame_CoverPoint)
		{
			_lastGamePoint2 = _lastGamePoint;
			_lastGamePoint = gpName;

			float bscst, msc;
			GetBaseVals(out bscst, out msc);
			Dictionary<string,object> dic = new Dictionary<string,object>()
				{
					{"bscst",		bscst},
					{"gmpt",  		ZALVATIAAnalyticsManager.FixNull(gpName)},
					{"bldtyp",		ZALVATIAAnalyticsManager.FixNull(buildingType)},
					{"bldlvl",		buildingLevel},
					{"attkidx",		attackPathIndex},
				};
			SA_SendGeneric(EventMask.PlayerReachesCheckpoint, dic);
		}
	}

	void SA_Iap(Dictionary<string, object> dic)
	{
		SA_SendGeneric(EventMask.IapAction, dic);
	}

	void SA_AnswerSurvey(bool data)
	{
		Dictionary<string, object> dic = new Dictionary<string, object>()
		{
			{"loviind", data},
			{"lmsind", _lastMissionEnd},
		};
		SA_SendGeneric(EventMask.MarmiteTest, dic);
	}

	/// <summary>
	/// Sends only the event id, with no payload.
	/// </summary>
	public void SA_VisitShop()
	{
		SA_SignalGeneric(EventMask.PlayerVisitsStore);
	}

	#endregion

	#region Base Senders

	public bool SA_Skip(EventMask msk)
	{
		// Example: PlayerReachesCheckpoint (20) tests bit 1<<20, and the event is skipped if that
		// bit is set or the profile is invalid.
		long	msk64 = ((long)1) << (int)msk;
		return (!ProfileValid() || ((eventInhibitMask & msk64) != 0));
	}

	void SA_SendGeneric(EventMask msk, Dictionary<string,object> dic)
	{
		if (SA_Skip(msk) == true)
			return;
		// The singletons are checked again because SA_Skip returns true, not false, when they are
		// missing. A server error reported in the callback goes to ServerErrorHandler.
		if (MonoSingletonAuto<ProfileManager>.ValidInstance() == true
			&& MonoSingletonAuto<ServerDataManager>.ValidInstance() == true)
		{
			string	dataString = JsonMapper.ToJson(dic);

			MonoSingletonAuto<ProfileManager>.Instance.RequestLogGeneric(msk, dataString,
				delegate(bool error)
				{
					if (error)
						ServerErrorHandler.ProcessServerError();
				});
		}
	}
	
	void SA_SignalGeneric(EventMask msk)
	{
		if (SA_Skip(msk) == true)
			return;
		if (MonoSingletonAuto<ProfileManager>.ValidInstance() == true
			&& MonoSingletonAuto<ServerDataManager>.ValidInstance() == true)
		{
			MonoSingletonAuto<ProfileManager>.Instance.RequestLogValue(msk,
				delegate(bool error)
				{
					if (error)
						ServerErrorHandler.ProcessServerError();
				});
		}
	}
	#endregion

	#region Payload Elements
	/// <summary>
	/// Looks up each building card's definition by FID and adds its hitPoints. An exception leaves
	/// bscst at the partial sum reached so far, and msc stays at zero.
	/// </summary>
	static void GetBaseVals(out float bscst, out float msc)
	{
		bscst = 0;
		msc = 0;
		try
		{
			if (MonoSingletonAuto<ProfileManager>.ValidInstance() == true 
				&& MonoSingletonAuto<CardDefinitionManager>.ValidInstance() == true)
			{
				MetaCard[] buildings = MonoSingletonAuto<ProfileManager>.Instance.BuildingCards();
				if (buildings != null)
					foreach (MetaCard bld in buildings)
					{
						var bcd = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(bld.FID);
						bscst += bcd.hitPoints;
					}
			}
		}
		catch
		{
		}
	}
	#endregion
	#endregion
}
