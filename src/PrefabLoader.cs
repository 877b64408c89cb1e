/*
 * Loads the prefab at assetPath through the asset system, instantiates it enabled or disabled as a
 * child of this object on this object's layer, and keeps the reference and instance until Release
 * destroys the instance and unloads the asset. The coroutine runs on the supplied proxy, so this
 * object need not be active to load.
 */
using UnityEngine;
using System.Collections;

public class PrefabLoader : MonoBehaviour
{
	public string assetPath;

	private AssetRef assetRef = null;
	private GameObject assetInstance = null;

	public void LoadAndInstantiate(MonoBehaviour coroutineProxy, bool instantiateState, System.Action<bool> del)
	{
		coroutineProxy.StartCoroutine(Load(instantiateState, del));
	}

	public void Release()
	{
		if (assetRef != null)
		{
			Destroy(assetInstance);
			assetRef.UnloadAsset();

			assetInstance = null;
			assetRef = null;
		}
	}

	private IEnumerator Load(bool instantiateState, System.Action<bool> del)
	{
		// Already loaded: the callback fires straight away and nothing new is instantiated.
		if (assetRef != null)
		{
			del(false);
			yield break;
		}

		// Load the asset.
		AssetRef aRef = AssetManager.LoadAsset(assetPath, true);

		while (!aRef.Loaded)
		{
			yield return null;
		}

		GameObject assetGo;
		if (instantiateState)
		{
			assetGo = Instantiate<GameObject>(aRef.GetAsset<GameObject>());
		}
		else
		{
			assetGo = Helper.InstantiateDisabled(aRef.GetAsset<GameObject>());
		}

		// Strips Unity's clone suffix, e.g. "Tree(Clone)" becomes "Tree".
		assetGo.name = assetGo.name.Replace("(Clone)", string.Empty);

		assetGo.transform.parent = transform;
		// Puts the instance on this object's layer, whatever layer the prefab was saved with.
		Helper.SetLayer(assetGo, gameObject.layer);

		
		// Stored only after instantiation, so Release before this point finds nothing to free.
		assetRef = aRef;
		assetInstance = assetGo;

		del(false);
	}
}
