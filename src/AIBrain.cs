/*
 * Runs one AI-controlled character by holding a set of AIAction objects built from a
 * space-separated action string, weighing them each frame and driving the winner. Update picks the
 * highest-weighted action through EvaluateActions, activates it before deactivating the previous
 * one, and then updates the actions whose weight clears the threshold set by that winning weight.
 * Setup is ordered: SetupOwnerInfo caches the owner components, and InitialiseActions or
 * SetAIActions then builds the actions from cached parameters. The brain also keeps path-following
 * state over the spawn node's position points, screen-space position, look-at IK, fire-warning
 * fade, camera weighting and sync with an owning building.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Globalization;
using UnityEngine;

public sealed class AIBrain : MonoBehaviour, IPauseable
{
	public bool debugProblems;

	public CharBaseSpawn spawnNode;

	public PVPEnemyTriggerMarker pvpTriggerMarker;

	public EnemyCard enemyCard;

	public AIBrain.EnemyType enemyType;

	public EnemyTargetManager.Loyalty enemyLoyalty;

	/// <summary>
	/// Keyed by action type key. It is kept in step with actionListValues by RegisterAIAction,
	/// CleanUpActions and ClearOutActions, so any direct edit must change both collections
	/// together.
	/// </summary>
	private Dictionary<string, AIAction> actionList = new Dictionary<string, AIAction>();

	/// <summary>
	/// The same actions as actionList, held in registration order so per-frame loops can index
	/// them. Registration order also breaks weight ties in EvaluateActions.
	/// </summary>
	private List<AIAction> actionListValues = new List<AIAction>();

	private AIAction activeAction;

	/// <summary>
	/// Actions whose Evaluate returned BACKGROUND, keyed by ActionTokenName. Once added, an entry
	/// stays until SetAIActions or InitialiseActions clears the set, or a FORCE_ACTIVE_NO_OTHERS
	/// result clears it.
	/// </summary>
	private Dictionary<string, AIAction> backgroundActions = new Dictionary<string, AIAction>();

	private List<TargetMarker> targetMarkers = new List<TargetMarker>();

	/// <summary>
	/// Highest non-background weight from the last EvaluateActions. Update reads it to choose which
	/// actions get updated this frame.
	/// </summary>
	private int maximumEvaluatedWeight = -1;

	public List<AIMultiAction> multiActions = new List<AIMultiAction>();

	/// <summary>
	/// Watched by MonitorMultiActionChange; changing it swaps the whole action set to multiActions
	/// at that index on the next Update.
	/// </summary>
	public int multiActionIndex = -1;

	public int previousmultiActionIndex = -1;

	public string actionString = string.Empty;

	public string previousAIString = string.Empty;

	private string activeMultiAction = "NONE";

	private bool firstUpdate = true;

	public bool okToShoot = true;

	public bool okToHitReact = true;

	public bool okToDieReact = true;

	public bool okToDamage = true;

	/// <summary>
	/// Holds a squared distance, not a distance, as written by CalculateClosestBrain.
	/// </summary>
	public float closestBrainProximity = 3.40282347E+38f;

	[NonSerialized]
	public GameObject ownerObject;

	[NonSerialized]
	public CharController ownerChar;

	public string animSetString = string.Empty;

	private bool hasSetupOwnerInfo;

	[NonSerialized]
	public Animator ownerAnim;

	[NonSerialized]
	public EnemyBaseController ownerEnemyController;

	public string archetypeName = string.Empty;

	public bool debugBrainActions;

	public bool updateClosestBrain;

	public AIBrain closestBrain;

	public Transform testAimTracking;

	public bool isBoss;

	public bool isPlayerControlled;

	[NonSerialized]
	public Vector3 vStandPos = Vector3.zero;

	[NonSerialized]
	public Vector3 vStandPosFwd = Vector3.zero;

	[NonSerialized]
	public float standPosAngle;

	[NonSerialized]
	private Vector3 vPreviousPosition = Vector3.zero;

	[NonSerialized]
	public float currentMoveSpeed;

	public int moveToPointIndex;

	/// <summary>
	/// -1 means wrap or clamp against the spawn node's point count; any other value makes
	/// MakePointIndexSafe wrap modulo this count instead.
	/// </summary>
	public int moveToPointLoopCount = -1;

	public AIAction_MoveTo.MovementMode moveMode;

	[NonSerialized]
	public Vector3 vFireAtPos = Vector3.zero;

	public string weaponTypeAnimString = string.Empty;

	public Vector3 vNormalisedScreen = Vector3.zero;

	/// <summary>
	/// A negative value marks the screen size as not yet read. CalculateNormalisedScreenPositon
	/// caches it once on its first call.
	/// </summary>
	private float screenWidth = -1f;

	private float screenHeight = -1f;

	private bool calculatedScreenNorm;

	public AIBrain.NormalisedCalc normaliseCalcFrom;

	public bool countTowardsEnemyCount = true;

	private bool isRendering = true;

	private float lookAtWeight;

	private bool lookAtSet;

	private Vector3 lookAtPosition = Vector3.zero;

	/// <summary>
	/// ActivateFireWarning raises this to 1, and UpdateFireWarning drops it back to 0 every frame,
	/// so a warning lasts only while it is re-raised each frame.
	/// </summary>
	[NonSerialized]
	public float fireWarningTarget;

	[NonSerialized]
	public float fireWarningCounter;

	public BuildingController ownerBuilding;

	public SquadFiring squadFiring = new SquadFiring();

	public SquadAiming squadAiming = new SquadAiming();

	public GunSquadGameController.AliveState aliveState = GunSquadGameController.AliveState.Unset;

	/// <summary>
	/// Raised by IncreaseCameraTargetingWeight up to 1.25 and lowered by
	/// UpdateCameraTargetingWeight down to 0. GetCameraTargetingWeight limits what callers see to
	/// the 0 to 1 range.
	/// </summary>
	public float cameraTargetingWeight;

	public bool iAmActive = true;

	private int testBehaviour;

	public Vector3 vCameraFocusPosition;

	private Transform lookRotationBone;

	private Transform lookTargetingBone;

	private static Dictionary<string, int> afk;

	public static int animVAR_TriggerSpecialAttack = Animator.StringToHash("TriggerSpecialAttack");

	public RuntimeAnimatorController animController
	{
		get;
		private set;
	}

	/// <summary>
	/// Lower-case substrings searched for in the lower-cased archetypeName by SetEnemyType. The
	/// first key found in the name decides the enemy type.
	/// </summary>
	private static Dictionary<string, AIBrain.EnemyType> enemyTypeDecode = new Dictionary<string, AIBrain.EnemyType>
	{
		{
			"feml",
			AIBrain.EnemyType.Female
		},
		{
			"hevy",
			AIBrain.EnemyType.Heavy
		},
		{
			"lght",
			AIBrain.EnemyType.Light
		},
		{
			"tank",
			AIBrain.EnemyType.Tank
		},
		{
			"slim",
			AIBrain.EnemyType.Slim
		},
		{
			"turret",
			AIBrain.EnemyType.Turret
		},
		{
			"mine",
			AIBrain.EnemyType.Mine
		},
		{
			"vehicle",
			AIBrain.EnemyType.Vehicle
		},
		{
			"mech",
			AIBrain.EnemyType.MechBoss
		}
	};

	public void Reset()
	{
		this.isPlayerControlled = false;
	}

	/// <summary>
	/// Links the brain to a building through an EnemyBaseSpawn spawn node, and only then reparents
	/// the owner under that spawn with unit scale. It can fall back to the game controller's active
	/// building, and it always copies the result, which may be null, onto every cached target
	/// marker.
	/// </summary>
	public void SetOwnerBuilding(bool fallbackToActiveBuilding = false)
	{
		if (this.spawnNode)
		{
			EnemyBaseSpawn enemyBaseSpawn = this.spawnNode as EnemyBaseSpawn;
			if (enemyBaseSpawn)
			{
				this.ownerBuilding = enemyBaseSpawn.buildingOwner;
				if (this.ownerBuilding)
				{
					// The reparent happens only when the spawn actually has a building owner. A
					// spawn without one leaves the transform hierarchy untouched.
					this.ownerObject.transform.parent = enemyBaseSpawn.transform;
					this.ownerObject.transform.localScale = Vector3.one;
				}
			}
		}
		if (this.ownerBuilding == null && fallbackToActiveBuilding)
		{
			this.ownerBuilding = MonoSingletonAuto<GunSquadGameController>.Instance.GetActiveBuilding(true);
		}
		for (int i = 0; i < this.targetMarkers.Count; i++)
		{
			this.targetMarkers[i].buildingOwner = this.ownerBuilding;
		}
	}

	/// <summary>
	/// Copies building health into the character, using the building's current health as both
	/// current and full health.
	/// </summary>
	public void SetHealthFromOwnerBuilding()
	{
		if (this.ownerBuilding && this.ownerChar.healthComponent)
		{
			float health = this.ownerBuilding.GetCurrentHealth();
			this.ownerChar.healthComponent.SetFullHealth(health, health);
		}
	}

	/// <summary>
	/// Pushes character health to the building. Max health is passed as -1 unless
	/// initialiseMaxHealth is set, in which case current health doubles as the max.
	/// </summary>
	public void SetBuildingHealthFromAIHealth(bool initialiseMaxHealth = false)
	{
		if (this.ownerBuilding && this.ownerChar.healthComponent)
		{
			float maxHealth = (!initialiseMaxHealth) ? -1f : this.ownerChar.healthComponent.health;
			this.ownerBuilding.SetHealth(this.ownerChar.healthComponent.health, maxHealth);
		}
	}

	public BuildingController OwnerBuilding()
	{
		return this.ownerBuilding;
	}

	public bool isCivilian()
	{
		return false;
	}

	/// <summary>
	/// Disabling the component stops Unity calling Update and LateUpdate, which freezes action
	/// evaluation while paused.
	/// </summary>
	public void OnPause(bool doPause)
	{
		base.enabled = !doPause;
	}

	/// <summary>
	/// Registration with the manager here is undone in OnDestroy.
	/// </summary>
	private void Start()
	{
		MonoSingletonAuto<AIBrainManager>.Instance.AddBrain(this);
		this.firstUpdate = true;
	}

	/// <summary>
	/// Calls OnRemove on every action before both collections are emptied.
	/// </summary>
	private void ClearOutActions()
	{
		for (int i = 0; i < this.actionListValues.Count; i++)
		{
			AIAction action = this.actionListValues[i];
			action.OnRemove();
		}
		this.actionList.Clear();
		this.actionListValues.Clear();
	}

	/// <summary>
	/// Replaces the whole action set. Owner setup runs first because the actions built by
	/// InitialiseActions take this brain as owner, and the old actions are cleared so none survive
	/// from the previous string.
	/// </summary>
	public void SetAIActions(string newActionString)
	{
		this.actionString = newActionString;
		this.SetupOwnerInfo();
		this.ClearOutActions();
		this.InitialiseActions(this.actionString);
		this.activeAction = null;
		this.backgroundActions.Clear();
	}

	public void PostSpawn()
	{
	}

	/// <summary>
	/// Forces the render state off regardless of the cached isRendering flag, then lets each action
	/// react to the newly added weapon.
	/// </summary>
	public void PostWeaponAdd()
	{
		this.SetRender(false, true);
		for (int i = 0; i < this.actionListValues.Count; i++)
		{
			AIAction action = this.actionListValues[i];
			action.PostWeaponAdd();
		}
	}

	/// <summary>
	/// Strips TYPE: tokens and checks them against archetypeName, case-insensitively, by substring.
	/// For example, "TYPE:hevy MoveTo:x=1" with archetype "Enemy_Hevy" passes: it returns true and
	/// the string becomes "MoveTo:x=1 " with a trailing space. A mismatch empties the string and
	/// returns false. A string with no TYPE: token is left as it is and returns false.
	/// </summary>
	public bool VerifyArchetypeMatch(ref string newActionString)
	{
		string typeToken = "TYPE:";
		bool result = false;
		if (newActionString.Contains(typeToken))
		{
			string[] tokens = newActionString.Split(new char[]
			{
				' '
			});
			newActionString = string.Empty;
			for (int i = 0; i < tokens.Length; i++)
			{
				if (tokens[i].Contains(typeToken))
				{
					string archetypeFilter = tokens[i].Substring(typeToken.Length);
					// An empty filter ("TYPE:" alone) counts as a match.
					if (archetypeFilter != string.Empty && !this.archetypeName.ToLower().Contains(archetypeFilter.ToLower()))
					{
						newActionString = string.Empty;
						return false;
					}
					result = true;
				}
				else
				{
					newActionString = newActionString + tokens[i] + " ";
				}
			}
		}
		return result;
	}

	public Vector3 GetCameraFocusPosition()
	{
		return this.vCameraFocusPosition;
	}

	/// <summary>
	/// Does nothing without a spawn. When the spawn overrides AI actions, its single string
	/// replaces the card's list, and one entry is then picked at random.
	/// </summary>
	public void SetAIActionFromSpawnNode(EnemyBaseSpawn spawn, EnemyCard card)
	{
		if (spawn != null)
		{
			List<string> expandedAIStrings = card.expandedAIStrings;
			if (spawn.aiActionOverride)
			{
				expandedAIStrings = new List<string>
				{
					spawn.aiActions
				};
			}
			if (expandedAIStrings.Count > 0)
			{
				this.InitialiseActions(CollectionExtensionMethods.GetRandom<string>(expandedAIStrings));
			}
		}
	}

	/// <summary>
	/// Merges the cached parameter sets into the current actions. An action whose key already
	/// exists is reused and re-parameterised; a missing one is created by reflection from its
	/// cached type. Actions not named in the new string are kept, so callers wanting a clean set go
	/// through SetAIActions.
	/// </summary>
	public void InitialiseActions(string newActionString)
	{
		this.SetEnemyType();
		this.okToHitReact = true;
		List<AIBrainManager.AIActionParameterCache> cachedActionParameters = MonoSingletonAuto<AIBrainManager>.Instance.GetCachedActionParameters(newActionString, true);
		foreach (AIBrainManager.AIActionParameterCache parameterCache in cachedActionParameters)
		{
			AIAction action = null;
			string key = parameterCache.ActionTypeKey();
			// Only one action instance exists per type key, so a second entry with the same key
			// re-applies parameters to the same object.
			if (!this.actionList.TryGetValue(key, out action))
			{
				Type type = parameterCache.ActionType();
				action = (Activator.CreateInstance(type) as AIAction);
				action.SetActionOwnerBrain(this);
				this.RegisterAIAction(key, action);
			}
			parameterCache.SetInstanceParameters(action);
			if (action != null)
			{
				action.InitialiseAction();
			}
		}
		// Active and background state are cleared so the next EvaluateActions starts afresh over
		// the new set.
		this.activeAction = null;
		this.backgroundActions.Clear();
		this.actionString = newActionString;
		this.HandleLateInitialisation();
		this.previousAIString = newActionString;
	}

	/// <summary>
	/// Applies live field edits without rebuilding actions. Tokens look like
	/// "Key:field=value:field=value", for example "MoveTo:speed=2.5:loop=true" sets the float speed
	/// and the bool loop on the existing action for key MoveTo. Fields are found by name through
	/// reflection, and types other than float, bool, int, string and int or float lists are
	/// ignored.
	/// </summary>
	public void UpdateActionVariables(string newActionString)
	{
		string[] tokens = newActionString.Split(new char[]
		{
			' '
		});
		foreach (string token in tokens)
		{
			string[] parts = token.Split(new char[]
			{
				':'
			});
			AIAction action = null;
			for (int j = 0; j < parts.Length; j++)
			{
				// Parts after the first are assignments and apply only once the first part has
				// resolved to an action on this brain.
				if (j != 0)
				{
					if (action != null)
					{
						string[] assignment = parts[j].Split(new char[]
						{
							'='
						});
						if (assignment.Length == 2)
						{
							FieldInfo field = action.GetType().GetField(assignment[0]);
							if (field != null)
							{
								string typeName = field.FieldType.Name;
								switch (typeName)
								{
								case "Single":
									field.SetValue(action, float.Parse(assignment[1], CultureInfo.InvariantCulture));
									break;
								case "Boolean":
									field.SetValue(action, bool.Parse(assignment[1]));
									break;
								case "Int32":
									field.SetValue(action, int.Parse(assignment[1]));
									break;
								case "String":
									field.SetValue(action, assignment[1]);
									break;
								// An int list gets the parsed values appended after its existing
								// entries. A float list is cleared and refilled.
								case "List`1":
								{
									List<int> intList = field.GetValue(action) as List<int>;
									if (intList != null)
									{
										string[] intValues = assignment[1].Split(new char[]
										{
											','
										});
										for (int k = 0; k < intValues.Length; k++)
										{
											intList.Add(int.Parse(intValues[k]));
										}
									}
									else
									{
										List<float> floatList = field.GetValue(action) as List<float>;
										if (floatList != null)
										{
											string[] floatValues = assignment[1].Split(new char[]
											{
												','
											});
											if (floatValues.Length > 0)
											{
												floatList.Clear();
												for (int l = 0; l < floatValues.Length; l++)
												{
													floatList.Add(float.Parse(floatValues[l], CultureInfo.InvariantCulture));
												}
											}
										}
									}
									break;
								}
								}
							}
						}
					}
				}
				else
				{
					// A first part that is not a known action type leaves action null, so the rest
					// of that token is skipped.
					string key = parts[j];
					if (MonoSingletonAuto<AIBrainManager>.Instance.actionDictionary.ContainsKey(key))
					{
						if (!this.actionList.ContainsKey(key))
						{
							// A known action type that this brain does not hold ends processing of
							// this token only; later tokens still run.
							break;
						}
						action = this.actionList[key];
					}
				}
			}
		}
		this.previousAIString = newActionString;
	}

	/// <summary>
	/// Builds the controller asset name from a type suffix plus an optional weapon suffix. For
	/// example, "BASE" for Heavy with weapon "SMG" gives "BASE_HEVY_SMG". Light and the other
	/// unlisted types use the bare name.
	/// </summary>
	public string GetAnimControllerFullName(string animControllerName, AIBrain.EnemyType enemyType)
	{
		string fullName;
		switch (enemyType)
		{
		case AIBrain.EnemyType.Heavy:
			fullName = animControllerName + "_HEVY";
			break;
		case AIBrain.EnemyType.Tank:
			fullName = animControllerName + "_TANK";
			break;
		case AIBrain.EnemyType.Female:
			fullName = animControllerName + "_FEML";
			break;
		case AIBrain.EnemyType.Slim:
			fullName = animControllerName + "_SLIM";
			break;
		case AIBrain.EnemyType.MechBoss:
			// MechBoss ignores the given name, but the weapon suffix is still appended.
			fullName = "MECH_BOSS";
			break;
		default:
			fullName = animControllerName;
			break;
		}
		if (!string.IsNullOrEmpty(fullName) && !string.IsNullOrEmpty(this.weaponTypeAnimString))
		{
			fullName = fullName + "_" + this.weaponTypeAnimString;
		}
		return fullName;
	}

	/// <summary>
	/// Tries the type-specific controller first. If no asset is found, Tank, Female and Slim retry
	/// with the Heavy variant; other types simply keep their current controller.
	/// </summary>
	public void SetAnimController(string animControllerName)
	{
		string animControllerFullName = this.GetAnimControllerFullName(animControllerName, this.enemyType);
		if (this.SetAnimController_Raw(animControllerFullName))
		{
			return;
		}
		switch (this.enemyType)
		{
		case AIBrain.EnemyType.Tank:
		case AIBrain.EnemyType.Female:
		case AIBrain.EnemyType.Slim:
			animControllerFullName = this.GetAnimControllerFullName(animControllerName, AIBrain.EnemyType.Heavy);
			this.SetAnimController_Raw(animControllerFullName);
			break;
		}
	}

	public bool SetAnimController_Raw(string animControllerName)
	{
		if (string.IsNullOrEmpty(animControllerName))
		{
			return false;
		}
		// Asset lookup uses the upper-cased name, so the case of the suffixes and weapon string
		// does not matter.
		RuntimeAnimatorController runtimeAnimatorController = MonoSingletonAuto<GameAssetManager>.Instance.AnimController(animControllerName.ToUpper());
		if (runtimeAnimatorController != null)
		{
			this.SetAnimController(runtimeAnimatorController);
			return true;
		}
		return false;
	}

	public void SetAnimControllerWeaponType(string weaponTypeString)
	{
		this.weaponTypeAnimString = weaponTypeString;
	}

	/// <summary>
	/// Root motion is turned off on the owner animator, and an IKProxy is ensured on the animator's
	/// object.
	/// </summary>
	public void SetAnimController(RuntimeAnimatorController newAnimController)
	{
		if (newAnimController != null)
		{
			this.animController = newAnimController;
			if (this.ownerAnim)
			{
				this.ownerAnim.runtimeAnimatorController = newAnimController;
				this.ownerAnim.applyRootMotion = false;
				this.ownerAnim.gameObject.GetOrAddComponent<IKProxy>();
			}
		}
	}

	private void Awake()
	{
	}

	/// <summary>
	/// Runs once per brain because of hasSetupOwnerInfo. Later calls keep the first owner
	/// components. The look bones are reset here so they are looked up lazily against this owner.
	/// </summary>
	public void SetupOwnerInfo()
	{
		if (!this.hasSetupOwnerInfo)
		{
			this.ownerObject = base.gameObject;
			this.ownerChar = this.ownerObject.GetComponent<CharController>();
			this.ownerAnim = this.FindAnimator();
			this.ownerEnemyController = this.ownerObject.GetComponent<EnemyBaseController>();
			this.squadFiring.Initialise();
			this.squadAiming.Initialise(this.ownerObject);
			this.lookRotationBone = null;
			this.lookTargetingBone = null;
			this.hasSetupOwnerInfo = true;
		}
	}

	/// <summary>
	/// Prefers the animator from the asset instance and falls back to any child animator, including
	/// inactive ones.
	/// </summary>
	private Animator FindAnimator()
	{
		Animator animator = this.AssetInstance().Animator();
		if (animator == null)
		{
			animator = base.GetComponentInChildren<Animator>(true);
		}
		return animator;
	}

	/// <summary>
	/// Horizontal speed in units per second from the frame's position change.
	/// SetInitialMoveToTransforms resets vPreviousPosition so a teleport is not read as speed.
	/// </summary>
	private void CalculateCurrentMoveSpeed()
	{
		Vector3 delta = base.transform.position - this.vPreviousPosition;
		delta.y = 0f;
		this.vPreviousPosition = base.transform.position;
		this.currentMoveSpeed = delta.magnitude / Time.deltaTime;
	}

	/// <summary>
	/// Per-frame bookkeeping such as the alive state, multi-action swap, fire warning, building
	/// link, screen position and closest brain runs even while the owner object is inactive. Action
	/// evaluation and updates run only while it is active.
	/// </summary>
	private void Update()
	{
		this.vCameraFocusPosition = this.ownerChar.transform.position;
		this.aliveState = MonoSingletonAuto<GunSquadGameController>.Instance.GetAIBrainAliveState(this);
		this.MonitorMultiActionChange();
		this.UpdateFireWarning();
		if (this.OwnerBuilding() == null)
		{
			this.SetOwnerBuilding(false);
		}
		this.CalculateNormalisedScreenPositon(AIBrain.NormalisedCalc.Unset);
		if (this.updateClosestBrain)
		{
			this.CalculateClosestBrain();
		}
		if (!this.ownerObject.activeSelf)
		{
			return;
		}
		this.CalculateCurrentMoveSpeed();
		// The previous winner is captured before evaluation so a change of winner can be detected.
		AIAction previousAction = this.activeAction;
		this.CleanUpActions();
		this.EvaluateActions();
		if (this.activeAction != null)
		{
			// The new action is activated before the old one is deactivated, so the deactivating
			// action runs after the new one has started.
			if (this.activeAction != previousAction)
			{
				this.activeAction.ActivateAction();
				if (previousAction != null)
				{
					previousAction.DeactivateAction();
				}
			}
			this.activeAction.updateStates |= AIAction.ActionUpdateState.ActiveUpdate;
			if (this.activeAction.LogicController() != null)
			{
				this.activeAction.LogicController().UpdateController();
			}
		}
		// High winning weights restrict updates to actions at or above that tier and return early.
		// On these paths background actions are not run and the camera weight does not decay.
		if (this.maximumEvaluatedWeight >= (int)AIAction.ActionWeights.FORCE_ACTIVE_NO_OTHERS)
		{
			this.DoActionUpdates((int)AIAction.ActionWeights.FORCE_ACTIVE_NO_OTHERS);
			return;
		}
		if (this.maximumEvaluatedWeight >= (int)AIAction.ActionWeights.FORCE_ACTIVE)
		{
			this.DoActionUpdates((int)AIAction.ActionWeights.FORCE_ACTIVE);
			return;
		}
		if (this.maximumEvaluatedWeight == (int)AIAction.ActionWeights.INTRO)
		{
			this.DoActionUpdates((int)AIAction.ActionWeights.INTRO);
			return;
		}
		// Normal path: every action with weight at least -1 is updated. Background actions are
		// then activated and updated every frame.
		this.DoActionUpdates(-1);
		foreach (AIAction backgroundAction in this.backgroundActions.Values)
		{
			if (backgroundAction.LogicController() != null)
			{
				backgroundAction.ActivateAction();
				backgroundAction.LogicController().UpdateController();
			}
		}
		this.UpdateCameraTargetingWeight();
	}

	/// <summary>
	/// Decays at the camera manager's drop rate per second and never falls below 0.
	/// </summary>
	public void UpdateCameraTargetingWeight()
	{
		this.cameraTargetingWeight -= MonoSingletonAuto<CameraManager>.Instance.cameraTargetingWeightDropRate * Time.deltaTime;
		this.cameraTargetingWeight = Mathf.Max(this.cameraTargetingWeight, 0f);
	}

	/// <summary>
	/// The 1.25 cap lets the stored weight sit above 1 for a while. Callers still read 1 until it
	/// decays below that.
	/// </summary>
	public void IncreaseCameraTargetingWeight()
	{
		float maxWeight = 1.25f;
		this.cameraTargetingWeight += MonoSingletonAuto<CameraManager>.Instance.cameraTargetingWeightRiseRate * Time.deltaTime;
		this.cameraTargetingWeight = Mathf.Min(this.cameraTargetingWeight, maxWeight);
	}

	public float GetCameraTargetingWeight()
	{
		float weight = ZALVATIA.Math.Limit(this.cameraTargetingWeight, 0f, 1f);
		return weight;
	}

	/// <summary>
	/// The updateStates flags were reset to Update in EvaluateActions. This adds AwakeUpdate only
	/// for actions with positive weight, while every qualifying action is still given
	/// UpdateFromBrain.
	/// </summary>
	private void DoActionUpdates(int minimumWeight = -1)
	{
		for (int i = 0; i < this.actionListValues.Count; i++)
		{
			AIAction action = this.actionListValues[i];
			if (action.actionWeight >= (float)minimumWeight)
			{
				if (action.actionWeight > 0f)
				{
					action.updateStates |= AIAction.ActionUpdateState.AwakeUpdate;
				}
				action.UpdateFromBrain();
			}
		}
	}

	public void UpdateAiming()
	{
	}

	private void LateUpdate()
	{
		for (int i = 0; i < this.actionListValues.Count; i++)
		{
			AIAction action = this.actionListValues[i];
			action.LateUpdateFromBrain();
		}
	}

	/// <summary>
	/// Look-at is applied for one IK pass only. The weight is zeroed and the flag cleared, so it
	/// must be requested again each frame through AdjustAimToTargetPoint. The weight call uses body
	/// and head weight 1, eyes 0 and clamp 0.5.
	/// </summary>
	public void OnAnimatorIK(int layer = 0)
	{
		if (this.lookAtSet && this.ownerAnim)
		{
			this.ownerAnim.SetLookAtPosition(this.lookAtPosition);
			this.ownerAnim.SetLookAtWeight(this.lookAtWeight, 1f, 1f, 0f, 0.5f);
			this.lookAtWeight = 0f;
		}
		this.lookAtSet = false;
	}

	/// <summary>
	/// Both the key lookup and the value list are pruned here; flagged actions are collected first
	/// because a dictionary cannot be modified while it is being enumerated.
	/// </summary>
	private void CleanUpActions()
	{
		if (this.actionList == null || this.actionList.Count == 0)
		{
			return;
		}
		List<string> toRemove = new List<string>();
		foreach (KeyValuePair<string, AIAction> actionPair in this.actionList)
		{
			if (actionPair.Value.removeMeFromBrain)
			{
				toRemove.Add(actionPair.Key);
			}
		}
		foreach (string key in toRemove)
		{
			this.actionListValues.Remove(this.actionList[key]);
			this.actionList.Remove(key);
		}
	}

	/// <summary>
	/// Only flags the action. The next Update's CleanUpActions removes it before evaluation.
	/// </summary>
	public void RemoveAction(string actionName)
	{
		AIAction action;
		if (this.actionList.TryGetValue(actionName, out action))
		{
			action.removeMeFromBrain = true;
		}
	}

	/// <summary>
	/// Each action is weighed and the highest weight wins, with ties going to the earlier action in
	/// actionListValues. BACKGROUND results never compete and are instead collected into
	/// backgroundActions.
	/// </summary>
	private void EvaluateActions()
	{
		if (this.actionList == null)
		{
			return;
		}
		int bestWeight = -1;
		AIAction bestAction = null;
		for (int i = 0; i < this.actionListValues.Count; i++)
		{
			AIAction action = this.actionListValues[i];
			action.updateStates = AIAction.ActionUpdateState.Update;
			int evaluateParam = -1;
			int weight = action.Evaluate(evaluateParam);
			if (weight != (int)AIAction.ActionWeights.BACKGROUND)
			{
				if (weight > bestWeight)
				{
					bestAction = action;
					bestWeight = weight;
				}
			}
			else if (!this.backgroundActions.ContainsKey(action.ActionTokenName()))
			{
				this.backgroundActions.Add(action.ActionTokenName(), action);
			}
		}
		if (bestWeight == (int)AIAction.ActionWeights.FORCE_ACTIVE_NO_OTHERS)
		{
			this.backgroundActions.Clear();
		}
		// A best weight of 0 or below leaves the previous active action in place, but
		// maximumEvaluatedWeight still records the low value.
		if (bestAction != null && bestWeight > 0)
		{
			this.activeAction = bestAction;
		}
		this.maximumEvaluatedWeight = bestWeight;
	}

	/// <summary>
	/// Duplicate keys are refused and return false, leaving the existing action registered.
	/// </summary>
	public bool RegisterAIAction(string actionKey, AIAction newAction)
	{
		if (!this.actionList.ContainsKey(actionKey))
		{
			this.actionList.Add(actionKey, newAction);
			this.actionListValues.Add(newAction);
			return true;
		}
		return false;
	}

	public AIAction FindAIAction(string actionKey)
	{
		if (this.actionList.ContainsKey(actionKey))
		{
			return this.actionList[actionKey];
		}
		return null;
	}

	public void HandleLateInitialisation()
	{
		EnemyBaseController enemyController = base.GetComponent<EnemyBaseController>();
		if (enemyController)
		{
			enemyController.SetRender(true);
		}
		for (int i = 0; i < this.actionListValues.Count; i++)
		{
			AIAction action = this.actionListValues[i];
			action.LateInit();
		}
	}

	public void SetMoveToPosition(Vector3 vMoveTo)
	{
		this.vStandPos = vMoveTo;
	}

	/// <summary>
	/// With no loop count set, a looping index wraps and a non-looping one clamps to the last
	/// point. For example, with 4 points an index of 5 becomes 1 when looping and 3 when not. A set
	/// loop count wraps by that count whatever bLoop is.
	/// </summary>
	private int MakePointIndexSafe(int index, bool bLoop)
	{
		if (this.moveToPointLoopCount == -1)
		{
			if (bLoop)
			{
				return index % this.ownerChar.spawnNode.positionPoints.Count;
			}
			return Mathf.Min(index, this.ownerChar.spawnNode.positionPoints.Count - 1);
		}
		else
		{
			return index % this.moveToPointLoopCount;
		}
	}

	/// <summary>
	/// Always wraps the index, then copies position, forward and yaw from that point.
	/// </summary>
	public void SetMoveToIndex(int newIndex)
	{
		this.moveToPointIndex = newIndex;
		this.moveToPointIndex = this.MakePointIndexSafe(this.moveToPointIndex, true);
		this.vStandPos = this.ownerChar.spawnNode.positionPoints[this.moveToPointIndex].position;
		this.vStandPosFwd = this.ownerChar.spawnNode.positionPoints[this.moveToPointIndex].forward;
		this.standPosAngle = this.ownerChar.spawnNode.positionPoints[this.moveToPointIndex].rotation.eulerAngles.y;
	}

	/// <summary>
	/// Places the character on point 0 with zero speed, then advances without looping to the next
	/// point and turns to face it.
	/// </summary>
	public void SetInitialMoveToTransforms(bool nextPointIsRandom = false)
	{
		if (this.ownerChar.spawnNode.positionPoints.Count > 0)
		{
			this.SetMoveToIndex(0);
			this.ownerChar.transform.position = this.vStandPos;
			this.vPreviousPosition = this.ownerChar.transform.position;
			this.currentMoveSpeed = 0f;
		}
		this.GetNextStandPos(nextPointIsRandom, false, true);
		this.ForceRotationToNextPoint();
	}

	/// <summary>
	/// Yaw comes from Atan2(x, z) converted to degrees, so +Z is 0 degrees. A target at direction
	/// (1, 0, 0) gives 90 degrees.
	/// </summary>
	public void ForceRotationToNextPoint()
	{
		Vector3 direction = this.vStandPos - this.ownerChar.transform.position;
		direction.y = 0f;
		direction.Normalize();
		this.ownerChar.transform.rotation = Quaternion.Euler(new Vector3(0f, Mathf.Atan2(direction.x, direction.z) * 57.29578f, 0f));
	}

	public void ForceFacingTarget()
	{
		float angle;
		this.ownerChar.RotateTowardsDest(1f, this.vStandPos, out angle);
	}

	public void OnDestroy()
	{
		if (MonoSingletonAuto<AIBrainManager>.ValidInstance())
		{
			MonoSingletonAuto<AIBrainManager>.Instance.RemoveBrain(this);
		}
	}

	public void HitBrain(HitInfo hitInfo)
	{
		for (int i = 0; i < this.actionListValues.Count; i++)
		{
			AIAction action = this.actionListValues[i];
			if (action.ActionProcessHit(hitInfo))
			{
				break;
			}
		}
		if (this.ownerBuilding == null && this.enemyLoyalty == EnemyTargetManager.Loyalty.Defender)
		{
			this.ownerBuilding = MonoSingletonAuto<GunSquadGameController>.Instance.GetActiveBuilding(true);
		}
		if (this.ownerBuilding != null && this.enemyLoyalty == EnemyTargetManager.Loyalty.Defender && !HUD_DebugOptions.Instance.infiniteKillCoverPoint)
		{
			this.ownerBuilding.TryApplyDamage(hitInfo, false, false);
		}
	}

	public void OnAnimEvent_HitReset()
	{
		if (this.ownerAnim)
		{
			this.ownerAnim.SetFloat(AIBrainManager.animID_Hit, 0f);
		}
	}

	public void Message_LocationReached()
	{
		// Whether this was the final node is read before notifying the path node and the actions.
		bool atFinalNode = this.AtFinalPathNode();
		Transform pathPoint = this.ownerChar.spawnNode.positionPoints[this.moveToPointIndex];
		if (pathPoint)
		{
			AIPathNode pathNode = pathPoint.GetComponent<AIPathNode>();
			if (pathNode)
			{
				pathNode.PathNodeReached(this.ownerObject);
			}
		}
		for (int i = 0; i < this.actionListValues.Count; i++)
		{
			AIAction action = this.actionListValues[i];
			action.Message_LocationReached(atFinalNode);
		}
	}

	public void Message_NewLocationSet()
	{
		for (int i = 0; i < this.actionListValues.Count; i++)
		{
			AIAction action = this.actionListValues[i];
			action.Message_NewLocationSet();
		}
	}

	public int PathNodeCount()
	{
		if (this.ownerChar && this.ownerChar.spawnNode)
		{
			return this.ownerChar.spawnNode.positionPoints.Count;
		}
		return 0;
	}

	public bool AtFinalPathNode()
	{
		return this.moveToPointIndex >= this.ownerChar.spawnNode.positionPoints.Count - 1;
	}

	/// <summary>
	/// The sequential step adds 1. The random step adds 1 to count-1, so when looping it never
	/// stays on the same point: with 5 points at index 2 it lands on 3, 4, 0 or 1.
	/// </summary>
	public void GetNextStandPos(bool bRandomPoint = false, bool bLoop = false, bool bDeleteOnPathEnd = true)
	{
		if (this.ownerChar.spawnNode.positionPoints.Count > 0)
		{
			if (!bRandomPoint)
			{
				this.moveToPointIndex++;
			}
			else
			{
				this.moveToPointIndex += UnityEngine.Random.Range(1, this.ownerChar.spawnNode.positionPoints.Count);
			}
			this.moveToPointIndex = this.MakePointIndexSafe(this.moveToPointIndex, bLoop);
			this.vStandPos = this.ownerChar.spawnNode.positionPoints[this.moveToPointIndex].position;
			this.vStandPosFwd = this.ownerChar.spawnNode.positionPoints[this.moveToPointIndex].forward;
			this.standPosAngle = this.ownerChar.spawnNode.positionPoints[this.moveToPointIndex].rotation.eulerAngles.y;
		}
	}

	public void SetTransformToStandPos()
	{
		this.ownerObject.transform.position = this.vStandPos;
		this.currentMoveSpeed = 0f;
	}

	/// <summary>
	/// Only moves when the horizontal squared distance is under the limit. Each call then covers 5%
	/// of the remaining gap, height included, so the step size depends on how often it is called.
	/// </summary>
	public void InterpToStandPos(float maximumInterpDistanceSquared = 3.40282347E+38f)
	{
		Vector3 offset = this.vStandPos - this.ownerObject.transform.position;
		offset.y = 0f;
		if (offset.sqrMagnitude < maximumInterpDistanceSquared)
		{
			Vector3 position = Vector3.Lerp(this.ownerObject.transform.position, this.vStandPos, 0.05f);
			this.ownerObject.transform.position = position;
		}
	}

	public void SetMovementMode(AIAction_MoveTo.MovementMode newMoveMode)
	{
		if (this.ownerAnim)
		{
			this.ownerAnim.SetInteger(AIAction_MoveTo.animID_MoveMode, (int)newMoveMode);
		}
		if (newMoveMode != this.moveMode)
		{
			this.moveMode = newMoveMode;
		}
	}

	/// <summary>
	/// Scans every registered brain other than itself and skips those whose character is flagged
	/// for removal, keeping the nearest by squared distance.
	/// </summary>
	private void CalculateClosestBrain()
	{
		this.closestBrainProximity = float.MaxValue;
		this.closestBrain = null;
		Vector3 position = base.transform.position;
		foreach (AIBrain brain in MonoSingletonAuto<AIBrainManager>.Instance.brainList)
		{
			if (!(brain == this) && !brain.ownerChar.IsFlaggedForRemoval())
			{
				float sqrMagnitude = (brain.transform.position - position).sqrMagnitude;
				if (sqrMagnitude < this.closestBrainProximity)
				{
					this.closestBrainProximity = sqrMagnitude;
					this.closestBrain = brain;
				}
			}
		}
	}

	/// <summary>
	/// The look point is based on where the weapon, or the head if there is no weapon, points at
	/// the target's distance, and the head look point is shifted by InterpRate of the miss. With
	/// the default 0.4 the head look point moves 40% of the aim error toward correcting it.
	/// </summary>
	public void AdjustAimToTargetPoint(Vector3 vTargetPoint, float trackWeight = 1f, float InterpRate = 0.4f)
	{
		// The flag is raised before the early returns. If one is taken, the next IK pass applies
		// the weight left at 0 by the previous pass.
		this.lookAtSet = true;
		Transform aimSource = null;
		if (this.ownerChar == null)
		{
			return;
		}
		if (this.ownerChar.weaponProjectileList != null && this.ownerChar.weaponProjectileList.Count > 0 && this.ownerChar.weaponProjectileList[0] != null)
		{
			aimSource = this.ownerChar.weaponProjectileList[0].transform;
		}
		else
		{
			aimSource = this.ownerChar.GetHead();
		}
		if (aimSource == null)
		{
			return;
		}
		Vector3 toTarget = vTargetPoint - aimSource.position;
		float distance = toTarget.magnitude;
		Vector3 aimPoint = aimSource.position + aimSource.forward * distance;
		Vector3 aimError = vTargetPoint - aimPoint;
		Vector3 headAimPoint = this.ownerChar.GetHead().position + this.ownerChar.GetHead().forward * distance;
		headAimPoint = Vector3.Lerp(headAimPoint, headAimPoint + aimError, InterpRate);
		this.lookAtPosition = headAimPoint;
		this.lookAtWeight = trackWeight;
	}

	/// <summary>
	/// Converts a chosen body point to screen coordinates and divides by the cached screen size, so
	/// the visible area maps to 0 to 1. For example, x = 960 on a 1920-wide screen gives 0.5. z
	/// keeps the camera-space depth from WorldToScreenPoint.
	/// </summary>
	public void CalculateNormalisedScreenPositon(AIBrain.NormalisedCalc forceNormalisedCal = AIBrain.NormalisedCalc.Unset)
	{
		if (this.screenWidth < 0f)
		{
			this.screenWidth = Screen.width;
			this.screenHeight = Screen.height;
		}
		Camera mainCamera = CameraManager.GetMainCamera();
		if (mainCamera == null)
		{
			return;
		}
		AIBrain.NormalisedCalc normalisedCalc = forceNormalisedCal;
		// Unset defers to normaliseCalcFrom. If that is also Unset, no case matches and the
		// transform position is used.
		if (normalisedCalc == AIBrain.NormalisedCalc.Unset)
		{
			normalisedCalc = this.normaliseCalcFrom;
		}
		Vector3 position = base.transform.position;
		switch (normalisedCalc)
		{
		case AIBrain.NormalisedCalc.FromHead:
			if (this.ownerChar && this.ownerChar.GetHead())
			{
				position = this.ownerChar.GetHead().position;
			}
			break;
		case AIBrain.NormalisedCalc.FromFeet:
			position = base.transform.position;
			break;
		case AIBrain.NormalisedCalc.FromAverage:
			if (this.ownerChar && this.ownerChar.GetHead())
			{
				position = (base.transform.position + this.ownerChar.GetHead().position) / 2f;
			}
			break;
		case AIBrain.NormalisedCalc.FromSpawnNode:
			position = this.spawnNode.transform.position;
			break;
		}
		this.vNormalisedScreen = mainCamera.WorldToScreenPoint(position);
		this.vNormalisedScreen.x = this.vNormalisedScreen.x / this.screenWidth;
		this.vNormalisedScreen.y = this.vNormalisedScreen.y / this.screenHeight;
		this.calculatedScreenNorm = true;
	}

	/// <summary>
	/// These two tests are not exact opposites. A point exactly on the margin, such as x = 1.1 with
	/// the default 0.1, counts as neither off-screen nor on-screen.
	/// </summary>
	public bool isOffScreen(float widthOff = 0.1f, float heightOff = 0.1f)
	{
		if (!this.calculatedScreenNorm)
		{
			this.CalculateNormalisedScreenPositon(AIBrain.NormalisedCalc.Unset);
		}
		return this.vNormalisedScreen.x > 1f + widthOff || this.vNormalisedScreen.x < -widthOff || (this.vNormalisedScreen.y > 1f + heightOff || this.vNormalisedScreen.y < -heightOff);
	}

	public bool isOnScreen(float widthOff = 0.1f, float heightOff = 0.1f)
	{
		if (!this.calculatedScreenNorm)
		{
			this.CalculateNormalisedScreenPositon(AIBrain.NormalisedCalc.Unset);
		}
		return this.vNormalisedScreen.x > -widthOff && this.vNormalisedScreen.x < 1f + widthOff && this.vNormalisedScreen.y > -heightOff && this.vNormalisedScreen.y < 1f + heightOff;
	}

	/// <summary>
	/// An empty string parameter routes the event to the int handler. Either way, every action
	/// receives it.
	/// </summary>
	public void OnAnimEvent_AIBrainHandler(AnimationEvent evt)
	{
		if (evt.stringParameter != string.Empty)
		{
			this.OnAnimEvent_AIBrainHandler_string(evt.stringParameter);
		}
		else
		{
			this.OnAnimEvent_AIBrainHandler_int(evt.intParameter);
		}
	}

	public void OnAnimEvent_AIBrainHandler_int(int i)
	{
		for (int j = 0; j < this.actionListValues.Count; j++)
		{
			AIAction action = this.actionListValues[j];
			action.OnAnimEvent_AIBrainHandler(i);
		}
	}

	public void OnAnimEvent_AIBrainHandler_string(string s)
	{
		for (int i = 0; i < this.actionListValues.Count; i++)
		{
			AIAction action = this.actionListValues[i];
			action.OnAnimEvent_AIBrainHandler(s);
		}
	}

	public void AnimEventPlaySound(string soundString)
	{
		Fabric.EventManager.Instance.PostEvent(soundString, base.gameObject);
	}

	public void OnNewCoverPoint(BuildingController buildingController)
	{
		for (int i = 0; i < this.actionListValues.Count; i++)
		{
			AIAction action = this.actionListValues[i];
			action.OnNewCoverPoint(buildingController);
		}
	}

	public void UserEvent(string id, object data)
	{
		foreach (AIAction action in this.actionList.Values)
		{
			action.UserEvent(id, data);
		}
	}

	/// <summary>
	/// Only a true value does anything. The boss HUD is shown, and outside raid missions its health
	/// bar maximum comes from the active mission.
	/// </summary>
	public void SetBoss(bool isBoss)
	{
		if (isBoss)
		{
			HUDManager.Show("HUD_BossDamage", true, true);
			if (!MissionManager.ActiveMissionInstance.IsRaidType())
			{
				HUD_HealthBarRaidBoss.SetMaxHealth(MissionManager.ActiveMissionInstance.bossHealth, false);
			}
		}
	}

	public bool isDead()
	{
		return this.ownerChar && this.ownerChar.IsDead();
	}

	/// <summary>
	/// If no key is found in the archetype name, enemyType keeps its existing value.
	/// </summary>
	private void SetEnemyType()
	{
		foreach (KeyValuePair<string, AIBrain.EnemyType> keyValuePair in AIBrain.enemyTypeDecode)
		{
			if (this.archetypeName.ToLower().Contains(keyValuePair.Key))
			{
				this.enemyType = keyValuePair.Value;
				break;
			}
		}
	}

	/// <summary>
	/// A repeated request for the same state is skipped unless forced.
	/// </summary>
	public void SetRender(bool bRender, bool bForce = false)
	{
		if (bRender != this.isRendering || bForce)
		{
			this.ownerEnemyController.SetRender(bRender);
			this.isRendering = bRender;
		}
	}

	/// <summary>
	/// Shifts the root so the Camera_Prop bone sits on the spawn node. For example, a bone 1.5
	/// units above the root puts the root 1.5 units below the node.
	/// </summary>
	public void SetInitialPositionFromPositioningBone()
	{
		Transform positioningBone = this.ownerChar.SearchHierarchyForBone(base.transform, "Camera_Prop");
		Vector3 offset = positioningBone.position - base.transform.position;
		base.transform.position = this.spawnNode.transform.position - offset;
	}

	/// <summary>
	/// The PVP trigger marker is released back to its manager and cleared before the character is
	/// flagged for removal.
	/// </summary>
	public void HandleRemoval()
	{
		if (this.pvpTriggerMarker != null)
		{
			MonoSingletonAuto<PVPEnemyTriggerMarkerManager>.Instance.ReleaseMyMarker(this.pvpTriggerMarker);
			this.pvpTriggerMarker = null;
		}
		this.ownerChar.SetFlaggedForRemoval();
	}

	public void TrackMe(float playerTrackWeight, Vector3 vOffset, float holdTime = 1f)
	{
	}

	public void TrackWorld(float playerTrackWeight, Vector3 vTrackPos)
	{
	}

	/// <summary>
	/// Symmetric S-curve through 0, 0.5 and 1. For example, x = 0.25 with factor 2 gives 0.0625 /
	/// (0.0625 + 0.5625) = 0.1.
	/// </summary>
	public static float EaseNormalised(float xNorm, float easeFactor = 2f)
	{
		float rising = Mathf.Pow(xNorm, easeFactor);
		float falling = Mathf.Pow(1f - xNorm, easeFactor);
		return rising / (rising + falling);
	}

	public void ActivateFireWarning()
	{
		this.fireWarningTarget = 1f;
	}

	/// <summary>
	/// The counter moves toward the target at 4 per second, so a full 0 to 1 fade takes 0.25
	/// seconds.
	/// </summary>
	private void UpdateFireWarning()
	{
		if (this.fireWarningCounter < this.fireWarningTarget)
		{
			this.fireWarningCounter += Time.deltaTime * 4f;
			if (this.fireWarningCounter > this.fireWarningTarget)
			{
				this.fireWarningCounter = this.fireWarningTarget;
			}
		}
		else if (this.fireWarningCounter > this.fireWarningTarget)
		{
			this.fireWarningCounter -= Time.deltaTime * 4f;
			if (this.fireWarningCounter < this.fireWarningTarget)
			{
				this.fireWarningCounter = this.fireWarningTarget;
			}
		}
		// Resetting the target here means the warning fades out unless ActivateFireWarning is
		// called again before the next Update.
		this.fireWarningTarget = 0f;
	}

	/// <summary>
	/// A counter of 0 gives red and 1 gives yellow.
	/// </summary>
	public Color GetFireWarningColour()
	{
		return Color.Lerp(Color.red, Color.yellow, this.fireWarningCounter);
	}

	public RouteHandler GetRouteHandler()
	{
		if (this.ownerEnemyController != null)
		{
			return this.ownerEnemyController.routeHandler;
		}
		return null;
	}

	/// <summary>
	/// The bone is looked up once on demand and cached, and lookup is skipped until owner setup has
	/// run.
	/// </summary>
	public Transform GetLookRotationBone()
	{
		if (this.lookRotationBone == null && this.ownerObject != null)
		{
			this.lookRotationBone = this.ownerChar.SearchHierarchyForBone(this.ownerChar.transform, "Spine");
		}
		return this.lookRotationBone;
	}

	public Transform GetLookTargetingBone()
	{
		if (this.lookTargetingBone == null && this.ownerObject != null)
		{
			this.lookTargetingBone = this.ownerChar.SearchHierarchyForBone(this.ownerChar.transform, "R_Hand_Prop");
		}
		return this.lookTargetingBone;
	}

	/// <summary>
	/// Both bones must be found before aiming is applied. They act only as a gate, and the aim
	/// point comes from squadAiming.
	/// </summary>
	public void UpdateLookAt(float blendWeight = 1f)
	{
		Vector3 aimingCurrentPos = this.squadAiming.aimingCurrentPos;
		Transform lookRotationBone = this.GetLookRotationBone();
		Transform lookTargetingBone = this.GetLookTargetingBone();
		if (lookRotationBone == null || lookTargetingBone == null)
		{
			return;
		}
		this.AdjustAimToTargetPoint(aimingCurrentPos, blendWeight, 0.4f);
	}

	public EnemyTargetManager.Loyalty GetLoyalty()
	{
		return this.enemyLoyalty;
	}

	public EnemyTargetManager.Loyalty GetTargetLoyalty()
	{
		return MonoSingletonAuto<EnemyTargetManager>.Instance.GetOppositeLoyalty(this.enemyLoyalty);
	}

	public EnemyTargetGroup GetEnemyTargetGroup()
	{
		EnemyTargetManager.Loyalty targetLoyalty = this.GetTargetLoyalty();
		return MonoSingletonAuto<EnemyTargetManager>.Instance.GetEnemyTargetGroup(targetLoyalty);
	}

	/// <summary>
	/// Returns the first background action whose logic mode is ALM_SquadFire, or null when none is
	/// found.
	/// </summary>
	public ALM_SquadFire GetSquadFireALM()
	{
		foreach (AIAction action in this.backgroundActions.Values)
		{
			LogicControllerBase controller = action.LogicController();
			if (controller.RawLogicMode() is ALM_SquadFire)
			{
				return (ALM_SquadFire)controller.RawLogicMode();
			}
		}
		return null;
	}

	/// <summary>
	/// A change is detected by comparing with the previous index. An index past the end is recorded
	/// without applying anything.
	/// </summary>
	private void MonitorMultiActionChange()
	{
		if (this.previousmultiActionIndex != this.multiActionIndex)
		{
			if (this.multiActions != null && this.multiActionIndex < this.multiActions.Count)
			{
				this.HandleMultiActionChange();
			}
			this.previousmultiActionIndex = this.multiActionIndex;
		}
	}

	/// <summary>
	/// The selected entry's string replaces both action strings and rebuilds the whole action set
	/// through SetAIActions.
	/// </summary>
	private void HandleMultiActionChange()
	{
		this.actionString = (this.previousAIString = this.multiActions[this.multiActionIndex].actionString);
		this.SetAIActions(this.actionString);
		this.activeMultiAction = this.multiActions[this.multiActionIndex].multiActionName;
	}

	/// <summary>
	/// The string is decoded through the manager first, and only the first decoded string is kept.
	/// </summary>
	public void AddMultiActionString(string name, string actionString)
	{
		List<string> decoded = new List<string>();
		decoded.Add(actionString);
		MonoSingletonAuto<AIBrainManager>.Instance.DecodeAIStrings(ref decoded);
		this.multiActions.Add(new AIMultiAction(name, decoded[0]));
	}

	/// <summary>
	/// An index past the end wraps to 0. Without forceChange, the switch is applied by
	/// MonitorMultiActionChange on the next Update.
	/// </summary>
	public void SetMultiActionIndex(int newIndex, bool forceChange = false)
	{
		if (newIndex >= this.multiActions.Count)
		{
			newIndex = 0;
		}
		this.multiActionIndex = newIndex;
		if (forceChange)
		{
			this.HandleMultiActionChange();
		}
	}

	public void DisableTargetMarkers()
	{
		for (int i = 0; i < this.targetMarkers.Count; i++)
		{
			this.targetMarkers[i].targetType = TargetMarker.TargetType.Disabled;
		}
	}

	/// <summary>
	/// Rebuilds the marker cache from every TargetMarker under this object, giving each the
	/// requested type and this object as owner. The building is copied only when assignBuilding is
	/// set.
	/// </summary>
	public TargetMarker AddTargetMarker(TargetMarker.TargetType targetType, bool assignBuilding = false)
	{
		this.targetMarkers.Clear();
		TargetMarker[] markers = base.GetComponentsInChildren<TargetMarker>();
		for (int i = 0; i < markers.Length; i++)
		{
			if (markers[i] != null)
			{
				markers[i].targetType = targetType;
				markers[i].ownerObj = base.gameObject;
				if (assignBuilding)
				{
					markers[i].buildingOwner = this.ownerBuilding;
				}
				this.targetMarkers.Add(markers[i]);
			}
		}
		return null;
	}

	/// <summary>
	/// Each touch helper uses the first touch with the given finger id and reports false, or zero
	/// for the position, when there is none.
	/// </summary>
	public static bool PressDown(int index = 0)
	{
		Touch[] touches = Input.touches;
		foreach (Touch touch in touches)
		{
			if (touch.fingerId == index)
			{
				return touch.phase == TouchPhase.Began;
			}
		}
		return false;
	}

	public static bool Press(int index = 0)
	{
		Touch[] touches = Input.touches;
		foreach (Touch touch in touches)
		{
			if (touch.fingerId == index)
			{
				return true;
			}
		}
		return false;
	}

	public static bool PressUp(int index = 0)
	{
		Touch[] touches = Input.touches;
		foreach (Touch touch in touches)
		{
			if (touch.fingerId == index)
			{
				return touch.phase == TouchPhase.Ended;
			}
		}
		return false;
	}

	public static Vector3 PressPosition(int index = 0)
	{
		Touch[] touches = Input.touches;
		foreach (Touch touch in touches)
		{
			if (touch.fingerId == index)
			{
				return touch.position;
			}
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Finger ids read by Press, PressDown, PressUp and PressPosition.
	/// </summary>
	public static class AIControllerInput
	{
		public const int InteractBattle = 0;
	}

	/// <summary>
	/// Finger ids of the on-screen buttons; A is the first touch.
	/// </summary>
	public static class E_Buttons
	{
		public const int A = 0;
	}

	public enum AnimEventActions
	{
		BASE = 1000,
		ATTACK_GRENADE,
		SUMMON,
		INTRO_HITTABLE_REDUNDANT,
		ATTACK_MELEE,
		OPEN_DOOR,
		FACE_TARGET,
		INTRO_HITREACT_OFF = 1100,
		INTRO_HITREACT_ON
	}

	public enum EnemyType
	{
		Unknown,
		Female,
		Heavy,
		Light,
		Tank,
		Slim,
		Turret,
		Mine,
		Vehicle,
		MechBoss
	}

	public enum NormalisedCalc
	{
		Unset = -1,
		FromHead,
		FromFeet,
		FromAverage,
		FromSpawnNode
	}
}
