/*
 * Shows one character on a menu stage, either as a cosmetic skin from a skin factory or as a full
 * enemy spawned from a card through a PlayerBaseSpawn child. SetSkin and SpawnCharacter start
 * coroutines that load assets, create the model, place it at stagePosition and report through a
 * callback. The transform, trigger and visibility methods then act on whichever of skinInstance or
 * enemyInstance exists. SetWeaponPose stores values that Update writes to the animator until it
 * holds them. ReleaseSkin and Release undo a spawn and move the gym weight back under this object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterViewer : MonoBehaviour
{
	/// <summary>
	/// Hashes are computed once; the two FullBody entries are full-path state hashes compared with
	/// nameHash in SetLevelUpTrigger.
	/// </summary>
	public static int animID_LevelUpTrigger = UnityEngine.Animator.StringToHash("LevelUpTrigger");
	public static int animID_Weapon = UnityEngine.Animator.StringToHash("Weapon");
	public static int animID_Random = UnityEngine.Animator.StringToHash("Random");
	public static int animID_TutorialLeftTrigger = UnityEngine.Animator.StringToHash("TutorialLeftTrigger");
	public static int animID_TutorialRightTrigger = UnityEngine.Animator.StringToHash("TutorialRightTrigger");
	public static int animID_SelectTrigger = UnityEngine.Animator.StringToHash("SelectTrigger");
	public static int animID_Evo = UnityEngine.Animator.StringToHash("EvoBool");
	public static int animState_LevelUpEnter = UnityEngine.Animator.StringToHash("FullBody.LevelUpEnter");
	public static int animState_LevelUpLoop = UnityEngine.Animator.StringToHash("FullBody.LevelUpLoop");
	public static int animID_RewardTrigger = UnityEngine.Animator.StringToHash("RewardTrigger");
	public static int animID_ExitTutorialTrigger = UnityEngine.Animator.StringToHash("ExitTutorialTrigger");

	public GameObject stagePosition;

	public GameObject viewCamera;

	public Layers layerID;

	/// <summary>
	/// Set by SetSkin_Async; the getters prefer it over enemyInstance when both exist.
	/// </summary>
	private CharacterSkinInstance skinInstance;

	/// <summary>
	/// Factory that created skinInstance; ReleaseSkin hands the instance back to it, so both are
	/// cleared together.
	/// </summary>
	private CharacterSkinFactory skinFactory;

	private EnemyBaseController enemyInstance;

	private GameObject weaponGO;

	/// <summary>
	/// Cached GYM_Weight object; it can be moved onto an enemy's prop bone, so it must be moved
	/// back under this viewer before that model is destroyed.
	/// </summary>
	private GameObject weightGO;

	private float poseWeapon;

	private float poseRandom;

	/// <summary>
	/// While true, Update writes the pose parameters each frame; it is cleared once the animator
	/// reads them back.
	/// </summary>
	private bool poseRefreshOnUpdate;

	private bool poseIsActive;

	private bool poseEvo;

	private Action onPoseIsActive;

	/// <summary>
	/// Maps a skin's archetype ID to a UI animator controller name; an archetype not listed uses
	/// the default entry.
	/// </summary>
	private Dictionary<string, string> uiArchetypeAnimMap = new Dictionary<string, string>{
		{ "default", "SQUADUI_HEVY" },
		{ "archetypeTANK", "SQUADUI_TANK" },
		{ "archetypeHEVY", "SQUADUI_HEVY" },
		{ "archetypeFEML", "SQUADUI_FEML" },
		{ "archetypeSLIM", "SQUADUI_HEVY" }
	};

	public void SetSkin(string skinID, string skinColour, string weaponID, Action<bool> del)
	{
		StartCoroutine(SetSkin_Async(skinID, skinColour, del, weaponID));
	}

	/// <summary>
	/// The getters read from the skin if present, otherwise the enemy, otherwise return zero (one
	/// for scale).
	/// </summary>
	public Vector3 GetSkinPosition()
	{
		if (skinInstance != null)
		{
			return skinInstance.transform.localPosition;
		}
		if (enemyInstance != null)
		{
			return enemyInstance.gameObject.transform.localPosition;
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Unlike the getters, the setters write to both models when both exist.
	/// </summary>
	public void SetSkinPosition(Vector3 newValue)
	{
		if (skinInstance != null)
		{
			skinInstance.transform.localPosition = newValue;
		}
		if (enemyInstance != null)
		{
			enemyInstance.gameObject.transform.localPosition = newValue;
		}
	}

	public Vector3 GetSkinRotation()
	{
		if (skinInstance != null)
		{
			return skinInstance.transform.localEulerAngles;
		}
		if (enemyInstance != null)
		{
			return enemyInstance.gameObject.transform.localEulerAngles;
		}
		return Vector3.zero;
	}

	public void SetSkinRotation(Vector3 newValue)
	{
		if (skinInstance != null)
		{
			skinInstance.transform.localEulerAngles = newValue;
		}
		if (enemyInstance != null)
		{
			enemyInstance.gameObject.transform.localEulerAngles = newValue;
		}
	}

	/// <summary>
	/// Only the skin is moved to the layer; an enemy keeps the layer set in SpawnCharacter_Async.
	/// </summary>
	public void SetSkinLayer(int layer, bool recursive)
	{
		if (skinInstance != null)
		{
			Helper.SetLayer(skinInstance.gameObject, layer, recursive);
		}
	}

	public Vector3 GetSkinScale()
	{
		if (skinInstance != null)
		{
			return skinInstance.transform.localScale;
		}
		if (enemyInstance != null)
		{
			return enemyInstance.gameObject.transform.localScale;
		}
		return Vector3.one;
	}

	public bool GetPoseIsActive()
	{
		return poseIsActive;
	}

	public void SetSkinScale(Vector3 newValue)
	{
		if (skinInstance != null)
		{
			skinInstance.transform.localScale = newValue;
		}
		if (enemyInstance != null)
		{
			enemyInstance.gameObject.transform.localScale = newValue;
		}
	}

	/// <summary>
	/// Expects a skin or enemy to exist. While looping it restarts the loop from the start; during
	/// the enter state it does nothing; otherwise it fires the trigger. Repeated calls therefore
	/// replay the loop instead of queuing triggers.
	/// </summary>
	public void SetLevelUpTrigger()
	{
		Animator animator = Animator();
		if (animator.GetCurrentAnimatorStateInfo(0).nameHash == animState_LevelUpLoop)
		{
			animator.Play(animState_LevelUpLoop, -1, 0f);
		}
		else if (animator.GetCurrentAnimatorStateInfo(0).nameHash != animState_LevelUpEnter)
		{
			animator.SetTrigger(animID_LevelUpTrigger);
		}
	}

	public void SetRewardTrigger()
	{
		Animator().SetTrigger(animID_RewardTrigger);
	}

	private Animator Animator()
	{
		if (skinInstance != null)
		{
			return skinInstance.Animator();
		}
		if (enemyInstance != null)
		{
			return enemyInstance.AssetInstance().Animator();
		}
		return null;
	}

	/// <summary>
	/// Tutorial triggers only reach a skin, not a spawned enemy.
	/// </summary>
	public void SetTutorialTrigger(bool left)
	{
		if (skinInstance != null && skinInstance.Animator() != null)
		{
			if (left)
			{
				skinInstance.Animator().SetTrigger(animID_TutorialLeftTrigger);
			}
			else
			{
				skinInstance.Animator().SetTrigger(animID_TutorialRightTrigger);
			}
		}
	}

	public void SetExitTutorialTrigger()
	{
		if (skinInstance != null && skinInstance.Animator() != null)
		{
			skinInstance.Animator().SetTrigger(animID_ExitTutorialTrigger);
		}
	}

	/// <summary>
	/// Expects a loaded skin.
	/// </summary>
	public void SetSelectTrigger()
	{
		skinInstance.Animator().SetTrigger(animID_SelectTrigger);
	}

	public void SetVisibility(bool visible)
	{
		if (skinInstance != null && skinInstance.Renderers() != null)
		{
			foreach (Renderer renderer in skinInstance.Renderers())
			{
				renderer.enabled = visible;
			}
		}
	}

	/// <summary>
	/// Only records the request. Update applies it once the animator is initialised, poseIsActive
	/// stays false until then, and onPoseIsActive runs once when the values are confirmed.
	/// </summary>
	public void SetWeaponPose(float weapon, float random, Action onPoseIsActive = null, bool evo = false)
	{
		poseWeapon = weapon;
		poseRandom = random;
		poseEvo = evo;
		poseRefreshOnUpdate = true;
		poseIsActive = false;
		this.onPoseIsActive = onPoseIsActive;
	}

	public EnemyBaseController EnemyInstance()
	{
		return enemyInstance;
	}

	public void Update()
	{
		if (poseRefreshOnUpdate)
		{
			Animator animator = Animator();
			if (animator != null && animator.isInitialized)
			{
				animator.SetFloat(animID_Weapon, poseWeapon);
				animator.SetFloat(animID_Random, poseRandom);
				animator.SetBool(animID_Evo, poseEvo);
				// Reading the values back confirms the animator holds them; if any differ the flag
				// stays set and the next frame tries again. For example, SetWeaponPose(2, 0.5f)
				// stops refreshing once Weapon reads 2 and Random reads 0.5.
				if (animator.GetFloat(animID_Weapon) == poseWeapon && animator.GetFloat(animID_Random) == poseRandom && animator.GetBool(animID_Evo) == poseEvo)
				{
					poseRefreshOnUpdate = false;
					poseIsActive = true;
					if (onPoseIsActive != null)
					{
						onPoseIsActive();
					}
				}
				// Runs on every pending frame, including the one that succeeds, so the weight
				// follows the evo flag.
				if (poseEvo)
				{
					AttachWeight();
				}
				else
				{
					RemoveWeight();
				}
			}
		}
	}

	/// <summary>
	/// The weight is moved back under this viewer before the skin is destroyed so it is not
	/// destroyed along with the model; it is hidden afterwards.
	/// </summary>
	public void ReleaseSkin()
	{
		poseRefreshOnUpdate = false;
		poseIsActive = false;
		if (weightGO != null)
		{
			weightGO.transform.parent = base.gameObject.transform;
		}
		if (skinInstance != null)
		{
			skinFactory.Destroy(skinInstance);
			skinInstance = null;
			skinFactory = null;
		}
		if (weaponGO != null)
		{
			ZALVATIA.SceneManager.ObjectPools.Destroy(weaponGO);
			weaponGO = null;
		}
		if (weightGO != null)
		{
			weightGO.SetActive(value: false);
		}
	}

	/// <summary>
	/// The enemy branch hides the weight itself before the enemy and its weapons are destroyed.
	/// </summary>
	public void Release()
	{
		if (skinInstance != null)
		{
			ReleaseSkin();
		}
		if (enemyInstance != null)
		{
			if (weightGO != null)
			{
				weightGO.transform.parent = base.gameObject.transform;
				weightGO.SetActive(value: false);
			}
			ReleaseEnemyInstance();
		}
	}

	/// <summary>
	/// Takes the factory from the UI asset cache when that manager exists, otherwise from the game
	/// asset manager under an SK:-prefixed key. Either way it yields one frame at a time until the
	/// load callback fires.
	/// </summary>
	private IEnumerator SetSkin_Async(string skinID, string skinColour, Action<bool> del, string weaponID)
	{
		bool complete = false;
		if (MonoSingleton<UIAssetManager>.ValidInstance())
		{
			MonoSingleton<UIAssetManager>.Instance.SkinFactoryCache().GetSkinFactory(skinID, delegate(CharacterSkinFactory fac)
			{
				complete = true;
				skinFactory = fac;
			});
			while (!complete)
			{
				yield return null;
			}
		}
		else
		{
			skinFactory = MonoSingletonAuto<GameAssetManager>.Instance.GetAssetFactory("SK:" + skinID) as CharacterSkinFactory;
			skinFactory.Load(delegate
			{
				complete = true;
			});
			while (!complete)
			{
				yield return null;
			}
		}
		// Created on this viewer's layer with the requested colour, and centred on stagePosition.
		skinInstance = skinFactory.Instantiate((int)layerID, skinColour);
		skinInstance.transform.parent = stagePosition.transform;
		skinInstance.transform.localPosition = Vector3.zero;
		CharacterSkinDefinition characterSkinDefinition = MonoSingletonAuto<CharacterManager>.Instance.SkinDefinition(skinID);
		// If no skin definition is found, animControllerName stays empty and the controller lookup is made with
		// an empty name.
		string animControllerName = string.Empty;
		// For example, archetypeTANK gives SQUADUI_TANK, while an archetype missing from the map
		// gives SQUADUI_HEVY through the default entry.
		if (characterSkinDefinition != null && !uiArchetypeAnimMap.TryGetValue(characterSkinDefinition.archetypeID, out animControllerName))
		{
			animControllerName = uiArchetypeAnimMap["default"];
		}
		RuntimeAnimatorController runtimeAnimatorController = MonoSingletonAuto<GameAssetManager>.Instance.AnimController(animControllerName);
		// With no controller found, the skin keeps the controller it was created with.
		if (runtimeAnimatorController != null)
		{
			skinInstance.Animator().runtimeAnimatorController = runtimeAnimatorController;
		}
		// Clears any queued level-up trigger, and turns root motion off so clips don't move the
		// model away from the stage.
		skinInstance.Animator().ResetTrigger(animID_LevelUpTrigger);
		skinInstance.Animator().applyRootMotion = false;
		// The weapon is registered before SpawnWeapon uses it; the callback receives true whether
		// or not a weapon was given.
		yield return StartCoroutine(MonoSingletonAuto<WeaponManager>.Instance.AddCharacterViewerWeaponAsync(weaponID));
		if (!string.IsNullOrEmpty(weaponID))
		{
			weaponGO = SpawnWeapon(weaponID);
		}
		del(obj: true);
	}

	/// <summary>
	/// Collects the projectile IDs of the weapon's member weapons, skipping those without one, and
	/// yields until the projectile manager reports them loaded.
	/// </summary>
	private IEnumerator LoadProjectiles(string weaponID)
	{
		WeaponDatabase.WeaponDBItem weapon = WeaponDatabase.GetWeaponByID(weaponID);
		List<string> projectiles = new List<string>();
		foreach (string wID in weapon.AllWeapons())
		{
			WeaponDatabase.WeaponDBItem memberWeapon = WeaponDatabase.GetWeaponByID(wID);
			if (!string.IsNullOrEmpty(memberWeapon.projectileID))
			{
				projectiles.Add(memberWeapon.projectileID);
			}
		}
		bool done = false;
		MonoSingletonAuto<ProjectileManager>.Instance.LoadProjectiles(projectiles, delegate
		{
			done = true;
		});
		while (!done)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Creates the weapon as enemy-owned and makes its renderers, inactive ones included, cast but
	/// not receive shadows. It expects a WeaponProjectile component, whose right-hand locator sets
	/// the grip offset.
	/// </summary>
	public GameObject SpawnWeapon(string weaponId)
	{
		WeaponDatabase.WeaponInstance weaponInstance = WeaponDatabase.CreateWeaponInstance(weaponId);
		GameObject weaponObject = MonoSingletonAuto<WeaponManager>.Instance.CreateWeapon(weaponInstance, Weapon.OwnerType.Enemy, 0);
		if (weaponObject != null)
		{
			Renderer[] weaponRenderers = weaponObject.GetComponentsInChildren<Renderer>(includeInactive: true);
			foreach (Renderer renderer in weaponRenderers)
			{
				renderer.castShadows = true;
				renderer.receiveShadows = false;
			}
			WeaponProjectile weaponProjectile = weaponObject.GetComponent<WeaponProjectile>();
			if (weaponProjectile.rightHandLocator != null)
			{
				AttachWeaponToPropBone(weaponObject.transform, weaponProjectile.rightHandLocator.transform);
			}
			else
			{
				AttachWeaponToPropBone(weaponObject.transform, null);
			}
		}
		return weaponObject;
	}

	/// <summary>
	/// Finds GYM_Weight once and caches it. For an enemy, the weight is parented to the R_Hand_Prop
	/// bone with an identity local transform and the bone's layer, and weapons under that bone are
	/// hidden so only the weight shows. For a skin it is only shown.
	/// </summary>
	public void AttachWeight()
	{
		if (weightGO == null)
		{
			weightGO = Helper.FindInChildren(base.gameObject, "GYM_Weight");
		}
		if (weightGO != null)
		{
			weightGO.SetActive(value: true);
			if (enemyInstance != null)
			{
				CharacterSkinInstance characterSkinInstance = enemyInstance.AssetInstance() as CharacterSkinInstance;
				Transform propBone = characterSkinInstance.AvatarRoot().FindBone("R_Hand_Prop");
				weightGO.transform.parent = propBone;
				weightGO.transform.localPosition = Vector3.zero;
				weightGO.transform.localRotation = Quaternion.identity;
				weightGO.transform.localScale = Vector3.one;
				Helper.SetLayer(weightGO, propBone.gameObject.layer);
				Weapon[] propWeapons = propBone.GetComponentsInChildren<Weapon>();
				foreach (Weapon weapon in propWeapons)
				{
					weapon.gameObject.SetActive(value: false);
				}
			}
		}
	}

	/// <summary>
	/// Reverses AttachWeight: hides the weight and reactivates the prop-bone weapons, searching
	/// inactive children because AttachWeight disabled them. The weight keeps its current parent.
	/// </summary>
	public void RemoveWeight()
	{
		if (weightGO == null)
		{
			weightGO = Helper.FindInChildren(base.gameObject, "GYM_Weight");
		}
		if (weightGO != null)
		{
			weightGO.SetActive(value: false);
			if (enemyInstance != null)
			{
				CharacterSkinInstance characterSkinInstance = enemyInstance.AssetInstance() as CharacterSkinInstance;
				Transform propBone = characterSkinInstance.AvatarRoot().FindBone("R_Hand_Prop");
				Weapon[] propWeapons = propBone.GetComponentsInChildren<Weapon>(includeInactive: true);
				foreach (Weapon weapon in propWeapons)
				{
					weapon.gameObject.SetActive(value: true);
				}
			}
		}
	}

	/// <summary>
	/// Uses the first R_Hand_Prop found under the stage, falling back to this viewer. Negating the
	/// locator's position puts a locator that is a direct child on the bone: a locator at (0, 0.1,
	/// 0) places the weapon at (0, -0.1, 0).
	/// </summary>
	public void AttachWeaponToPropBone(Transform weaponT, Transform rightHandLocator)
	{
		Transform propBone = SearchHierarchyForBone(stagePosition.transform, "R_Hand_Prop");
		if (propBone != null)
		{
			weaponT.parent = propBone;
		}
		else
		{
			weaponT.parent = base.transform;
		}
		weaponT.gameObject.SetActive(value: true);
		if (rightHandLocator != null)
		{
			weaponT.localPosition = -rightHandLocator.localPosition;
		}
		else
		{
			weaponT.localPosition = Vector3.zero;
		}
		weaponT.localRotation = Quaternion.identity;
		weaponT.localScale = new Vector3(1f, 1f, 1f);
		// Takes the layer of the chosen parent so the weapon renders with the model it is attached
		// to.
		int layer = weaponT.parent.gameObject.layer;
		Helper.SetLayer(weaponT.gameObject, layer);
	}

	/// <summary>
	/// Depth-first: the node is checked before its children, and the first match in child order is
	/// returned.
	/// </summary>
	public Transform SearchHierarchyForBone(Transform current, string name)
	{
		if (current.name == name)
		{
			return current;
		}
		for (int i = 0; i < current.childCount; i++)
		{
			Transform bone = SearchHierarchyForBone(current.GetChild(i), name);
			if (bone != null)
			{
				return bone;
			}
		}
		return null;
	}

	/// <summary>
	/// Edits shared materials, so every renderer using the same material also switches its outline
	/// keyword from off to on.
	/// </summary>
	public void SetTutorialShaderKeywords()
	{
		Renderer[] renderers = base.transform.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in renderers)
		{
			Material sharedMaterial = renderer.sharedMaterial;
			if ((bool)sharedMaterial)
			{
				string[] shaderKeywords = sharedMaterial.shaderKeywords;
				List<string> keywordList = new List<string>(shaderKeywords);
				keywordList.Remove("OUTLINE_OFF");
				keywordList.Add("OUTLINE_ON");
				sharedMaterial.shaderKeywords = keywordList.ToArray();
			}
		}
	}

	public void SpawnCharacter(MetaCard card, Action<bool> del)
	{
		StartCoroutine(SpawnCharacter_Async(card, del));
	}

	/// <summary>
	/// Spawns the card's unit through the PlayerBaseSpawn child using a one-card deck. The callback
	/// gets true at once when no spawner exists, and false after a spawn.
	/// </summary>
	private IEnumerator SpawnCharacter_Async(MetaCard card, Action<bool> del)
	{
		PlayerBaseSpawn spawnerComponent = GetComponentInChildren<PlayerBaseSpawn>(includeInactive: true);
		if (spawnerComponent == null)
		{
			del(obj: true);
			yield break;
		}
		// Overrides the spawner's own AI setup with this action string.
		spawnerComponent.aiActions = "brain:loyalty=Attacker:animSet=SquadUI:healthHUD=true uisquadfire uisquadidle";
		spawnerComponent.aiActionOverride = true;
		List<string> spawnDeck = MonoSingletonAuto<SquadManager>.Instance.BuildSquadDeck(new List<MetaCard> { card }, 0);
		EnemyDeck deck = new EnemyDeck("viewer", spawnDeck, randomDrawDeck: false);
		// The deck is registered under the same name that is given to the spawner below; editor
		// cards are enabled only for the duration of the spawn.
		MonoSingletonAuto<MapEditorManager>.Instance.AddEnemyDeck("viewer", deck);
		MonoSingletonAuto<MapEditorManager>.Instance.SetEditorCardsEnabled(state: true);
		spawnerComponent.enemyDeck = "viewer";
		// The card is pulled to read its primary weapon, so that weapon and its projectiles are
		// loaded before the unit spawns.
		EnemyCard enemyCard = deck.PullCard();
		string primaryWeaponID = enemyCard.GetPrimaryWeaponID();
		yield return StartCoroutine(MonoSingletonAuto<WeaponManager>.Instance.AddCharacterViewerWeaponAsync(primaryWeaponID));
		yield return StartCoroutine(LoadProjectiles(primaryWeaponID));
		EnemyBaseController enemyController = null;
		// The callback captures the spawned controller. The loop waits frame by frame until it
		// arrives, then the callback is cleared and the spawner hidden so no further unit is
		// spawned.
		spawnerComponent.SetSpawnCallback(delegate(EnemyBaseController ec)
		{
			enemyController = ec;
		});
		spawnerComponent.SetPlayerSpawn();
		spawnerComponent.gameObject.SetActive(value: true);
		while (enemyController == null)
		{
			yield return Core.WaitForEndOfFrame;
		}
		enemyController.SetRender(state: true);
		enemyController.transform.position = stagePosition.transform.position;
		Helper.SetLayer(enemyController.gameObject, 31);
		spawnerComponent.SetSpawnCallback(null);
		spawnerComponent.gameObject.SetActive(value: false);
		enemyInstance = enemyController;
		MonoSingletonAuto<MapEditorManager>.Instance.SetEditorCardsEnabled(state: false);
		del(obj: false);
	}

	/// <summary>
	/// Destroys the enemy with its weapons and clears the spawner's reference to it.
	/// </summary>
	private void ReleaseEnemyInstance()
	{
		enemyInstance.DestroyEnemyAndWeapons();
		PlayerBaseSpawn spawnerComponent = GetComponentInChildren<PlayerBaseSpawn>(includeInactive: true);
		spawnerComponent.enemy = null;
	}
}
