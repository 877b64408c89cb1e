/*
 * Tracks onboarding tutorials: which ones are defined, which the player has finished, and which
 * are active now. LoadData fills tutorialData and a map keyed by friendlyID from a server JSON
 * file. ProcessData rebuilds the completion flags, keyed by profileID, and loads the nag counters
 * from player prefs; ReadStatus_Async runs it once profile client data arrives, and LoadData must
 * have finished first. A tutorial is active when it is unfinished, is listed for the current
 * onboarding set and passes its criteria. Consume and Reset change a flag, mark the status dirty
 * and start WriteStatus_Async, which writes the whole status map back one request at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

public class TutorialEventManager : MonoSingletonAuto<TutorialEventManager>
	{
		
		[System.Serializable]
		public class TutorialData
		{
			public int[] onBoardingSet;
			public string friendlyID;
			public string profileID;
			public string[] criteria;
			public string[] data = null;
		}

		public class ListTutorialData
		{	
			public List<TutorialData> data;
		}
		
		public List<TutorialData> tutorialData { get; private set; }
		/// <summary>
		/// Set by Consume, Consume_Async and Reset. WriteStatus_Async skips the request while this
		/// is false, and clears it after a request returns, even when the request failed.
		/// </summary>
		private bool tutorialStatusDirty = false;
		
		/// <summary>
		/// Counts writes in flight and acts as a lock, so WriteStatus_Async sends one request at a
		/// time.
		/// </summary>
		private int statusWriteRequests = 0;
		
		Dictionary<string,TutorialData> tutorialDataMap = new Dictionary<string, TutorialData>();
		Dictionary<string,bool> tutorialStatus = new Dictionary<string, bool>();

		/// <summary>
		/// Kept in memory only; neither SavePrefs nor WriteStatus_Async stores it.
		/// </summary>
		public List<string> doneEvents = new List<string>();

		private int currentOnBoardingSet = 0;
		public int OnBoardingSet
		{
			get { return currentOnBoardingSet; }
		}

		public LevelController.LevelExitReason prevMissionExitReason;
	
		public int missionsSinceSquadPromoteNag = 0;
		public int missionsSinceSquadLevelNag = 0;
		public int missionsSinceHeroPointsNag = 0;
		public int missionsSinceGachaNag = 0;
		public int mainMenuSinceGoldNag = 0;

		public int missionsSinceAnyNag = 0;
	
	
/////////// Fields & Properties END
////////// Loading & Parsing
		
		void Awake()
		{
			// Each boot flow resets the previous mission exit reason to none.
			EventManager.AddListener("OnBeginBootFlow", (obj, args) =>
			{
				OnBeginBootFlow();
			});
		}
		
		public int EnumerateData()
		{
			return 1;
		}
		public void LoadData()
		{
			MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("TutorialData.JSON", (string data) =>
			{
					tutorialData = ZALVATIAJson.ToObject<List<TutorialData>,ListTutorialData>(data, ProjectGlobals.defaultJson);
					// If two entries share a friendlyID, the later one wins. The map is not
					// cleared first, so a reload keeps entries whose IDs no longer appear in the
					// data.
					foreach(var v in tutorialData)
						tutorialDataMap[v.friendlyID] = v;
			});
		}
		
		///////// Read/Write Status
		public void ProcessData()
		{
			tutorialStatus.Clear();
			if(MonoSingletonAuto<ProfileManager>.Instance.ClientData != null && MonoSingletonAuto<ProfileManager>.Instance.ClientData.Length > 0)
			{	
				foreach(string dData in MonoSingletonAuto<ProfileManager>.Instance.ClientData)
				{
					// Entries take the form "profileID:flag". "tut:0" gives false, "tut:1" or any
					// other value gives true, and "a:b:c" is skipped.
					string[] keyVal = dData.Split(':');
					if(keyVal.Length == 2)
						tutorialStatus[keyVal[0]] = (keyVal[1] == "0" ? false : true);
				}
			}

			// Every defined tutorial gets a flag, defaulting to unfinished, so IsComplete can
			// index the status map without hitting a missing key.
			foreach(TutorialData td in tutorialData)
			{
				if(!tutorialStatus.ContainsKey(td.profileID))
					tutorialStatus[td.profileID] = false;
			}

			LoadPrefs();
			
			// The onboarding set comes from a profile commodity, and IsActive filters tutorials by
			// it.
			currentOnBoardingSet = MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityOnboarding");
		}
		
		public IEnumerator ReadStatus_Async()
		{
			bool requestDone = false;
			// The callback's error flag is ignored; status is processed once the request returns,
			// whatever its outcome.
			MonoSingletonAuto<ProfileManager>.Instance.RequestGetClientData((bool error) =>
			{
				requestDone = true;
			});
				                              
			while(!requestDone)
				yield return null;
				
			ProcessData();
		}
		
		///////// Status write
		public void SavePrefs()
		{
			// Counters are read and written through the singleton instance, under player-pref keys
			// kept apart from the server status.
			PlayerPrefsHelper.WriteInt("SquadLevelMiss",MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceSquadLevelNag);
			PlayerPrefsHelper.WriteInt("SquadPromoteMiss",MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceSquadPromoteNag);		
			PlayerPrefsHelper.WriteInt("HeroPointsMiss",MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceHeroPointsNag);		
			PlayerPrefsHelper.WriteInt("GachaMiss",MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceGachaNag);		
			PlayerPrefsHelper.WriteInt("GoldMenu",MonoSingletonAuto<TutorialEventManager>.Instance.mainMenuSinceGoldNag);		
			PlayerPrefsHelper.WriteInt("AnyMiss",MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceAnyNag);		
		}
		public void LoadPrefs()
		{
			// Missing keys read as 0, so on a fresh install every nag counter starts at zero.
			MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceSquadLevelNag 	= PlayerPrefsHelper.ReadInt("SquadLevelMiss",0);
			MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceSquadPromoteNag 	= PlayerPrefsHelper.ReadInt("SquadPromoteMiss",0);	
			MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceHeroPointsNag 	= PlayerPrefsHelper.ReadInt("HeroPointsMiss",0);		
			MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceGachaNag 			= PlayerPrefsHelper.ReadInt("GachaMiss",0);		
			MonoSingletonAuto<TutorialEventManager>.Instance.mainMenuSinceGoldNag 			= PlayerPrefsHelper.ReadInt("GoldMenu",0);		
			MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceAnyNag 			= PlayerPrefsHelper.ReadInt("AnyMiss",0);		
		}
		
		
		public IEnumerator WriteStatus_Async()
		{
			// The dirty check runs before the wait. A call queued behind another write therefore
			// still sends the whole map, including any flags set in the meantime.
			if(!tutorialStatusDirty)
				yield break;
			
			while(statusWriteRequests > 0)
				yield return null;
			
			++statusWriteRequests;
			
			List<string> writeList = new List<string>();
			
			foreach(KeyValuePair<string,bool> val in tutorialStatus)
			{
				// Serialised in the same "profileID:0/1" form that ProcessData parses.
				string str = val.Key + ":" + (val.Value == false ? "0" : "1");
				writeList.Add(str);
			}
			
			bool requestComplete = false;
			bool requestError = false;
			
			MonoSingletonAuto<ProfileManager>.Instance.RequestSetClientData(writeList.ToArray(),(bool error) =>
	                               {
				requestComplete = true;
				requestError = error;
			});
			
			while(!requestComplete)
				yield return null;
			
			tutorialStatusDirty = false;
			
			--statusWriteRequests;
			
			if(requestError)
				ServerErrorHandler.ProcessServerError();
		}
		
		private string activeTutorialID;
		public void SetActiveTutorialID(string tutID)
		{
			activeTutorialID = tutID;
		}
		public string GetActiveTutorialID()
		{
			return activeTutorialID;
		}
		/// <summary>
		/// Returns whether s was already recorded, and records it on the first call: the first call
		/// returns false, later calls return true.
		/// </summary>
		public bool CheckAndSetDone(string s)
		{
			if(!doneEvents.Contains(s))
			{
				doneEvents.Add(s);
				return false;
			}
			else
				return true;
		}
		public bool CheckDone(string s)
		{
			return doneEvents.Contains(s);
		}
		/// <summary>
		/// Checks id first, then its "_1" variant; for example, "playMissionD" falls back to
		/// "playMissionD_1".
		/// </summary>
		public bool IsActiveEither(string id)
		{
			if(IsActive(id))
				return true;
			return IsActive(id + "_1");
		}
		
		[HideInInspector]
		public bool debugNewTutorial = false;
		public bool IsActive(string id)
		{
			// With debugNewTutorial off, this lookup reports nothing as active and IsComplete
			// reports every tutorial as finished. GetActive() uses the private overload instead,
			// which does not check this flag.
			if(!debugNewTutorial)
				return false;
			
			if(!tutorialDataMap.ContainsKey(id))
				return false;
			return IsActive(tutorialDataMap[id]);
		}
		public TutorialData GetActiveEither(string id)
		{
			var t = GetActive(id);
			if(t == null)
				t = GetActive(id + "_1");
			return t;
		}

		public TutorialData GetActive(string id)
		{
			if(!IsActive(id))
				return null;
			return tutorialDataMap[id];
		}

		public bool IsCompleteEither(string friendlyID)
		{
			return (IsComplete(friendlyID) || IsComplete(friendlyID + "_1"));
		}

		public bool IsComplete(string friendlyID)
		{
			if(!debugNewTutorial)
				return true;

			// Unknown IDs count as unfinished; IsPending rejects them before it gets here.
			if(!tutorialDataMap.ContainsKey(friendlyID))
				return false;		
			
			var data = tutorialDataMap[friendlyID];
			return tutorialStatus[data.profileID];
		}
		
		public bool IsPending(string friendlyID)
		{
			if(!tutorialDataMap.ContainsKey(friendlyID))
			{
				return false;		
			}
				
			// Pending means defined but neither active nor finished, for example a tutorial listed
			// only for another onboarding set or one whose criteria are unmet.
			if( IsActive(friendlyID) || IsComplete(friendlyID))
				return false;
			return true;
		}

		public float GetActiveTutorialMissionScaling(string missionID,int stage)
		{
			// Returns 1 unless the active tutorial mission targets missionID. In its data, data[0]
			// is the mission, data[1 + stage] is a per-stage multiplier and data[1] is the
			// fallback. For data {"m1","1.5","2"}, stage 1 reads "2", while stage 3 falls back to
			// 1.5.
			float retVal = 1.0f;
			var m = GetActiveTutorialMission();
			if(m != null && m.data.Length >= 2)
			{
				if(m.data[0] == missionID)
				{
					// Invariant culture makes "1.5" parse the same way under any device locale.
					if(m.data.Length > 1 + stage && float.TryParse(m.data[1 + stage], NumberStyles.Float, CultureInfo.InvariantCulture, out retVal))
						return retVal;
					else if(float.TryParse(m.data[1], NumberStyles.Float, CultureInfo.InvariantCulture, out retVal))
						return retVal;
				}
			}
			return retVal;
		}
		
		public TutorialData GetActiveTutorialMission()
		{
			// Returns the first active tutorial, in missionTutorials order, whose data has at
			// least one entry.
			foreach(string k in MetaConstsManager.metaConsts.missionTutorials)
			{
				var m = GetActive(k);
				if(m != null && m.data != null && m.data.Length >= 1)
					return m;
			}
			
			return null;
		}
		
		
		public TutorialData GetData(string id)
		{
			// The dictionary indexer throws KeyNotFoundException for an ID that is not in the
			// loaded data.
			return tutorialDataMap[id];
		}
		
		public List<TutorialData> GetActive()
		{
			List<TutorialData> retMap = new List<TutorialData>();
			if(tutorialData != null)
			{
				foreach(var td in tutorialData)
				{
					if(IsActive(td))
						retMap.Add(td);
				}
				// Reversed so the last-defined active tutorial comes first.
				retMap.Reverse();
			}
			return retMap;
		}
		
		
		public void CheckConsumeMissionTutorials()
		{
			int tutCom = MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityTutorial");

			foreach(string k in MetaConstsManager.metaConsts.missionTutorials)
			{
				// playMissionD_1 is consumed once the player has won at least once either the
				// mission named in playBootCamp_1's data or its own mission.
				if(k == "playMissionD_1" && !IsComplete(k) && MonoSingletonAuto<ProfileManager>.Instance.MissionStats != null)
				{
					var mid = GetData("playBootCamp_1");
					if(mid != null && mid.data != null && mid.data.Length>0)
					{
						MetaMissionStat stat = MonoSingletonAuto<ProfileManager>.Instance.GetMissionStat(mid.data[0]);
						if(stat != null && stat.TotalWon >= 1)
						{
							Consume(k);
						}
					}
					var d1 = GetData(k);
					if(d1 != null && d1.data != null && d1.data.Length>0)
					{
						string missionID = d1.data[0];
						
						MetaMissionStat stat = MonoSingletonAuto<ProfileManager>.Instance.GetMissionStat(missionID);
						if(stat != null && stat.TotalWon >= 1)
						{
							Consume (k);
						}
					}
				}
				var d = GetActive(k);
				if(d != null && d.criteria != null)
				{
					foreach(var crit in d.criteria)
					{
						var critData = crit.Split(':');
						int tutVal;
						// A criterion such as "commodityTutorial:2" consumes the tutorial once the
						// commodity value exceeds the number: a value of 3 consumes it, a value of
						// 2 does not.
						if(critData.Length == 2 && critData[0] == "commodityTutorial" && int.TryParse(critData[1],out tutVal))
						{
							if(tutCom > tutVal)
							{
								Consume(k);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Fire-and-forget: the write starts as a coroutine and the caller does not wait for it.
		/// Unknown IDs are ignored.
		/// </summary>
		public void Consume(string id)
		{
			if(!tutorialDataMap.ContainsKey(id))
			return;
			
			var data = tutorialDataMap[id];
			tutorialStatus[data.profileID] = true;
			tutorialStatusDirty = true;
			StartCoroutine(WriteStatus_Async()); 
		}
		public IEnumerator Consume_Async(string id)
		{
			if(!tutorialDataMap.ContainsKey(id))
				yield break;
			
			var data = tutorialDataMap[id];
			tutorialStatus[data.profileID] = true;
			tutorialStatusDirty = true;
			// Yields until the server write finishes, for callers that must wait on it.
			yield return StartCoroutine(WriteStatus_Async());
		}
		
		public void Reset(string id)
		{
			if(!tutorialDataMap.ContainsKey(id))
			return;
			
			var data = tutorialDataMap[id];
			tutorialStatus[data.profileID] = false;
			tutorialStatusDirty = true;
			StartCoroutine(WriteStatus_Async()); 
		}
		
		private bool IsActive(TutorialData data)
		{
			// A finished tutorial is never active, whatever its criteria.
			if(tutorialStatus.ContainsKey(data.profileID) && tutorialStatus[data.profileID] == true)
				return false;
			
			if(!data.onBoardingSet.Contains(currentOnBoardingSet))
				return false;
			
			if(data.criteria == null || data.criteria.Length == 0)
				return true;


			// Non-empty criteria go to the profile manager's expression evaluator, which decides
			// the result.
			bool retVal = MonoSingletonAuto<ProfileManager>.Instance.EvaluateExpressionBool(data.criteria,false);

			return retVal;
		}
		
		public void OnBeginBootFlow()
		{
			prevMissionExitReason = LevelController.LevelExitReason.none;
		}
	}
