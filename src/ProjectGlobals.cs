/*
 * Holds project-wide settings and the startup routine that creates the manager singletons.
 * CreateManagers creates the core managers, calls DebugGlobal.OnCoreInit, and then creates the
 * gameplay controllers followed by the UI and island managers. After that it sets up the keychain,
 * the frame rate and the default font, and finally runs RegisterCustomUpdates.
 * OnGlobalScenesLoaded initialises the transition manager once the global scenes are up. The two
 * partition methods report which partitions to hide and which to keep.
 */
using UnityEngine;
using ZALVATIA;

public static class ProjectGlobals{
	
	/* Project specific constants, member fields & properties */
	
	//Json
	public const ZALVATIAJson.JsonLib defaultJson = ZALVATIAJson.JsonLib.UnityJson;
	
	/* Project specific constants, member fields & properties - END */
	
 	public static readonly string CompanyName = "ZALVATIA";
	public static readonly string ProjectName = "CartelCrew";
	
	

  	public static readonly string TextDBName = "HeistLocalisedText";
	public static readonly string defaultLanguage = "English";
		
	public static bool testShooty = true;
	
	public static readonly Hardware.iDevice minShadowPerf = Hardware.iDevice.iPhone5;
	public static readonly Hardware.iDevice minLODPerf = Hardware.iDevice.iPadMini1;
	
	private static RuntimeAnimatorController forceRuntimeAnimatorController = null;
	private static bool forceLinkMethods = false;
	
	public static string[] PrefabLinkGlobalStrings = new string[]
	{
	};
	
	public static void CreateManagers()
	{
		MonoSingletonAuto<LanguageManager>.Create();
		MonoSingletonAuto<TextManager>.Create();
		MonoSingletonAuto<ZALVATIAAnalyticsManager>.Create();
		MonoSingletonAuto<AnalyticsDataManager>.Create();
		MonoSingletonAuto<PurchaseManager>.Create();
		MonoSingletonAuto<ZALVATIAAdjustManager>.Create();
		MonoSingletonAuto<ZALVATIAGameThrive>.Create();
		MonoSingletonAuto<SceneManager>.Create();
		MonoSingletonAuto<EventManager>.Create();
		MonoSingletonAuto<AssetManager>.Create();
		MonoSingletonAuto<CameraManager>.Create();
		MonoSingletonAuto<LightManager>.Create();
		MonoSingletonAuto<EnemyManager>.Create();
		MonoSingletonAuto<OnGUIManager>.Create();
		MonoSingletonAuto<WeaponStatManager>.Create();
		MonoSingletonAuto<MissionManager>.Create();
		MonoSingletonAuto<ProfileManager>.Create();
		MonoSingletonAuto<WeaponDatabase>.Create();
		MonoSingletonAuto<ShaderManager>.Create();
		MonoSingletonAuto<PauseManager>.Create();
		MonoSingletonAuto<CoverPointManager>.Create();
		MonoSingletonAuto<CardDefinitionManager>.Create();
		MonoSingletonAuto<ItemManager>.Create();
		MonoSingletonAuto<MetaWeaponManager>.Create();
		MonoSingletonAuto<MetaAbilityManager>.Create();
		MonoSingletonAuto<BuffManager>.Create();
		MonoSingletonAuto<ActionStageManager>.Create();
		MonoSingletonAuto<LootDropManager>.Create();
		MonoSingletonAuto<AudioListenerManager>.Create();
		MonoSingletonAuto<ZALVATIAAdManager>.Create();
		
		// Runs after every manager in the first group has been created and before any gameplay
		// controller is created.
		DebugGlobal.OnCoreInit();

		MonoSingletonAuto<GunSquadInputController>.Create();
		MonoSingletonAuto<GunSquadHUDController>.Create();
		MonoSingletonAuto<GunSquadGameController>.Create();
		MonoSingletonAuto<SquadController>.Create();
		MonoSingletonAuto<EnemyTargetManager>.Create();
		MonoSingletonAuto<AIBrainManager>.Create();
		MonoSingletonAuto<RagdollManager>.Create();
		MonoSingletonAuto<SpawnPointManager>.Create();
		
		MonoSingletonAuto<UIManager>.Create();
		MonoSingletonAuto<IslandManager>.Create();
				
		ZALVATIAKeyChain.Init("com.fenleren.ttb",32);
		// Requests 60 frames per second; the platform may still cap it lower.
		Application.targetFrameRate = 60;
		// The same name is loaded as a font asset and set as the default, so system text uses it
		// from this point on.
		string defLib = "DeLuxe";
		UISystemFont.LoadFontAsset(defLib);
		UISystemText.DefaultFontName = defLib;
		UISystemText.DefaultFontScheme = UISystemText.FontSchemeType.DarkMono;

		RegisterCustomUpdates();
	}
	
	public static void OnGlobalScenesLoaded()
	{
		MonoSingletonAuto<TransitionManager>.Instance.Init();
	}
	
	/// <summary>
	/// A new array is built on every call, so a caller may change the result without affecting
	/// later calls.
	/// </summary>
	public static PartitionID[] HidePartitions()
	{
		return new PartitionID[]
		{
			PartitionID.Skins,
		};
	}
	
	/// <summary>
	/// Also returns a fresh array on each call; SceneGroups and Persistent are the partitions
	/// listed here.
	/// </summary>
	public static PartitionID[] PersistentPartitions()
	{
		return new PartitionID[]
		{
			PartitionID.SceneGroups,
			PartitionID.Persistent,
		};
	}
	
	/// <summary>
	/// Empty. It runs last in CreateManagers, so any update registered here runs after every
	/// manager above has been created.
	/// </summary>
	private static void RegisterCustomUpdates()
	{
		//Register your CustomUpdates here
	}
}
