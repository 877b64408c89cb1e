using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;

/// <summary>
/// Makes and keeps the level's characters: reads the enemy definitions (which asset each enemy
/// type uses at each level) and the enemy deck sets, loads the characters of the mission's decks,
/// and spawns the next card of a spawn's deck as a character with its health, weapons, damage
/// and AI. It limits how many enemies are alive at once, removes the ones flagged for removal,
/// and works out medals and weapon damage.
/// </summary>
public sealed class EnemyManager : MonoSingletonAuto<EnemyManager>
{
	private const int maxActiveEnemies = 12;
	private const string assetContext = "Enemies";

	public class ListEnemyDefinition
	{
		public List<EnemyDefinition> data;
	}

	public class ListEnemyDeckSet
	{
		public List<EnemyDeckSet> data;
	}

	/// <summary>Prefab of the crown shown on leaderboard leaders.</summary>
	public Transform crownPrefab;

	private Dictionary<string, EnemyDefinition> enemyDefinitions = new Dictionary<string, EnemyDefinition>();
	private Dictionary<string, EnemyDeckSet> deckSets = new Dictionary<string, EnemyDeckSet>();

	private static List<EnemyBaseController> activeEnemies = new List<EnemyBaseController>();
	private List<string> loadedAssetKeys = new List<string>();

	#region Data
	public int EnumerateData()
	{
		return 2;
	}

	public void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("EnemyDefinitions.JSON", delegate(string data)
		{
			enemyDefinitions = new Dictionary<string, EnemyDefinition>();
			List<EnemyDefinition> list = ZALVATIAJson.ToObject<List<EnemyDefinition>, ListEnemyDefinition>(data, ZALVATIAJson.JsonLib.UnityJson);
			if (list != null)
			{
				foreach (EnemyDefinition def in list)
				{
					enemyDefinitions[def.friendlyID] = def;
				}
			}
		});

		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("EnemyDeckSets.JSON", delegate(string data)
		{
			deckSets = new Dictionary<string, EnemyDeckSet>();
			List<EnemyDeckSet> list = ZALVATIAJson.ToObject<List<EnemyDeckSet>, ListEnemyDeckSet>(data, ZALVATIAJson.JsonLib.UnityJson);
			if (list != null)
			{
				foreach (EnemyDeckSet set in list)
				{
					deckSets[set.deckSetID] = set;
				}
			}
		});
	}

	/// <summary>
	/// The decks of a deck set at a building level, as card tokens by deck name. The set
	/// "name:LVLn" is used when it exists, else "name". Each deck entry is
	/// "deckName=token;token;..."; a token without a kind gets the given one ("enemy").
	/// Null when the set is unknown.
	/// </summary>
	public Dictionary<string, IList<string>> GetTokenizedImportEnemyDeck(string deckSet, string defaultKind, int level)
	{
		EnemyDeckSet set;
		if (string.IsNullOrEmpty(deckSet) ||
			(!deckSets.TryGetValue(deckSet + ":LVL" + level, out set) && !deckSets.TryGetValue(deckSet, out set)))
		{
			return null;
		}

		Dictionary<string, IList<string>> result = new Dictionary<string, IList<string>>();
		if (set.decks == null)
		{
			return result;
		}

		foreach (string deck in set.decks)
		{
			int equals = deck.IndexOf('=');
			if (equals <= 0)
			{
				continue;
			}

			string deckName = deck.Substring(0, equals).Trim();
			List<string> tokens = new List<string>();
			foreach (string raw in deck.Substring(equals + 1).Split(';'))
			{
				string token = raw.Trim();
				if (token.Length == 0)
				{
					continue;
				}

				// The kind is the part before the first ':' of the first field.
				string first = token.Split('|')[0];
				if (!first.Contains(":"))
				{
					token = defaultKind + ":" + token;
				}
				tokens.Add(token);
			}
			result[deckName] = tokens;
		}
		return result;
	}

	public string ArchetypeFromSkinID(string skinID)
	{
		CharacterSkinDefinition skin = string.IsNullOrEmpty(skinID) ? null : MonoSingletonAuto<CharacterManager>.Instance.SkinDefinition(skinID);
		return skin != null ? skin.archetypeID : skinID;
	}

	/// <summary>
	/// Hit points one medal is worth for this enemy: its entry in hitPointsToMedals
	/// ("name:hp"), else hitPointsPerMedal.
	/// </summary>
	public float HitPointsPerMedal(EnemyCard card)
	{
		MetaConsts consts = MetaConstsManager.metaConsts;
		float perMedal = consts != null && consts.hitPointsPerMedal > 0 ? consts.hitPointsPerMedal : 100f;

		if (consts != null && consts.hitPointsToMedals != null && card != null)
		{
			foreach (string entry in consts.hitPointsToMedals)
			{
				string[] split = entry.Split(':');
				float value;
				if (split.Length == 2 && split[0] == card.name && float.TryParse(split[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) && value > 0f)
				{
					return value;
				}
			}
		}
		return perMedal;
	}
	#endregion

	#region Assets
	/// <summary>
	/// The game asset key ("SK:skin" or "PF:prefab") of the card's character at a level: from its
	/// enemy definition, else from its skin, else from the first skin of its archetype.
	/// </summary>
	public string AssetKey(EnemyCard card, int level)
	{
		EnemyDefinition def;
		if (enemyDefinitions.TryGetValue(card.name, out def))
		{
			return def.AssetInfoForLevel(level, 1);
		}

		if (!string.IsNullOrEmpty(card.skinID))
		{
			return "SK:" + card.skinID;
		}

		IList<CharacterSkinDefinition> skins = MonoSingletonAuto<CharacterManager>.Instance.SkinDefinitions();
		if (skins != null)
		{
			foreach (CharacterSkinDefinition skin in skins)
			{
				if (skin.archetypeID == card.name)
				{
					return "SK:" + skin.friendlyID;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Loads the characters of every card the mission's spawners can draw (and the squad's).
	/// </summary>
	public IEnumerator LoadEnemies_Async()
	{
		MissionInstance mission = MissionManager.ActiveMissionInstance;
		if (mission == null || mission.MissionDecks == null)
		{
			yield break;
		}

		List<string> keys = new List<string>();
		List<string> deckNames = new List<string>(mission.MissionDecks.AssetDeckNames());
		deckNames.Add("squad");
		foreach (string deckName in deckNames)
		{
			EnemyDeck deck = mission.MissionDecks.GetEnemyDeck(deckName);
			if (deck == null)
			{
				continue;
			}
			foreach (EnemyCard card in deck.AllCards())
			{
				string key = AssetKey(card, 0);
				if (!string.IsNullOrEmpty(key) && !keys.Contains(key) && !loadedAssetKeys.Contains(key))
				{
					keys.Add(key);
				}
			}
		}

		int pending = 0;
		foreach (string key in keys)
		{
			IGameAssetFactory factory = MonoSingletonAuto<GameAssetManager>.Instance.GetAssetFactory(key, assetContext);
			if (factory == null)
			{
				continue;
			}
			pending++;
			loadedAssetKeys.Add(key);
			factory.Load(delegate(bool err) { pending--; });
		}

		while (pending > 0)
		{
			yield return null;
		}
	}

	public IEnumerator UnloadEnemies_Async()
	{
		KillAllActiveEnemies();
		activeEnemies.Clear();

		int pending = 0;
		foreach (string key in loadedAssetKeys)
		{
			IGameAssetFactory factory = MonoSingletonAuto<GameAssetManager>.Instance.GetAssetFactory(key, assetContext);
			if (factory != null)
			{
				pending++;
				factory.Unload(delegate(bool err) { pending--; });
			}
		}
		loadedAssetKeys.Clear();

		while (pending > 0)
		{
			yield return null;
		}
	}
	#endregion

	#region Spawning
	public static void ClearEnemyList()
	{
		activeEnemies.Clear();
	}

	public void RemoveEnemy(EnemyBaseController enemy)
	{
		activeEnemies.Remove(enemy);
	}

	private int LivingEnemyCount()
	{
		int count = 0;
		foreach (EnemyBaseController enemy in activeEnemies)
		{
			if (enemy != null && !enemy.isFriendly && !enemy.IsDead())
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// A spawn may make a character when it is armed and free; an enemy spawn also needs room
	/// under the cap of living enemies.
	/// </summary>
	public bool CanSpawn(EnemyBaseSpawn spawn)
	{
		if (spawn == null || !spawn.isArmed || spawn.enemy != null)
		{
			return false;
		}
		return spawn is PlayerBaseSpawn || LivingEnemyCount() < maxActiveEnemies;
	}

	/// <summary>
	/// The next card of the named deck: from the map editor's decks while its cards are in use,
	/// the PvP opponent's, or the running mission's.
	/// </summary>
	private EnemyCard PullEnemyCard(string deckName)
	{
		if (MonoSingletonAuto<MapEditorManager>.Instance.EditorCardsEnabled())
		{
			return MonoSingletonAuto<MapEditorManager>.Instance.PullEnemyCard(deckName);
		}

		PVPSessionContext context = MonoSingletonAuto<PVPManager>.Instance.PVPSessionContext();
		if (context != null && context.missionDecks != null && context.missionDecks.GetEnemyDeck(deckName) != null)
		{
			return context.PullEnemyCard(deckName);
		}

		MissionInstance mission = MissionManager.ActiveMissionInstance;
		if (mission != null && mission.MissionDecks != null)
		{
			return mission.MissionDecks.PullEnemyCard(deckName);
		}
		return null;
	}

	/// <summary>
	/// Makes the next character of the spawn's deck at the spawn: body, health and damage
	/// receiver, weapons with their damage, equipment, target marker and AI. The squad (isPlayer)
	/// fights with the player's buffs, enemies with the opponent's. False when nothing could be
	/// spawned.
	/// </summary>
	public bool SpawnEnemy(EnemyBaseSpawn spawn, bool isPlayer)
	{
		if (!CanSpawn(spawn))
		{
			return false;
		}

		EnemyCard card = PullEnemyCard(spawn.enemyDeck);
		if (card == null)
		{
			return false;
		}

		int level = 0;
		if (spawn.buildingOwner != null && spawn.buildingOwner.GetBuildingCardDefinition() != null)
		{
			level = spawn.buildingOwner.GetBuildingCardDefinition().level;
		}

		IGameAssetInstance instance = null;
		string assetKey = AssetKey(card, level);
		if (!string.IsNullOrEmpty(assetKey))
		{
			IGameAssetFactory factory = MonoSingletonAuto<GameAssetManager>.Instance.GetAssetFactory(assetKey, assetContext);
			if (factory != null)
			{
				instance = factory.Instantiate();
			}
		}

		if (instance == null || instance.GameObject() == null)
		{
			// No art for the card: a blank character, with the animator every character asset has.
			GameObject blank = new GameObject(card.name);
			blank.AddComponent<Animator>();
			instance = blank.AddComponent<PrefabInstance>();
		}
		GameObject obj = instance.GameObject();
		obj.transform.position = spawn.transform.position;
		obj.transform.rotation = spawn.transform.rotation;
		if (!isPlayer)
		{
			SceneManager.AddToPartition(obj.transform, PartitionID.Enemy);
		}
		obj.SetActive(true);

		Health health = Helper.GetOrAddComponent<Health>(obj);
		EnemyBaseController controller = Helper.GetOrAddComponent<EnemyBaseController>(obj);
		AIBrain brain = Helper.GetOrAddComponent<AIBrain>(obj);

		controller.healthComponent = health;
		controller.aiBrain = brain;
		controller.InitialiseFromCard(card, spawn);
		controller.isFriendly = isPlayer;

		brain.spawnNode = spawn;
		brain.enemyCard = card;
		brain.archetypeName = card.name;
		brain.ownerBuilding = spawn.buildingOwner;
		brain.enemyLoyalty = isPlayer ? EnemyTargetManager.Loyalty.Attacker : EnemyTargetManager.Loyalty.Defender;
		brain.SetupOwnerInfo();

		AddWeapons(controller, card, isPlayer, spawn.buildingOwner);

		string equipmentID = card.GetEquipmentID();
		if (!string.IsNullOrEmpty(equipmentID))
		{
			GameObject equipment = MonoSingletonAuto<WeaponManager>.Instance.CreateEquipment(equipmentID);
			if (equipment != null)
			{
				controller.AttachEquipmentToBone(equipment.transform, string.Empty, equipmentID);
			}
		}

		TargetMarker marker = TargetMarker.AddTargetMarker(controller);
		marker.targetType = isPlayer ? TargetMarker.TargetType.Squad : TargetMarker.TargetType.EnemyTroop;
		marker.ownerObj = obj;

		brain.SetAIActionFromSpawnNode(spawn, card);
		brain.PostWeaponAdd();
		brain.PostSpawn();

		spawn.enemy = obj;
		spawn.enemyController = controller;
		activeEnemies.Add(controller);

		PlayerBaseSpawn playerSpawn = spawn as PlayerBaseSpawn;
		if (playerSpawn != null)
		{
			playerSpawn.OnSpawn(controller, instance);
		}
		return true;
	}

	private void AddWeapons(EnemyBaseController controller, EnemyCard card, bool isPlayer, BuildingController ownerBuilding)
	{
		int slot = 0;
		foreach (string weaponID in card.weaponIDs)
		{
			WeaponDatabase.WeaponInstance weaponInstance = WeaponDatabase.CreateWeaponInstance(weaponID);
			if (weaponInstance == null)
			{
				continue;
			}

			Weapon.OwnerType ownerType = isPlayer ? Weapon.OwnerType.PlayerAI : Weapon.OwnerType.Enemy;
			GameObject weaponObj = MonoSingletonAuto<WeaponManager>.Instance.CreateWeapon(weaponInstance, ownerType, controller.GetCharacterTypeMask());
			if (weaponObj == null)
			{
				continue;
			}

			controller.AddWeapon(weaponObj.transform);
			WeaponProjectile wp = weaponObj.GetComponent<WeaponProjectile>();
			if (wp != null)
			{
				wp.attackSource = isPlayer ? (Weapon.AttackSource)((int)Weapon.AttackSource.Crew_Slot0 + Mathf.Min(slot, 2)) : Weapon.AttackSource.Enemy;
			}

			float dps = slot == 0 ? card.DPSMin : card.DPSMax;
			SetWeaponDPS(weaponObj, dps, weaponInstance.GetDamageElement(),
				new string[] { isPlayer ? "SquadAttack" : "EnemyAttack" },
				card.damageWeaponString,
				isPlayer ? DamageHandlerBase.Owner.Player : DamageHandlerBase.Owner.Enemy,
				isPlayer ? null : ownerBuilding);
			slot++;
		}
	}

	/// <summary>
	/// Gives the weapon an attacker that does the given damage per second: each shot does the
	/// DPS divided by shots per second (and projectiles per shot), changed by the owner's damage
	/// buffs of the given kinds (the building's keys and boosters apply to enemy weapons).
	/// </summary>
	public static void SetWeaponDPS(GameObject weaponObj, float dps, DamageHandlerBase.DamageElement element, string[] modifyTypes, string damageWeaponString, DamageHandlerBase.Owner owner, BuildingController ownerBuilding)
	{
		if (weaponObj == null)
		{
			return;
		}
		WeaponProjectile wp = weaponObj.GetComponent<WeaponProjectile>();
		if (wp == null || wp.WeaponDBInstance == null)
		{
			return;
		}

		DamageAttacker attacker = new DamageAttacker();
		attacker.SetOwner(owner);

		if (ownerBuilding != null)
		{
			BuildingCardDefinition def = ownerBuilding.GetBuildingCardDefinition();
			if (def != null)
			{
				if (!string.IsNullOrEmpty(def.buildingSubType)) attacker.activeKeys[def.buildingSubType.ToUpper()] = true;
				if (!string.IsNullOrEmpty(def.buildingType)) attacker.activeKeys[def.buildingType.ToUpper()] = true;
			}
		}

		string damageString = damageWeaponString ?? string.Empty;
		if (modifyTypes != null)
		{
			foreach (string modifyType in modifyTypes)
			{
				damageString = MonoSingletonAuto<BuffManager>.Instance.ModifyDamageString(damageString, modifyType, attacker, wp, false, ownerBuilding);
			}
		}

		float shotsPerSecond = wp.GetBulletsPerSecond() * Mathf.Max(1, wp.WeaponDBInstance.blastCount);
		float perShot = shotsPerSecond > 0f ? dps / shotsPerSecond : dps;

		attacker.ParseAttacker(element, perShot, damageString, wp);
		attacker.ParseConditionStrings();
		attacker.UpdateConditions(0);
		wp.attackDamageHandler = attacker;
	}

	/// <summary>
	/// The defenders of the fight die without rewards (a building has fallen).
	/// </summary>
	public void KillAllActiveEnemies()
	{
		foreach (EnemyBaseController enemy in new List<EnemyBaseController>(activeEnemies))
		{
			if (enemy == null || enemy.isFriendly || enemy.IsDead())
			{
				continue;
			}

			HitInfo hitInfo = new HitInfo();
			hitInfo.damageType = HitInfo.DamageType.RemoveHit;
			hitInfo.noXP = true;
			hitInfo.hitPoint = enemy.transform.position;
			hitInfo.SetDamage(Mathf.Max(enemy.GetHealth(), 1f) * 10f);
			enemy.ApplyHitDamage(hitInfo);
		}
	}

	/// <summary>
	/// Characters flagged for removal are taken out.
	/// </summary>
	private void Update()
	{
		for (int i = activeEnemies.Count - 1; i >= 0; i--)
		{
			EnemyBaseController enemy = activeEnemies[i];
			if (enemy == null)
			{
				activeEnemies.RemoveAt(i);
			}
			else if (enemy.IsFlaggedForRemoval())
			{
				enemy.DestroyEnemyAndWeapons();
			}
		}
	}
	#endregion

	#region Target HUDs
	/// <summary>
	/// Puts the special-event marker over the target, following it.
	/// </summary>
	public static void CreateSpecialEventTargetHUD(GameObject target, Vector3 offset)
	{
		CharController character = target != null ? target.GetComponent<CharController>() : null;
		if (character == null || character.targetHUD != null || !MonoSingleton<GameResourceHolder>.ValidInstance())
		{
			return;
		}

		GameObject prefab = MonoSingleton<GameResourceHolder>.Instance.GetReferencedPrefab("HUD_SpecialEventTarget");
		if (prefab == null)
		{
			return;
		}

		GameObject hud = Instantiate(prefab);
		hud.transform.parent = target.transform;
		hud.transform.localPosition = offset + Vector3.up * 2f;
		character.targetHUD = hud;
	}

	public static void RemoveTargetHUD(CharController character)
	{
		if (character != null && character.targetHUD != null)
		{
			Destroy(character.targetHUD);
			character.targetHUD = null;
		}
	}
	#endregion
}
