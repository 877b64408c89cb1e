/*
 * Keeps a singleton registry for AI: the set of live AIBrain objects, a map from lowercase action
 * keys to AIAction types, and preset behaviour strings and projectile patterns loaded from two
 * JSON files. LoadData's callbacks fill the static lists. The preset dictionaries are copied from
 * those lists lazily, on the first lookup that finds them empty. DecodeAIStrings splits AI lines
 * on '|' and expands PRESET: tokens until none remain. The parameter-cache classes then turn each
 * space-separated token into an action type plus reflected field assignments, keyed by the whole
 * AI string. That step reads actionDictionary, so Awake must have run before any string is cached.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using UnityEngine;
using System.Linq;

public sealed class AIBrainManager : MonoSingletonAuto<AIBrainManager>
{

	/// <summary>
	/// Assigned by the LoadData callback and copied into behaviourPresetsDictionary on the first
	/// preset lookup.
	/// </summary>
	public static List<AIBehaviourData> aiBehaviour;
	public static List<ProjectilePattern> projectilePatterns;

	/// <summary>
	/// Brains currently registered through AddBrain; OnLevelExit empties it.
	/// </summary>
	public HashSet<AIBrain> brainList = new HashSet<AIBrain>();
	[NonSerialized]
	public Dictionary<string, Type> actionDictionary = new Dictionary<string, Type>();
	/// <summary>
	/// Preset name to AI string. Lookups lowercase the requested name first, so a stored key with
	/// capitals is never found.
	/// </summary>
	Dictionary<string, string> behaviourPresetsDictionary = new Dictionary<string, string>();
	/// <summary>
	/// Keyed by patternPreset, and looked up with a lowercased name like the behaviour presets.
	/// </summary>
	public Dictionary<string, ProjectilePattern> projectilePatternDictionary = new Dictionary<string, ProjectilePattern>();
	
	// important hashes
	public static int animID_Hit 		= Animator.StringToHash("Hit");
	public static int animID_HitTrigger = Animator.StringToHash("HitTrigger");
	public static int animID_IsAlert 	= Animator.StringToHash("IsAlert");

	
	[System.Serializable]
	public enum ActionModes
	{
		None = 0,
		// base actions
		Inactive,
		Intro,
		MoveTo,
		// overriden actions
		Fire,
		Grenade,
		RunAndGun,
		Patrol,
		// death
		Death,
		Final,
	};

	/// <summary>
	/// Used as the second type argument to ToObject in LoadData, alongside the list type.
	/// </summary>
	public class ListAIBehaviourData
	{
		public List<AIBehaviourData> data;
	}

	public class ListProjectilePattern
	{
		public List<ProjectilePattern> data;
	}

	/// <summary>
	/// Static, so every brain reads the same player positions; mainPlayer is reset when the level
	/// exits.
	/// </summary>
	public static Vector3 vPlayerPos_Target = Vector3.zero;
	public static Vector3 vPlayerPos_Base = Vector3.zero;
	public static GameObject mainPlayer = null;

	/// <summary>
	/// The set would ignore a duplicate anyway; the Contains check just makes adding the same brain
	/// twice a no-op.
	/// </summary>
	public void AddBrain(AIBrain brain)
	{
		if(brainList.Contains(brain)==false)
		{
			brainList.Add(brain);
		}
	}
	
	public void RemoveBrain(AIBrain brain)
	{
		brainList.Remove(brain);
	}
	
	
	/// <summary>
	/// Drops every brain reference and the player between levels.
	/// </summary>
	void OnLevelExit()
	{
		brainList.Clear();
		mainPlayer = null;
	}
	
	void Awake()
	{
		InitialiseActionDictionary();
	}
	
	
	
	/// <summary>
	/// Runs only while the dictionary is empty and the data has arrived, so it retries on later
	/// lookups until LoadData's callback has filled projectilePatterns. Entries with a null key are
	/// logged and skipped. A repeated key is logged too, and the first entry wins: two patterns
	/// keyed "spread" keep only the earlier one.
	/// </summary>
	void InitialisePresetProjectilePatternsFromServerData()
	{
		if(projectilePatternDictionary.Count==0 && projectilePatterns!=null)
		{		
			// transfer the data from the data file to the dictionary

			for(int i=0;i<projectilePatterns.Count;i++)
			{
				ProjectilePattern newData = projectilePatterns[i];
				if(newData.patternPreset==null)
				{
					Debug.LogError("Projectile pattern preset key is NULL : ("+i+") "+newData.ToString());
					continue;
				}

				if( projectilePatternDictionary.ContainsKey(newData.patternPreset) )
				{
					Debug.LogError("Projectile map already contains : "+newData.patternPreset);
					continue;
				}

				projectilePatternDictionary.Add( newData.patternPreset, newData );
			}
		}
	}
	
	/// <summary>
	/// Copies every loaded aiKey/aiString pair without filtering, unlike the projectile loader.
	/// </summary>
	void IntialisePresetBehaviourDictionaryFromServerData()
	{
		if(behaviourPresetsDictionary.Count==0)
		{		
			// transfer the data from the data file to the dictionary

			foreach(AIBehaviourData newData in aiBehaviour)
			{
				behaviourPresetsDictionary.Add(newData.aiKey, newData.aiString);
			}
		}
		
		if(behaviourPresetsDictionary.Count!=0)
		{
			DebugAddPresetBehavioursToDictionary();
		}
	}
	
	void DebugAddPresetBehavioursToDictionary()
	{
		if(ProjectGlobals.testShooty)
		{
		}
	}
	
	/// <summary>
	/// Sets a preset, overwriting any existing entry of the same name.
	/// </summary>
	void AddOrReplaceBehaviour(string name, string action)
	{
		if(behaviourPresetsDictionary.ContainsKey(name))
		{
			behaviourPresetsDictionary[name] = action;
		}
		else
		{
			behaviourPresetsDictionary.Add(name, action);
		}
	}
	
	/// <summary>
	/// Returns an empty string for an unknown name. DecodeAIStrings therefore turns an unknown
	/// PRESET: token into nothing rather than failing.
	/// </summary>
	public string GetBehaviourPreset(string presetName)
	{
		if(behaviourPresetsDictionary.Count==0)
		{
			IntialisePresetBehaviourDictionaryFromServerData();
		}
		presetName = presetName.ToLower();
		string presetString = string.Empty;

		if( behaviourPresetsDictionary.ContainsKey(presetName) )
		{
			presetString = behaviourPresetsDictionary[presetName];
		}

		return presetString;
	}	

	/// <summary>
	/// Returns the pattern string, or an empty string when no preset matches.
	/// </summary>
	public string GetProjectilePatternPreset(string presetName)
	{
		if (projectilePatternDictionary.Count == 0)
		{
			InitialisePresetProjectilePatternsFromServerData();
		}
		presetName = presetName.ToLower();
		string presetString = string.Empty;

		if (projectilePatternDictionary.ContainsKey(presetName))
		{
			presetString = projectilePatternDictionary[presetName].pattern;
		}

		return presetString;
	}

	/// <summary>
	/// Falls back to 1 shot per second when the preset is unknown.
	/// </summary>
	public float GetProjectilePatternShotsPerSecond(string presetName)
	{
		if (projectilePatternDictionary.Count == 0)
		{
			InitialisePresetProjectilePatternsFromServerData();
		}
		presetName = presetName.ToLower();
		string presetString = string.Empty;

		if (projectilePatternDictionary.ContainsKey(presetName))
		{
			return projectilePatternDictionary[presetName].shotsPerSecond;
		}

		return 1f;
	}
	
	
	/// <summary>
	/// Dictionary.Add throws on a repeated key, and the Count check keeps a second call from
	/// re-adding. New entries need a unique key.
	/// </summary>
	void InitialiseActionDictionary()
	{	
		if(actionDictionary.Count==0)
		{
			actionDictionary.Add("routefollow", typeof(AIAction_RouteFollow));
			
			// Squad actions
			actionDictionary.Add("squadfire", 		typeof(AIAction_SquadFire));
			actionDictionary.Add("squadreload", 	typeof(AIAction_SquadReload));
			actionDictionary.Add("squadhit", 		typeof(AIAction_SquadHit));
			actionDictionary.Add("squadintro", 		typeof(AIAction_SquadIntro));
			actionDictionary.Add("cutscene", 		typeof(AIAction_CutsceneCharacterVictory));
			actionDictionary.Add("cutscenedefeat", 	typeof(AIAction_CutsceneCharacterDefeat));
			actionDictionary.Add("cutscenemines", 	typeof(AIAction_CutsceneCharacterMines));
			actionDictionary.Add("trackspawn", typeof(AIAction_TrackSpawnNode));
			actionDictionary.Add("ikhands", typeof(AIAction_IKHands));
			actionDictionary.Add("squadmove", typeof(AIAction_SquadMove));
			actionDictionary.Add("squadmove2", typeof(AIAction_SquadMove2));
			actionDictionary.Add("squadfire2", typeof(AIAction_SquadFire2));
			actionDictionary.Add("squadfire3", typeof(AIAction_SquadFire3));
			actionDictionary.Add("squadsurfacemods", typeof(AIAction_SquadSurfaceMods));
			actionDictionary.Add("fire2", typeof(AIAction_Fire2));
			actionDictionary.Add("squaddeath", typeof(AIAction_SquadDeath));
			actionDictionary.Add("squadslowmo", typeof(AIAction_SquadSlowMo));
			actionDictionary.Add("squadinactive", typeof(AIAction_SquadInactive));
			actionDictionary.Add("squadrunon", typeof(AIAction_SquadRunOn));
			actionDictionary.Add("squadteleport", typeof(AIAction_SquadTeleport));
			actionDictionary.Add("squaddebugweapons", typeof(AIAction_DebugWeapons));
			
			// Hubs Actions
			actionDictionary.Add("uisquadfire", 		typeof(AIAction_UISquadFire));
			actionDictionary.Add("uisquadidle", 		typeof(AIAction_UISquadIdle));
			
			// Mech Actions
			actionDictionary.Add("mechbossfire", 		typeof(AIAction_MechBossFire));
			actionDictionary.Add("mechbossmove",		typeof(AIAction_MechBossMove));
			actionDictionary.Add("mechbossdeath", 		typeof(AIAction_MechBossDeath));
			
			// Weapon actions
			actionDictionary.Add("mechweapon", 			typeof(AIAction_MechWeapon));
			
			actionDictionary.Add("minedeployer",		typeof(AIAction_TurretMineDeployer));
			actionDictionary.Add("mineinactive", 		typeof(AIAction_MineInactive));
			actionDictionary.Add("mineactive", 			typeof(AIAction_MineActive));
			actionDictionary.Add("mineexplode", 		typeof(AIAction_MineExplode));
			
			// Turret actions
			actionDictionary.Add("turretinactiveas",	typeof(AIAction_TurretInactiveAS2));
			actionDictionary.Add("turretfire", 			typeof(AIAction_TurretFire));
			actionDictionary.Add("turretdeath", 		typeof(AIAction_TurretDeath));
			actionDictionary.Add("turretbehaviour", 	typeof(AIAction_TurretBehaviour));
			actionDictionary.Add("turrethit", 			typeof(AIAction_TurretHit));
			actionDictionary.Add("multiaction", 		typeof(AIAction_Multibehaviour));
			actionDictionary.Add("turretmultiaction", 	typeof(AIAction_TurretMultiBehaviour));
			
			// Heli-Assault
			actionDictionary.Add("helimove", typeof(AIAction_HeliAssaultMove));
			actionDictionary.Add("heliattack", typeof(AIAction_HeliAssaultAttack));
			actionDictionary.Add("heliintro", typeof(AIAction_HeliAssaultTakeOff));

			actionDictionary.Add("flymove", typeof(AIAction_FlyCharacterMove));

			// base actions
			actionDictionary.Add("brain",		typeof(AIAction_SetBrainProperties));
			actionDictionary.Add("fire",		typeof(AIAction_Fire));
			actionDictionary.Add("death",		typeof(AIAction_Death));
			actionDictionary.Add("deathragdoll", typeof(AIAction_DeathRagdoll));
			actionDictionary.Add("hit",			typeof(AIAction_Hit));
			actionDictionary.Add("moveto",		typeof(AIAction_MoveTo));
			actionDictionary.Add("patrol",		typeof(AIAction_Patrol));
			actionDictionary.Add("intro",		typeof(AIAction_Intro));
			actionDictionary.Add("teleport",		typeof(AI_ActionTeleportSpawn));
			actionDictionary.Add("strafe",		typeof(AIAction_Strafe));
			
			// overriden
			actionDictionary.Add("rungun",		typeof(AIAction_RunAndGun));
			
			// cleanup
			actionDictionary.Add("deleteoffscreen",	typeof(AIAction_DeleteOffscreen));
			
			// special
			actionDictionary.Add("intropvp",		typeof(AIAction_IntroPVP));
		}
	}

	// Json data

	public static int EnumerateData()
	{
		// A constant 2, the same count as the files LoadData requests.
		return 2;
	}

	public static void LoadData()
	{
		// Each callback replaces the whole static list. Preset lookups made before a callback runs
		// find no data.
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2 ("AIBehaviour.JSON", (string data) => aiBehaviour = data.ToObject<List<AIBehaviourData>, ListAIBehaviourData>(ZALVATIAJson.JsonLib.UnityJson));
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2 ("ProjectilePatterns.JSON", (string data) => projectilePatterns = data.ToObject<List<ProjectilePattern>, ListProjectilePattern>(ZALVATIAJson.JsonLib.UnityJson));
	}

	/// <summary>
	/// Works in place on the caller's list. Example: ["a|b", "PRESET:x"] first becomes ["",
	/// "PRESET:x", "a", "b"]. Each entry is then rebuilt token by token with a trailing space, with
	/// "PRESET:x" replaced by preset "x". Because a preset was found, the whole list is decoded
	/// again, so presets may themselves contain '|' or further PRESET: tokens. The recursion ends
	/// on a pass that finds none.
	/// </summary>
	public void DecodeAIStrings(ref List<string> aiList)
	{
		string presetString = "PRESET:";
		bool foundPresets = false;
		List<string> cutIntoLine = new List<string>();
		int i=0;
		
		// try to split by '|' first
		for(i=0;i<aiList.Count;i++)
		{
			// A line with '|' is blanked and its non-empty pieces queue up for the end of the
			// list. "a||b" yields just "a" and "b".
			if( aiList[i].Contains("|")==true )
			{

				string[] cutList = aiList[i].Split('|');
				aiList[i] = string.Empty;
				for(int j=0;j<cutList.Length;j++)
				{
					if(cutList[j]!=string.Empty)
					{				
						cutIntoLine.Add(cutList[j]);
					}
				}
			}
		}

		// now we just add the whole cut bits to the end of the list
		for(int j=0;j<cutIntoLine.Count;j++)
		{
			// Appending only after the loop keeps the '|' scan from walking into the pieces it has
			// just added.
			aiList.Add(cutIntoLine[j]);

		}
		cutIntoLine.Clear();
		
		string presetList;
		
		// must do a preset replace as well
		for(i=0;i<aiList.Count;i++)
		{
			presetList = string.Empty;
			// Consecutive spaces give empty tokens, which are dropped. Every kept token gains a
			// trailing space.
			string[] actionStringList 	= aiList[i].Split(' ');
			for(int j=0;j<actionStringList.Length;j++)
			{
				if(actionStringList[j].Trim()!=string.Empty)
				{
					// The prefix match is case-sensitive. The name after it is lowercased by
					// GetBehaviourPreset.
					if( actionStringList[j].StartsWith(presetString) == true )
					{
						foundPresets = true;
						string presetReplace = actionStringList[j].Substring(presetString.Length);
						string preset = MonoSingletonAuto<AIBrainManager>.Instance.GetBehaviourPreset(presetReplace);
						presetList = presetList + preset +" ";
					}
					else
					{
						presetList = presetList + actionStringList[j] +" ";
					}
				}
			}
			
			aiList[i] = presetList;
		}
		
		if(foundPresets==true)
		{
			DecodeAIStrings(ref aiList);
		}
	}
	
	/// <summary>
	/// Turns the text after '=' into the target field's type. Lists are comma-separated: "1,2,3"
	/// gives a List&lt;int&gt; of 1, 2 and 3. Any other reference type yields null.
	/// </summary>
	public object ParseAIActionParameterValue(Type type, string value)
	{
		// Value types go through Convert.ChangeType, which uses the invariant culture's number
		// format.
		if (type.IsValueType)
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);

		// hardcoded types that might not seem to be value types, namely:
		//strings, List<int>, List<float>

		if (type == typeof(string))
			return value;

		if (type == typeof(List<int>)) {
			var valueList = value.Split(',').Select(x => int.Parse (x));
			return new List<int>(valueList);
		}
		if (type == typeof(List<float>)) {
			var valueList = value.Split(',').Select(x => float.Parse (x, CultureInfo.InvariantCulture));
			return new List<float>(valueList);
		}

		return null;
	}

	/// <summary>
	/// Holds one reflected field assignment, parsed from a "field=value" piece, ready to be applied
	/// to many action instances.
	/// </summary>
	public class CachedAIActionParameter
	{
		private FieldInfo fieldInfo;
		private object fieldValue;
		private bool isValid;

		public CachedAIActionParameter(Type actionType, string assignment)
		{
			var assignmentPieces = assignment.Split('='); // this could more easily be done in "compile-time" via a look-up-table

			// Finds public or private instance fields. A name with no matching field leaves the
			// parameter invalid, and it is then dropped by the caller.
			var fieldInfo = actionType.GetField(assignmentPieces[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic); //performance hit

			if (fieldInfo == null) return;

			var fieldValue = MonoSingletonAuto<AIBrainManager>.Instance.ParseAIActionParameterValue(fieldInfo.FieldType, assignmentPieces[1]);

			this.fieldInfo = fieldInfo;
			this.fieldValue = fieldValue;
			isValid = true;
		}

		public bool Valid()
		{
			return isValid;
		}

		/// <summary>
		/// Only meaningful on a valid parameter, since fieldInfo stays null otherwise.
		/// </summary>
		public void SetInstanceParameter(AIAction instance)
		{
			fieldInfo.SetValue(instance, fieldValue);
		}
	}

	/// <summary>
	/// Keyed by the full decoded AI string, so identical strings share one parsed list.
	/// </summary>
	Dictionary<string, List<AIActionParameterCache>> aiActionParameterCache = new Dictionary<string, List<AIActionParameterCache>>();

	/// <summary>
	/// Parses one token of the form key:field=value:field=value. For "fire:range=5", the type is
	/// the one stored under "fire", with one assignment kept if that type has a range field.
	/// </summary>
	public class AIActionParameterCache
	{
		private Type actionType;
		private string actionTypeKey;
		private bool isValid;
		private List<CachedAIActionParameter> actionParameters = new List<CachedAIActionParameter>();


		//this class acts more like a factory for CachedAIActionParameters
		public AIActionParameterCache(string action)
		{
			if (string.IsNullOrEmpty(action))
			{
				return;
			}

			// The first piece is the action key. An unknown key returns early, leaving the cache
			// invalid.
			var pieces = action.Split(':').ToList();

			var piecesEnumerator = pieces.GetEnumerator();

			piecesEnumerator.MoveNext();
			var actionKey = piecesEnumerator.Current;

			if (!MonoSingletonAuto<AIBrainManager>.Instance.actionDictionary.ContainsKey(actionKey))
			{
				return;
			}

			actionType = MonoSingletonAuto<AIBrainManager>.Instance.actionDictionary[actionKey];
			actionTypeKey = actionKey;

			// Every remaining piece becomes a parameter, and pieces naming no field are skipped. A
			// token with only a key is still valid, just with no assignments.
			if (piecesEnumerator.MoveNext())
			{
				var piece = piecesEnumerator.Current;
				while (true)
				{
					var cachedParam = new CachedAIActionParameter(actionType, piece);
					if (cachedParam.Valid())
					{
						actionParameters.Add(cachedParam);
					}

					if (!piecesEnumerator.MoveNext())
					{
						break;
					}
					piece = piecesEnumerator.Current;
				}
			}

			isValid = true;
		}

		public bool Valid()
		{
			return isValid;
		}

		public Type ActionType()
		{
			return actionType;
		}
		
		public string ActionTypeKey()
		{
			return actionTypeKey;
		}
		
		//this sets the parameters on a given AIAction instance (ASSUMED to not be null)
		public void SetInstanceParameters(AIAction instance)
		{
			foreach (var parameter in actionParameters)
			{
				parameter.SetInstanceParameter(instance);
			}
		}
	}

	/// <summary>
	/// Returns the cached list, builds and stores it when addToCache is true, or returns null for
	/// an uncached string.
	/// </summary>
	public List<AIActionParameterCache> GetCachedActionParameters(string aiString, bool addToCache = false)
	{
		List<AIBrainManager.AIActionParameterCache> cachedActionList = null;
		if (aiActionParameterCache.TryGetValue(aiString, out cachedActionList))
		{
			return cachedActionList;
		}

		if (addToCache)
		{
			CacheActionParameters(aiString);
			return aiActionParameterCache[aiString];
		}

		return null;
	}

	public void CacheActionParameters(string aiString)
	{
		// Already cached strings are left as they are, so each string is parsed only once.
		if (GetCachedActionParameters(aiString) != null)
		{
			return;
		}

		aiActionParameterCache[aiString] = BuildActionParametersCache(aiString);
	}

	/// <summary>
	/// Splits on spaces and keeps only valid tokens, so empty tokens (such as the one after
	/// DecodeAIStrings' trailing space) and unknown keys are dropped.
	/// </summary>
	private List<AIActionParameterCache> BuildActionParametersCache(string aiString)
	{
		string[] actionStrings = aiString.Split(' ');
		var aiActionCache = new List<AIActionParameterCache>(actionStrings.Length);

		foreach (var aiStringPart in actionStrings)
		{
			var parameterCache = new AIActionParameterCache(aiStringPart);
			if (parameterCache.Valid())
			{
				aiActionCache.Add(parameterCache);
			}
		}
		return aiActionCache;
	}
}
