using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using ZALVATIA;

/// <summary>
/// Runs missions for the game: finds and checks mission data, starts a mission with the server and
/// builds the running MissionInstance (island, enemy decks, squad), keeps the level timer and the
/// cover point in play, records what happens in the fight (damage, kills, medals, buildings,
/// ammo, abilities), and reports the result when the level ends. It also keeps the player's
/// audio and control settings.
/// </summary>
public sealed class MissionManager : MonoSingletonAuto<MissionManager>
{
	private const int maxSquadMembers = 4;

	private const string prefsMusic = "optionsMusicOn";
	private const string prefsSfx = "optionsSfxOn";
	private const string prefsLeftHand = "optionsLeftHandOn";
	private const string prefsAimAbove = "optionsAimAboveOn";

	/// <summary>
	/// Request data of StartMission: the barracks used and its squad.
	/// </summary>
	private class StartMissionData
	{
		public string B;
		public string[] S;
	}

	#region Static mission state
	private static MissionInstance activeMissionInstance;
	private static CoverPoint activeCoverPoint;
	private static CoverPoint activeCameraCoverPoint;

	private static float levelTime;
	private static float missionTimeElapsed;
	private static bool levelTimePausable = true;
	private static bool levelTimerRunning;

	public static MissionInstance ActiveMissionInstance
	{
		get { return activeMissionInstance; }
	}

	public static CoverPoint ActiveCoverPoint
	{
		get { return activeCoverPoint; }
	}

	public static CoverPoint ActiveCameraCoverPoint
	{
		get { return activeCameraCoverPoint; }
	}
	#endregion

	#region Mission records
	public List<MetaCard> selectedSquadCards = new List<MetaCard>();
	public MetaID barracksIID;

	public float mission_dmgdt;
	public float mission_dmgtk;
	public int mission_slomo;
	public int[] mission_sqdused = new int[maxSquadMembers];

	private int playerKills;
	private Dictionary<string, int> medalRewards = new Dictionary<string, int>();
	private Dictionary<string, int> troopKills = new Dictionary<string, int>();
	private Dictionary<string, float> buildingMaxHealth = new Dictionary<string, float>();
	private Dictionary<string, float> buildingHealth = new Dictionary<string, float>();
	private Dictionary<string, float> buildingAmmo = new Dictionary<string, float>();
	private List<string> abilitiesUsed = new List<string>();

	/// <summary>
	/// A rewarded-ad boost of the mission's resource rewards.
	/// </summary>
	public bool RewardBoostActive { get; set; }
	#endregion

	#region Settings
	private bool gameMusicOn = true;
	private bool gameSfxOn = true;
	private bool leftHandOn = false;
	private bool aimAboveOn = false;

	public bool GameMusicOn
	{
		get { return gameMusicOn; }
		set { gameMusicOn = value; PlayerPrefsHelper.WriteBool(prefsMusic, value); }
	}

	public bool GameSfxOn
	{
		get { return gameSfxOn; }
		set { gameSfxOn = value; PlayerPrefsHelper.WriteBool(prefsSfx, value); }
	}

	public bool LeftHandOn
	{
		get { return leftHandOn; }
		set { leftHandOn = value; PlayerPrefsHelper.WriteBool(prefsLeftHand, value); }
	}

	public bool AimAboveOn
	{
		get { return aimAboveOn; }
		set { aimAboveOn = value; PlayerPrefsHelper.WriteBool(prefsAimAbove, value); }
	}

	/// <summary>
	/// Pauses or resumes the music and sound effect groups to match the settings.
	/// </summary>
	public void UpdateAudioState(bool musicOn, bool sfxOn)
	{
		Fabric.EventManager.Instance.PostEvent("Group_Music", musicOn ? Fabric.EventAction.UnpauseSound : Fabric.EventAction.PauseSound);
		Fabric.EventManager.Instance.PostEvent("Group_SfxALL", sfxOn ? Fabric.EventAction.UnpauseSound : Fabric.EventAction.PauseSound);
	}
	#endregion

	#region Boot
	/// <summary>
	/// Before each boot: the stored settings are read and applied, and no mission runs.
	/// </summary>
	public void PreBoot()
	{
		gameMusicOn = PlayerPrefsHelper.ReadBool(prefsMusic, true);
		gameSfxOn = PlayerPrefsHelper.ReadBool(prefsSfx, true);
		leftHandOn = PlayerPrefsHelper.ReadBool(prefsLeftHand, false);
		aimAboveOn = PlayerPrefsHelper.ReadBool(prefsAimAbove, false);
		ClearMissionInstance();
	}

	/// <summary>
	/// After the boot: the audio follows the settings.
	/// </summary>
	public void OnBoot()
	{
		UpdateAudioState(gameMusicOn, gameSfxOn);
	}

	/// <summary>
	/// Fetches the player's mission progress from the server.
	/// </summary>
	public void OnBoot_Async(Action<bool> del)
	{
		MonoSingletonAuto<ProfileManager>.Instance.RequestAllMissionData(delegate(bool error)
		{
			del(error);
		});
	}
	#endregion

	#region Mission data
	public MetaMissionData FindMission(string missionUID)
	{
		if (MetaMissionsGlobalManager.missions == null || string.IsNullOrEmpty(missionUID))
		{
			return null;
		}
		return MetaMissionsGlobalManager.Find(missionUID);
	}

	/// <summary>
	/// Shown when the mission is in its visible period, the player meets the stage's visibility
	/// requirements, and the stage is not hidden by its play, win or boss limits.
	/// </summary>
	public bool IsMissionVisible(string missionUID)
	{
		MetaMissionData mission = FindMission(missionUID);
		if (mission == null || !mission.IsVisible())
		{
			return false;
		}

		MetaMissionStat stat = MonoSingletonAuto<ProfileManager>.Instance.GetMissionStatOrBlank(missionUID);
		if (mission.stages == null || stat.Stage < 0 || stat.Stage >= mission.stages.Count)
		{
			return false;
		}

		MetaStageData stage = mission.stages[stat.Stage];
		if (stage.visRequirement != null && stage.visRequirement.Length > 0)
		{
			List<string> failed = MonoSingletonAuto<ProfileManager>.Instance.CheckCriteria(stage.visRequirement);
			if (failed != null && failed.Count > 0)
			{
				return false;
			}
		}

		return !stage.Hidden(stat);
	}

	private bool IsPVPMission(string missionUID)
	{
		return MetaConstsManager.metaConsts != null && missionUID == MetaConstsManager.metaConsts.missionUID_pvpEnemy;
	}

	private bool IsBaseTestMission(string missionUID)
	{
		return MetaConstsManager.metaConsts != null && missionUID == MetaConstsManager.metaConsts.missionUID_pvpBaseTest;
	}

	/// <summary>
	/// The cards of the island in view: the PvP opponent's, the running mission's, or the
	/// player's own island.
	/// </summary>
	public static IslandCards GetIslandCards()
	{
		if (MonoSingletonAuto<PVPManager>.Instance.PVPSessionOpen() && MonoSingletonAuto<PVPManager>.Instance.PVPSessionContext().islandCards != null)
		{
			return MonoSingletonAuto<PVPManager>.Instance.PVPSessionContext().islandCards;
		}
		if (activeMissionInstance != null)
		{
			return activeMissionInstance.islandCards;
		}
		return MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true);
	}
	#endregion

	#region Starting a mission
	/// <summary>
	/// The squad of the chosen barracks (the default barracks when none was chosen), in order.
	/// </summary>
	private List<MetaCard> ResolveSquad()
	{
		List<MetaCard> squad = new List<MetaCard>();
		MetaCard barracks = barracksIID != null ? MonoSingletonAuto<ProfileManager>.Instance.FindCard(barracksIID) : null;
		if (barracks == null)
		{
			barracks = MonoSingletonAuto<ProfileManager>.Instance.FindCard(MonoSingletonAuto<SquadManager>.Instance.DefaultBarracksID());
		}

		if (barracks != null && barracks.AssignedIIDs != null)
		{
			foreach (MetaID iid in barracks.AssignedIIDs)
			{
				MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(iid);
				if (card != null && squad.Count < maxSquadMembers)
				{
					squad.Add(card);
				}
			}
		}
		return squad;
	}

	/// <summary>
	/// Tells the server the mission starts (a PvP attack starts its attack timer and heartbeat).
	/// </summary>
	public void RequestStartMission(string missionUID, Action<bool> del)
	{
		selectedSquadCards = ResolveSquad();

		StartMissionData data = new StartMissionData();
		data.B = barracksIID != null ? barracksIID.ToString() : string.Empty;
		data.S = selectedSquadCards.ConvertAll(x => x.IID.ToString()).ToArray();
		string json = JsonMapper.ToJson(data);

		if (IsPVPMission(missionUID))
		{
			MonoSingletonAuto<ProfileManager>.Instance.RequestPvPAttackStart(json, delegate(bool error)
			{
				if (!error)
				{
					MonoSingletonAuto<PVPManager>.Instance.StartPVPAttackTimer(0);
					MonoSingletonAuto<PVPManager>.Instance.EnablePVPHeartbeat(true);
				}
				del(error);
			});
			return;
		}

		MonoSingletonAuto<ProfileManager>.Instance.RequestStartMission(missionUID, json, delegate(bool error)
		{
			del(error);
		});
	}

	/// <summary>
	/// Builds the running mission: the island (the opponent's in PvP, the player's own for a base
	/// test, the stage's otherwise), its enemy decks, and the squad's deck. Fails when the mission
	/// or the PvP opponent is unknown.
	/// </summary>
	public void RequestProceedMission(string missionUID, Action<bool> del)
	{
		ResetMissionRecords();
		if (selectedSquadCards == null || selectedSquadCards.Count == 0)
		{
			selectedSquadCards = ResolveSquad();
		}

		MetaMissionData missionData = FindMission(missionUID);
		MetaMissionStat stat = MonoSingletonAuto<ProfileManager>.Instance.GetMissionStatOrBlank(missionUID);

		IslandCards islandCards = null;
		MissionDecks decks = null;
		bool pvp = IsPVPMission(missionUID);
		bool baseTest = IsBaseTestMission(missionUID);

		if (pvp)
		{
			PVPSessionContext context = MonoSingletonAuto<PVPManager>.Instance.PVPSessionContext();
			if (context == null || context.islandCards == null)
			{
				del(true);
				return;
			}
			islandCards = context.islandCards;
			decks = context.missionDecks;
		}
		else if (baseTest)
		{
			islandCards = new IslandCards(0);
		}
		else
		{
			if (missionData == null)
			{
				del(true);
				return;
			}
			islandCards = new IslandCards(missionData, stat.Stage);
		}

		if (decks == null)
		{
			decks = new MissionDecks();
			MonoSingletonAuto<EnemyDeckManager>.Instance.BuildEnemyDecks(decks, islandCards.Cards("building"));
		}

		List<string> squadDeck = MonoSingletonAuto<SquadManager>.Instance.BuildSquadDeck(selectedSquadCards, 0);
		decks.AddEnemyDeck("squad", new EnemyDeck("squad", squadDeck, false));

		MissionInstance instance = new MissionInstance(missionUID, missionData, stat, islandCards, decks);
		instance.isPVPMission = pvp;
		instance.isLocalBaseTestMission = baseTest;
		activeMissionInstance = instance;

		del(false);
	}

	public void ClearMissionInstance()
	{
		activeMissionInstance = null;
		activeCoverPoint = null;
		activeCameraCoverPoint = null;
		RewardBoostActive = false;
	}

	private void ResetMissionRecords()
	{
		mission_dmgdt = 0f;
		mission_dmgtk = 0f;
		mission_slomo = 0;
		mission_sqdused = new int[maxSquadMembers];
		playerKills = 0;
		medalRewards.Clear();
		troopKills.Clear();
		buildingMaxHealth.Clear();
		buildingHealth.Clear();
		buildingAmmo.Clear();
		abilitiesUsed.Clear();
		missionTimeElapsed = 0f;
		levelTimerRunning = false;
	}
	#endregion

	#region Ending a mission
	/// <summary>
	/// Reports the finished level to the server with everything recorded in it; a PvP attack
	/// also stops its heartbeat and closes the session.
	/// </summary>
	public void RequestEndMission(LevelController.LevelExitReason reason, Action<bool> del)
	{
		levelTimerRunning = false;
		MetaEndMissionData data = BuildEndMissionData(reason);
		string json = JsonMapper.ToJson(abilitiesUsed);

		if (activeMissionInstance != null && activeMissionInstance.isPVPMission)
		{
			MonoSingletonAuto<PVPManager>.Instance.EnablePVPHeartbeat(false);
			MonoSingletonAuto<ProfileManager>.Instance.RequestPvPAttackEnd(data, json, delegate(bool error)
			{
				MonoSingletonAuto<PVPManager>.Instance.ClosePVPSession();
				del(error);
			});
			return;
		}

		MonoSingletonAuto<ProfileManager>.Instance.RequestEndMission(data, json, delegate(bool error)
		{
			del(error);
		});
	}

	private MetaEndMissionData BuildEndMissionData(LevelController.LevelExitReason reason)
	{
		int damagePercent = CalculateDamagePercent();

		MetaEndMissionData data = new MetaEndMissionData();
		data.Hash = activeMissionInstance != null ? activeMissionInstance.missionUID : string.Empty;
		data.Stage = (activeMissionInstance != null && activeMissionInstance.missionStat != null) ? activeMissionInstance.missionStat.Stage : 0;
		data.Won = reason == LevelController.LevelExitReason.missionComplete;
		data.Reason = reason.ToString();
		data.Damage = damagePercent;
		data.Stars = DamageToStars(damagePercent);
		data.Time = missionTimeElapsed;
		data.Barracks = barracksIID != null ? barracksIID.ToString() : string.Empty;
		data.Squad = selectedSquadCards.ConvertAll(x => x.IID.ToString()).ToArray();
		data.SquadUsed = (int[])mission_sqdused.Clone();
		data.DamageDealt = mission_dmgdt;
		data.DamageTaken = mission_dmgtk;
		data.SlowMo = mission_slomo;
		data.Kills = playerKills;
		data.Medals = new Dictionary<string, int>(medalRewards);
		data.TroopKills = new Dictionary<string, int>(troopKills);
		data.BuildingHealth = new Dictionary<string, float>(buildingHealth);
		data.BuildingAmmo = new Dictionary<string, float>(buildingAmmo);
		data.Abilities = abilitiesUsed.ToArray();
		return data;
	}
	#endregion

	#region Recording the fight
	/// <summary>
	/// A hit on a troop (squad member or enemy); a troop brought from an attribute that dies
	/// counts as a kill of that attribute's troops.
	/// </summary>
	public void RegisterTroopHit(float maxHealth, float health, string attackerElement, string receiverElement, string attributeFID)
	{
		if (health <= 0f)
		{
			string key = string.IsNullOrEmpty(attributeFID) ? receiverElement : attributeFID;
			int count;
			troopKills.TryGetValue(key, out count);
			troopKills[key] = count + 1;
		}
	}

	public void RegisterMedalReward(int medalCount, string element)
	{
		int count;
		medalRewards.TryGetValue(element, out count);
		medalRewards[element] = count + medalCount;
	}

	/// <summary>
	/// Keeps each building's maximum and current health, which the damage percent is made of.
	/// </summary>
	public void RegisterBuildingHit(MetaID buildingIID, float maxHealth, float health, string attackerElement)
	{
		if (buildingIID == null)
		{
			return;
		}
		string key = buildingIID.ToString();
		buildingMaxHealth[key] = maxHealth;
		buildingHealth[key] = Mathf.Max(0f, health);
	}

	/// <summary>
	/// A building's ammo as a fraction 0..1: as recorded in this mission, else as on its card.
	/// </summary>
	public float GetAbsBuildingAmmoPercent(MetaID buildingIID)
	{
		float ammo;
		if (buildingIID != null && buildingAmmo.TryGetValue(buildingIID.ToString(), out ammo))
		{
			return ammo;
		}

		IslandCards islandCards = GetIslandCards();
		MetaCard card = (islandCards != null && buildingIID != null) ? islandCards.Card(buildingIID) : null;
		return card != null ? card.AssignedAmmo() / 100f : 1f;
	}

	public void RegisterAbsBuildingAmmoPercent(MetaID buildingIID, float ammoPercent)
	{
		if (buildingIID != null)
		{
			buildingAmmo[buildingIID.ToString()] = Mathf.Clamp01(ammoPercent);
		}
	}

	public void RegisterAbilityUsed(string abilityID)
	{
		if (!string.IsNullOrEmpty(abilityID) && !abilitiesUsed.Contains(abilityID))
		{
			abilitiesUsed.Add(abilityID);
		}
	}

	public void ClearAbilityUsedList()
	{
		abilitiesUsed.Clear();
	}

	/// <summary>
	/// The player's own fire killed an enemy.
	/// </summary>
	public void OnPlayerHitEnemy()
	{
		playerKills++;
	}

	/// <summary>
	/// Share of the island's building hit points destroyed, 0..100: buildings not hit yet count
	/// with their full card hit points.
	/// </summary>
	public int CalculateDamagePercent()
	{
		float total = 0f;
		float destroyed = 0f;

		IslandCards islandCards = GetIslandCards();
		MetaCard[] buildings = islandCards != null ? islandCards.Cards("building") : null;
		if (buildings != null)
		{
			foreach (MetaCard card in buildings)
			{
				string key = card.IID != null ? card.IID.ToString() : null;
				float max;
				if (key != null && buildingMaxHealth.TryGetValue(key, out max))
				{
					total += max;
					destroyed += max - buildingHealth[key];
				}
				else
				{
					BuildingCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
					if (def != null && def.hitPoints > 0)
					{
						total += def.hitPoints;
					}
				}
			}
		}

		if (total <= 0f)
		{
			return 0;
		}
		return Mathf.Clamp(Mathf.FloorToInt(100f * destroyed / total), 0, 100);
	}

	/// <summary>
	/// Stars for a damage percent: one per threshold of MetaConsts.damageToStars reached, at most
	/// three.
	/// </summary>
	public int DamageToStars(int percentDamage)
	{
		int[] thresholds = MetaConstsManager.metaConsts != null ? MetaConstsManager.metaConsts.damageToStars : null;
		if (thresholds == null)
		{
			return 0;
		}

		int stars = 0;
		foreach (int threshold in thresholds)
		{
			if (percentDamage >= threshold)
			{
				stars++;
			}
		}
		return Mathf.Min(stars, 3);
	}

	/// <summary>
	/// The reward multiplier of the ad boost (PvP and PvE have their own).
	/// </summary>
	public float RewardBoostAmount
	{
		get
		{
			if (MetaConstsManager.metaConsts == null)
			{
				return 1f;
			}
			bool pvp = activeMissionInstance != null && activeMissionInstance.isPVPMission;
			float boost = pvp ? MetaConstsManager.metaConsts.advertPvPResourceBoost : MetaConstsManager.metaConsts.advertPvEResourceBoost;
			return boost > 0f ? boost : 1f;
		}
	}
	#endregion

	#region Cover points and stages
	public static void NewActionStage(ActionStage stage)
	{
		MonoSingletonAuto<ActionStageManager>.Instance.SetTokenizingStage(stage);
	}

	public static void NewCoverPointCamera(CoverPoint coverPoint)
	{
		activeCameraCoverPoint = coverPoint;
		EventManager.BroadcastEvent("OnNewCoverPointCamera", coverPoint, new CoverPointEventArgs(coverPoint));
	}

	public static void NewCoverPoint(CoverPoint coverPoint)
	{
		activeCoverPoint = coverPoint;
		EventManager.BroadcastEvent("OnNewCoverPoint", coverPoint, new CoverPointEventArgs(coverPoint));
	}

	public static void CoverPointComplete(CoverPoint coverPoint)
	{
		EventManager.BroadcastEvent("OnCoverPointComplete", coverPoint, new CoverPointEventArgs(coverPoint));
	}

	public static void EndCoverPoint(CoverPoint coverPoint)
	{
		EventManager.BroadcastEvent("OnEndCoverPoint", coverPoint, new CoverPointEventArgs(coverPoint));
		if (activeCoverPoint == coverPoint)
		{
			activeCoverPoint = null;
		}
	}
	#endregion

	#region Level timer
	/// <summary>
	/// Starts the level's clock at the given seconds. A pausable clock stops with game time; one
	/// that is not (a PvP attack, timed by the server) runs on real time.
	/// </summary>
	public static void SetLevelTime(float seconds, bool pausable)
	{
		levelTime = Mathf.Max(0f, seconds);
		levelTimePausable = pausable;
		missionTimeElapsed = 0f;
		levelTimerRunning = true;
	}

	/// <summary>
	/// Counts the clock down; at zero the level ends out of time.
	/// </summary>
	public static void UpdateLevelTimer()
	{
		if (!levelTimerRunning)
		{
			return;
		}

		float delta = levelTimePausable ? Time.deltaTime : Time.unscaledDeltaTime;
		missionTimeElapsed += delta;
		levelTime = Mathf.Max(0f, levelTime - delta);

		if (levelTime <= 0f)
		{
			TimeUp();
		}
	}

	private static void TimeUp()
	{
		levelTimerRunning = false;
		if (MonoSingletonAuto<GunSquadGameController>.ValidInstance())
		{
			MonoSingletonAuto<GunSquadGameController>.Instance.SetMode(GunSquadGameController.GameMode.Complete);
		}
		LevelController.EndLevel(LevelController.LevelExitReason.missionFail_timeOut);
	}

	/// <summary>
	/// A boss got away: the time is up at once.
	/// </summary>
	public static void ForceBossTimeLimitUp()
	{
		levelTime = 0f;
		if (levelTimerRunning)
		{
			TimeUp();
		}
	}

	public static float GetLevelTime()
	{
		return levelTime;
	}

	/// <summary>
	/// "m:ss", e.g. 125 seconds gives "2:05"; part seconds round up so the clock shows 0:00 only at
	/// the end.
	/// </summary>
	public static string GetLevelTimeAsString()
	{
		int seconds = Mathf.CeilToInt(levelTime);
		return string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
	}

	public static float MissionTimeElapsed()
	{
		return missionTimeElapsed;
	}
	#endregion
}
