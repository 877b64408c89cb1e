/*
 * Places a dressing asset under its GameObject at Start. The asset is looked up by dressingID
 * through ThemeManager and built from a GameAssetManager factory. The instance is attached with
 * zero local position and identity local rotation.
 */
using UnityEngine;

public class DressingRef : MonoBehaviour
{
	private GameObject dressingGO;

	[HideInInspector]
	public string dressingID;

	private string previousDressingID;

	public DressingRef()
	{
		dressingID = string.Empty;
		previousDressingID = "!";
	}

	public void Start()
	{
		// A dressing is built only when none was created yet.
		if (dressingGO == null)
		{
			dressingGO = CreateDressing(dressingID);
		}
	}

	private GameObject CreateDressing(string id)
	{
		// LOD index 0 is used when a valid MenuController exists, and 1 otherwise.
		int loHi = ((!MonoSingleton<MenuController>.ValidInstance(false)) ? 1 : 0);
		DressingDefinition dressingDefinition = MonoSingletonAuto<ThemeManager>.Instance.GetDressingDefinition(id);
		string key = dressingDefinition.AssetKey(loHi);
		IGameAssetFactory assetFactory = MonoSingletonAuto<GameAssetManager>.Instance.GetAssetFactory(key, string.Empty);
		if (assetFactory != null)
		{
			IGameAssetInstance gameAssetInstance = assetFactory.Instantiate();
			GameObject gameObject = gameAssetInstance.GameObject();
			gameObject.transform.parent = base.gameObject.transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			return gameObject;
		}
		// Without a factory no dressing is created and Start stores null.
		return null;
	}
}
