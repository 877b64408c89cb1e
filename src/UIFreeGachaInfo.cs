/*
 * Drives a HUD button that shows the countdown to the next free gacha and switches the menu to
 * gacha mode when clicked. A static instance is set while the component is enabled so GetButton
 * can reach its button. Update refreshes the badge text. While the gacha is available, it starts a
 * coroutine on the MenuController that loads each configured prefab and parents an instance under
 * the child of the matching name. OnDisable halts further loading, destroys the instances and
 * unloads the assets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;


public class UIFreeGachaInfo : MonoBehaviour {
	private static readonly string modelPathRoot = "Assets/Interface/MetaGame_Heist/3DShop/PrefabsNew/";
	private UITextBlock uiTextBlockTime;
	private XUIButton button = new XUIButton();
	private static UIFreeGachaInfo instance = null;

	private bool inLoadAndInstantiateDynamicIcons = false;
	private bool terminationLoadDynamicIcons = false;
	/// <summary>
	/// Keys are child transform names and values are prefab file names appended to modelPathRoot.
	/// </summary>
	private Dictionary<string, string> modelControlToAssetMap = new Dictionary<string, string> { {"SackIcon", "PF_HUD_IconCardPack.prefab"}};
	private Dictionary<string, AssetRef> modelControlToAssetRefMap = new Dictionary<string, AssetRef>();
	private Dictionary<string, GameObject> modelControlToInstanceMap = new Dictionary<string, GameObject>();

	public static UIButton GetButton() {
		if (instance != null)
			return instance.button.GetUIButton();
		return null;
	}

	public static bool GetIsVisible() {
		// The entry is visible when the HQ level reaches the minimum for gacha mode and the free
		// gems entry is not showing.
		return MonoSingletonAuto<ProfileManager>.Instance.GetHQLevel() >= MetaConstsManager.metaConsts.minLevelForGachaMode && 
			!UIFreeGemsInfo.GetIsVisible();
	}

	void Awake() {
		// Initialise other attributes
		this.uiTextBlockTime = Helper.FindInChildren<UITextBlock>(this.gameObject, "TextBlock: Time");

		// Button
		this.button.Bind(this.gameObject.GetComponent<UIButton>(), this.OnClickAction, XUIButton.StateType.AnimateImageBrightnessAndScale);
	}

	// Start on
	void OnEnable() {
		instance = this;
		this.button.InstallEventHandlers();
	}
	
	// Remove on
	void OnDisable() {
		instance = null;
		this.button.RemoveEventHandlers();
		ReleaseDynamicModels();
	}
	
	// Loop
	void Update() {
		// Check gacha timer validity (also covers levelling up)
		TimeSpan t;
		if (NotifyIcon_Gacha.GetTimeUntilFreeGachaAvailable(out t))
		{
			// Only ever set visible here. Nothing in this component hides the button when the time
			// query fails.
			this.button.SetVisibility(UIElement.VisibilityType.Visible);
			
			if (t.TotalSeconds <= 0.0) {
				this.uiTextBlockTime.Text = TextManager.Msg("FREEGACHA_Badge_Collect");
			} else {
				// Time
				this.uiTextBlockTime.Text = TextManager.Msg("FREEGACHA_Badge_Time").Replace("<VALUE>", MenuMode_Helpers.FormatTimeShort(t));
			}
		}

		// Periodically load the items in, as there are no guarantees for asynchronous loading
		if (GetIsVisible())
			LoadDynamicModels();
	}

	private void OnClickAction(UIControl control)
	{
		if (GetIsVisible())
		{
			// Switch to gacha mode
			MenuController.TransitionToMode(MenuController.MenuModes.gacha);
		}
	}

	// Load model asynchronously
	private void LoadDynamicModels() {
		// Loading starts at most once at a time and only while no asset is held. If every load
		// fails the map stays empty, so the next frame tries again.
		if (!inLoadAndInstantiateDynamicIcons && modelControlToAssetRefMap.Count == 0) {
			inLoadAndInstantiateDynamicIcons = true;
			terminationLoadDynamicIcons = false;
			// The coroutine runs on MenuController and outlives this object being disabled. The
			// termination flag is what stops it.
			MonoSingleton<MenuController>.Instance.StartCoroutine(LoadAndInstantiateDynamicModels());
		}
	}

	// Load all models asynchronously
	private IEnumerator LoadAndInstantiateDynamicModels() {
		foreach (string key in modelControlToAssetMap.Keys)
		{
			var path = modelPathRoot + modelControlToAssetMap[key];
			var asset = AssetRef.Nil;
			
			// Waits for the load. On failure asset stays Nil and only a warning is logged.
			yield return AssetManagerCoroutine.Get().LoadAsset(path, (a) => {
				if(a == null) {
					string message = string.Format("Asset {0} 3D can't download!", path);
					Debug.LogWarning(message);
				} else {
					asset = a;
				}
			});
			// Checked after each load, so a disable during the wait stops further instantiation.
			if (terminationLoadDynamicIcons) {
				// Immediately halt any processing below as we are exiting scene
				break;
			}
			
			if (asset != null) {
				modelControlToAssetRefMap.Add(key, asset);
				var t = this.transform.FindChild(key);
				if(t != null) {
					var instance = UnityEngine.Object.Instantiate(asset.LoadedObject);
					/* Missiles/Other effects are have a prefab link which needs to be maintained */
					var prefabLinks = asset.LoadedObject.GetComponentsInChildren<ZALVATIA.PrefabLink>();
					var currentLinks = instance.GetComponentsInChildren<ZALVATIA.PrefabLink>();
					// Copies prefab references from the source to the instance, pairing PrefabLink
					// components by their order in each hierarchy.
					for (int i = 0; i < prefabLinks.Length; i++)
					{
						for (int link = 0; link < prefabLinks[i].prefabs.Length; link++)
						{
							currentLinks[i].prefabs[link] = prefabLinks[i].prefabs[link];
						}
					}
					instance.transform.SetParent(t, false);
					modelControlToInstanceMap.Add(key, instance);
					// Puts the instance and all its children on the UI world layer.
					GameObjectUtils.SetLayerRecursively(instance, Layers.WorldIndex_UI);
				}
			}
		}
		// Reached after a normal finish or a break, so a later LoadDynamicModels can start again.
		inLoadAndInstantiateDynamicIcons = false;
	}


	// Release model
	private void ReleaseDynamicModels() {
		// Cleared again when the next load starts, so re-enabling the component reloads the
		// models.
		terminationLoadDynamicIcons = true;
		foreach (string key in this.modelControlToInstanceMap.Keys)
			UnityEngine.Object.Destroy(this.modelControlToInstanceMap[key]);
		foreach (KeyValuePair<string, AssetRef> assetRef in modelControlToAssetRefMap)
		{
			AssetManager.UnloadAsset(assetRef.Value);
		}
		this.modelControlToAssetRefMap.Clear();
		this.modelControlToInstanceMap.Clear();
	}
}
