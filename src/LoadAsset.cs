using UnityEngine;

public sealed class LoadAsset : MonoBehaviour {

	public string asset;
	public string targetComponent;
	public bool loadAsset;
	public bool unloadAsset;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

		// Inspector-driven triggers; each flag acts once and then clears itself.
		if (loadAsset)
		{
			Fabric.FabricManager.Instance.LoadAsset(asset, targetComponent);
			loadAsset = false;
		}
		
		if (unloadAsset)
		{
			// Unloading uses the name targetComponent_asset.
			Fabric.FabricManager.Instance.UnloadAsset(targetComponent + "_" + asset, false);
			unloadAsset = false;
		}
	}
}
