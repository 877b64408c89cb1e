/*
 * Builds a pooled character skin: the archetype's rig prefab and each body-part prefab are loaded
 * one by one in a coroutine run by CharacterManager, then copied under one root object whose part
 * meshes are bound to the rig's skeleton. That root becomes the pool's prefab, and the pool makes
 * each new copy through InstantiateForPool, which clones the root, gives the clone its own
 * materials and tints them from a colour set. Load must finish before Instantiate, Prefab or
 * WarmUpPool are used, because rootGo and myObjectPool are set only in CreateAndPoolSkin. Release
 * and Unload destroy the built objects and unload the asset references, while loadingCount and the
 * pool's busy state feed Unused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVATIA;

public class CharacterSkinFactory : IGameAssetFactory {
	/// <summary>
	/// Loaded part assets keyed by the part name from BodyPartPrefabMap; partGo uses the same keys
	/// for the scene copies of those parts.
	/// </summary>
	Dictionary<string, AssetRef> partAssets = new Dictionary<string, AssetRef>( );
	Dictionary<string, GameObject> partGo = new Dictionary<string, GameObject>( );
	List<CharacterSkinInstance> skinInstances = new List<CharacterSkinInstance>( );

	CharacterSkinDefinition skinDefinition;

	AssetRef targetRigAsset;

	/// <summary>
	/// targetRigGo is the rig copy parented under rootGo; rootGo is the assembled skin that the
	/// pool clones.
	/// </summary>
	GameObject targetRigGo, rootGo;
	ObjectPoolManager.ObjectPool myObjectPool;

	int loadingCount; // Being destroyed by GameAssetManager after count equals 0

	public CharacterSkinFactory( CharacterSkinDefinition def ) {
		skinDefinition = def;
	}

	public CharacterSkinFactory( string fID ) {
		skinDefinition = MonoSingletonAuto<CharacterManager>.Instance.SkinDefinition( fID );
	}

	CharacterArchetypeDefinition ArchetypeDefinition( ) {
		return MonoSingletonAuto<CharacterManager>.Instance.ArchetypeDefinition( skinDefinition.archetypeID );
	}

	public void Load( System.Action<bool> del ) {
		LoadAssets( del );
	}

	/// <summary>
	/// Destroys the part copies and root and unloads the assets, but leaves the pool alone, unlike
	/// Release; false is passed to the callback because that flag means an error.
	/// </summary>
	public void Unload( System.Action<bool> del ) {
		// Post release cleanup
		foreach (KeyValuePair<string, GameObject> kvp in partGo) {
			GameObject.Destroy( kvp.Value );
		}
		partGo.Clear( );

		if (rootGo != null) {
			GameObject.Destroy( rootGo );
		}
		rootGo = null;

		// Unload all loaded resources
		foreach (AssetRef assetRef in partAssets.Values) {
			assetRef.UnloadAsset( );
		}

		if (targetRigAsset != null) {
			targetRigAsset.UnloadAsset( );
		}

		del( false );
	}

	public GameObject Prefab( ) {
		return rootGo;
	}

	public PoolObject WarmUpPool( ) {
		// myObjectPool stays null until a load completes, so calling this earlier throws.
		return myObjectPool.PrefabObject.GetComponent<PoolObject>( );
	}

	public IGameAssetInstance	Instantiate( ) {
		// Uses layer 0 and an empty colour-set name; colours are applied only if CharacterManager
		// returns a definition for that name.
		CharacterSkinInstance instance = Instantiate( 0, string.Empty );

		return instance;
	}

	public IGameAssetInstance InstantiateDisabled( ) {
		return null;
	}

	public void ApplyMaterialColours( IGameAssetInstance inst, string colourSet ) {
		ApplyMaterialColorsI( inst as CharacterSkinInstance, colourSet );
	}

	public void	LoadAssets( System.Action<bool> del ) {
		// Returns at once; the delegate receives true on failure and false on success once the
		// coroutine ends.
		MonoSingletonAuto<CharacterManager>.Instance.StartCoroutine( LoadAssets_Async( del ) );
	}

	IEnumerator	LoadAssets_Async( System.Action<bool> del ) {
		loadingCount++;

		string targetAvatarPrefab = ArchetypeDefinition( ).avatarPrefab;
		if (targetAvatarPrefab != string.Empty) {
			targetRigAsset = AssetManager.LoadAsset( targetAvatarPrefab, true );
			// Polls once per frame until the rig asset reports it is loaded.
			while (targetRigAsset.Loaded == false) {
				yield return null;
			}
		} else {
			// The skin cannot be built without a rig, so loading ends and reports the error.
			loadingCount--;
			del( true );
			yield break;
		}

		Dictionary<string, string>	bodyParts = skinDefinition.BodyPartPrefabMap( );

		// Each part is awaited before the next is requested, so the parts load one after another.
		foreach (KeyValuePair<string, string> pair in bodyParts) {
			AssetRef assetRef = AssetManager.LoadAsset( pair.Value, true );
			while (assetRef.Loaded == false) {
				yield return null;
			}

			partAssets[pair.Key] = assetRef;
		}

		// Wait until we have loaded all the animators that we need
		bool done = false;
		// Only completion is awaited here; the error flag passed to the lambda is not read.
		MonoSingletonAuto<GameAssetManager>.Instance.LoadAnimators( ( bool err ) => { done = true; } );
		while (done == false) {
			yield return null;
		}

		// Create the source skin that will be added to the CharacterManager and call the shared delegate
		GameObject sourceGo = CreateAndPoolSkin( );
		MonoSingletonAuto<CharacterManager>.Instance.AddSourceSkin( sourceGo );

		loadingCount--;
		del( false );
	}

	GameObject CreateAndPoolSkin( ) {
		rootGo = new GameObject( skinDefinition.friendlyID );

		// Instantiate the renderer parts
		targetRigGo = InstantiatePartI( targetRigAsset.Asset as GameObject, rootGo );
		Helper.GetOrAddComponent<CharacterAvatarRoot>( targetRigGo );

		foreach (KeyValuePair<string, AssetRef> kvp in partAssets) {
			partGo[kvp.Key] = InstantiatePartI( kvp.Value.Asset as GameObject, rootGo );
		}

		// Hide all the renderers and hook skin bones up to the target rig
		SkinnedMeshRenderer[] smrs = targetRigGo.GetComponentsInChildren<SkinnedMeshRenderer>( );
		// The first skinned renderer under the rig is the bone source for every part, so the rig
		// prefab needs at least one.
		SkinnedMeshRenderer targetSmr = smrs[0];
		foreach (SkinnedMeshRenderer smr in smrs) {
			// Disabling the rig's renderers also keeps them out of CreateNewInstance, which
			// collects only enabled renderers.
			smr.enabled = false;
		}

		foreach (GameObject go in partGo.Values) {
			SkinnedMeshRenderer[] skinnedRenderers = go.GetComponentsInChildren<SkinnedMeshRenderer>( true );
			foreach (SkinnedMeshRenderer smr in skinnedRenderers) {
				MonoSingletonAuto<CharacterManager>.Instance.RemapSkinParts( smr, targetSmr );
			}
		}

		// Set up colliders, add pooling component
		CharacterAvatarRoot car = targetRigGo.GetComponent<CharacterAvatarRoot>( );
		car.SetupColliders( );

		PoolObject poolObj = Helper.GetOrAddComponent<PoolObject>( rootGo );
		// The pool may hold up to 16 instances and warm up 4 of them.
		poolObj.maxInstances = 16;
		poolObj.maxWarmUpInstances = 4;

		// Remap any additional animators
		List<Animator> skinAnimators = rootGo.GetComponentsInChildren<Animator>( true ).ToList( );
		List<Animator> avatarAnimators = targetRigGo.GetComponentsInChildren<Animator>( true ).ToList( );

		// Leaves only the animators that belong to the part copies.
		skinAnimators.RemoveAll( x => avatarAnimators.Contains( x ) );

		foreach (Animator anim in skinAnimators) {
			SkinnedMeshRenderer skinnedRenderer = anim.GetComponentInChildren<SkinnedMeshRenderer>( );
			// The part's root bone is swapped for the rig transform with the same name, searched
			// under the first rig animator.
			Transform rootBone = skinnedRenderer.rootBone;
			if (rootBone != null) {
				Transform newRoot = Helper.FindInChildren<Transform>( avatarAnimators[0].gameObject, rootBone.name );
				skinnedRenderer.rootBone = newRoot;
			}

			Transform parentTrans = Helper.FindInChildren<Transform>( anim.gameObject, "GameRoot" );
		}

		// The pool is keyed by rootGo, and its new objects come from InstantiateForPool rather
		// than a plain copy.
		myObjectPool = SceneManager.ObjectPools.GetPool( rootGo );
		myObjectPool.WarmUpPartition = PartitionID.Skins;
		myObjectPool.SetInstantiateDelegate( InstantiateForPool );

		return rootGo;
	}

	GameObject	InstantiatePartI( GameObject prefab, GameObject root ) {
		GameObject partGo = GameObject.Instantiate( prefab );
		// Assigning transform.parent keeps the part's world position.
		partGo.transform.parent = root.transform;

		return partGo;
	}

	GameObject InstantiateForPool(  ) {
		return CreateNewInstance( 0, string.Empty ).gameObject;
	}

	public CharacterSkinInstance Instantiate( int layer, string colourSet ) {
		// A null result from the pool is passed on as null.
		GameObject instanceGo = SceneManager.ObjectPools.Instantiate( rootGo, null );
		if (instanceGo == null) {
			return null;
		}

		CharacterSkinInstance instance = instanceGo.GetComponent<CharacterSkinInstance>( );

		// Layer and colours are set again on every checkout because a pooled object may carry
		// values from its last use.
		Helper.SetLayer( instanceGo, layer, true );
		ApplyMaterialColorsI( instance, colourSet );

		return instance;
	}

	public void Destroy( CharacterSkinInstance skinInstance ) {
		GameObject go = skinInstance.gameObject;
		// Hands the object back to the pool manager rather than destroying it.
		SceneManager.ObjectPools.Destroy( go );
	}

	CharacterSkinInstance CreateNewInstance( int layer, string colourSet ) {
		GameObject instanceGo = GameObject.Instantiate( rootGo );
		// Material instances are made here but will be populated when the skin is unpooled
		// and calls ApplyMaterialColours
		List<SkinnedMeshRenderer>	originalSmRenderers = rootGo.GetComponentsInChildren<SkinnedMeshRenderer>( true ).Where( x => x.enabled == true ).Select( x => x ).ToList( );
		// Rig renderers were disabled in CreateAndPoolSkin, so only part renderers are bound to
		// the instance.
		List<SkinnedMeshRenderer>	instanceSmRenderers = instanceGo.GetComponentsInChildren<SkinnedMeshRenderer>( true ).Where( x => x.enabled == true ).Select( x => x ).ToList( );;

		CharacterSkinInstance instance = instanceGo.AddComponent<CharacterSkinInstance>( );

		List<int> originalRendererIds = originalSmRenderers.Select( x => x.GetInstanceID( ) ).ToList( );
		List<int> instanceRendererIds = instanceSmRenderers.Select( x => x.GetInstanceID( ) ).ToList( );
		List<string> instanceRendererParentName = instanceSmRenderers.Select( x => x.transform.root.name ).ToList( );

		instance.BindFactory( this );
		instance.BindRenderers( instanceSmRenderers );

		// Do this first because it breaks the instanced material colours otherwise
		CreateNewMaterials( instance );

		// Now the materials are created do the thing
		ApplyMaterialColorsI( instance, colourSet );

		Helper.SetLayer( instanceGo, layer, true );

		return instance;
	}

	void CreateNewMaterials( CharacterSkinInstance skin ) {
		// Nuke the shared materials first
		Renderer[] renderers = skin.Renderers( );
		foreach (Renderer renderer in renderers) {
			// Reading renderer.materials makes per-renderer copies; storing them as
			// sharedMaterials means the tinting, which edits sharedMaterials, changes only this
			// clone and not rootGo or other clones.
			renderer.sharedMaterials = renderer.materials;
		}
	}

	void ApplyMaterialColorsI( CharacterSkinInstance skin, string colorSet ) {

        // An unknown colour set leaves the materials as they are.
        CharacterSkinColoursDefinition cscd = MonoSingletonAuto<CharacterManager>.Instance.SkinColourDefinition( colorSet );
        if (cscd != null) {
			// Channels are stored as 0–255 values, so 255, 128, 0 becomes 1, about 0.502, 0, with
			// alpha fixed at 1.
			Color c1 = new Color( cscd.colour1[0]/255.0f, cscd.colour1[1]/255.0f, cscd.colour1[2]/255.0f, 1 );
			Color c2 = new Color( cscd.colour2[0]/255.0f, cscd.colour2[1]/255.0f, cscd.colour2[2]/255.0f, 1 );

            Renderer[] renderers = skin.Renderers( );
			foreach (Renderer renderer in renderers) {
				Material[] materials = renderer.sharedMaterials;
				foreach (Material mat in materials) {
					// Both tints are set only on materials that expose _TintColor1.
					if (mat.HasProperty( "_TintColor1" ) == true) {
						mat.SetColor( "_TintColor1", new Color( cscd.colour1[0]/255.0f, cscd.colour1[1]/255.0f, cscd.colour1[2]/255.0f, 1 ) );
						mat.SetColor( "_TintColor2", new Color( cscd.colour2[0]/255.0f, cscd.colour2[1]/255.0f, cscd.colour2[2]/255.0f, 1 ) );
					}
				}
			}
		}
	}

	public void Release( ) {
		// The pool is keyed by rootGo, so it is emptied before rootGo is destroyed and cleared. A
		// factory whose load failed has no pool.
		if (myObjectPool != null) {
			myObjectPool.Release( );
			myObjectPool.DestroyInstances( );
			myObjectPool = null;
		}

		// Clears whatever the manager still holds for rootGo, even when this factory kept no pool
		// reference.
		SceneManager.ObjectPools.EmptyPool( rootGo, true );

		foreach (CharacterSkinInstance skin in skinInstances) {
			GameObject.Destroy( skin.gameObject );
		}

		if (rootGo != null) {
			GameObject.Destroy( rootGo );
		}

		// The rig and parts are children of rootGo, so these destroys cover the case where rootGo
		// was already gone.
		if (targetRigGo != null) {
			GameObject.Destroy( targetRigGo );
		}

		foreach (GameObject go in partGo.Values) {
			GameObject.Destroy( go );
		}

		foreach (AssetRef assetRef in partAssets.Values) {
			assetRef.UnloadAsset( );
		}

		// Asset references are kept, so later calls unload them again.
		if (targetRigAsset != null) {
			targetRigAsset.UnloadAsset( );
		}

		targetRigGo = null;
		rootGo = null;
		partGo.Clear( );
    }

	/// <summary>
	/// Counts only entries in skinInstances, not objects checked out of the pool.
	/// </summary>
	public int InstanceCount( ) {
		return skinInstances.Count;
	}

	public bool Unused( ) {
		bool hasUnusedInstances = false;

		// The pool's busy state is read only while rootGo exists, since the pool is looked up by
		// it.
		if (rootGo != null) {
			ObjectPoolManager.ObjectPool op = SceneManager.ObjectPools.GetPool( rootGo );
			if (op != null) {
				hasUnusedInstances = op.IsBusy( );
			}
		}

		// We return not busy if there are no skin instances for use still alive and no loading events
		// in progress
		return skinInstances.Count == 0 && loadingCount == 0 && hasUnusedInstances == false;
	}

	/// <summary>
	/// Returns 0 when there is no root or the manager has no pool for it.
	/// </summary>
	public int PoolBusyCount( ) {
		if (rootGo != null) {
			ObjectPoolManager.ObjectPool op = SceneManager.ObjectPools.GetPool( rootGo );
			if (op != null) {
				return op.BusyCount( );
			}
		}

		return 0;
	}
}
