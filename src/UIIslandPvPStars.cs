/*
 * Shows today's PvP star progress as a row of full, half or empty stars, a countdown or claim
 * prompt, and a notification icon. The star count is stored doubled in the "commodityStar" card's
 * event value and only counts when its event timestamp equals today's quantised server day. Update
 * redraws the stars only when the doubled count changes, but rewrites the text and notification
 * every frame. Clicking focuses the PvP enemy plot while below target, or requests the daily
 * reward when it can be claimed. A crate model is loaded by coroutine on enable and released on
 * destroy, with a flag that aborts an unfinished load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIIslandPvPStars : MonoBehaviour {
	
	/// <summary>
	/// Earned stars use opaque white; unearned stars use black at alpha 168.
	/// </summary>
	static readonly Color colourActiveStar = new Color32(255,255,255,255);
	static readonly Color colourInactiveStar = new Color32(0,0,0,168);
	
	static readonly string modelPathRoot = "Assets/Interface/MetaGame_Heist/3DShop/PrefabsNew/";
	
	public UITextBlock uiTextBlockTime;
	/// <summary>
	/// Update walks whatever length the array has; stars past the earned count are drawn inactive.
	/// </summary>
	public UIImage[] uiImageStars = new UIImage[5];
	
	private XUIButton button = new XUIButton();
	/// <summary>
	/// Maps a control key to a prefab file under modelPathRoot; the key also names the target child
	/// "Model:" + key.
	/// </summary>
	private Dictionary<string,string> modelControlToAssetMap = new Dictionary<string,string> {
		{ "ChestModel", "PF_HUD_IconCardCrate.prefab" }
	};
	/// <summary>
	/// An empty map is one of the two conditions LoadDynamicModels needs before it starts a load.
	/// </summary>
	private Dictionary<string,AssetRef> modelControlToAssetRefMap = new Dictionary<string,AssetRef>();
	private Dictionary<string,GameObject> modelControlToInstanceMap = new Dictionary<string,GameObject>();
	/// <summary>
	/// Holds the doubled count last drawn. -1 is set in Awake and after a successful claim to force
	/// the next Update to redraw.
	/// </summary>
	private int currentStarCountX2 = -1;
	
	private NotificationIcon notifyIcon = null;
	
	//---------------------------------------------
	// statics
	
	public static int GetStarCountX2() {
		// Returns 0 when the card is missing or its event is from another day, so progress resets
		// at each day boundary.
		int starCountX2 = 0;
		var today = GetQuantisedDay();
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard("commodityStar");
		if(card != null && card.EventTS.Time() == new ServerTime(today).Time()) {
			starCountX2 = card.ValueEvent;
		}
		return starCountX2;
	}
	
	public static bool GetCanClaimReward(int starCountX2) {
		bool doClaim = false;
		// The doubled count is compared with dailyStarsNeeded as is. A claim is allowed if
		// "miscDailyStar" has no timestamps or its first timestamp is not today.
		if(starCountX2 >= MetaConstsManager.metaConsts.dailyStarsNeeded) {
			MetaCard dailyStarCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard("miscDailyStar");
			if(dailyStarCard != null && dailyStarCard.TimeStamps != null && dailyStarCard.TimeStamps.Length > 0) {
				var today = GetQuantisedDay();
				if(dailyStarCard.TimeStamps[0].Time() != new ServerTime(today).Time()) {
					doClaim = true;
				}
			} else {
				doClaim = true;
			}
		}
		return doClaim;
	}
	
	private static DateTime GetQuantisedDay() {
		// Server time is quantised to a day so timestamps compare equal within the same day.
		var today = RewardManager.QuantiseToDay(MonoSingletonAuto<ProfileManager>.Instance.GetServerTime());
		return today;
	}
	
	//---------------------------------------------
	// component methods
	
	private void Awake() {
		this.button.Bind(this.gameObject.GetComponent<UIButton>(),OnClickAction, XUIButton.StateType.AnimateSize);
		
		notifyIcon = new NotificationIcon(Helper.FindInChildren<UIElement>(gameObject,"UI BottomStrip Notification Icon"));
		this.currentStarCountX2 = -1;
	}
	
	private void OnEnable() {
		// add in event handlers
		this.button.InstallEventHandlers();
		// load 3D models
		this.LoadDynamicModels();
	}
	private void OnDestroy() {
		// remove event handlers
		this.button.RemoveEventHandlers();
		// unload 3D models
		this.ReleaseDynamicModels();
	}
	
	private void Update() {
		int thisStarCountX2 = UIIslandPvPStars.GetStarCountX2();
		if(currentStarCountX2 != thisStarCountX2) {
			currentStarCountX2 = thisStarCountX2;
			// For example, 7 gives 3 full stars and a half: indices 0–2 are full and active, index
			// 3 shows the half sprite, and index 4 is inactive. 6 gives index 3 a full sprite
			// drawn inactive.
			int starCountFull = thisStarCountX2 / 2;
			bool starCountHalf = (thisStarCountX2 % 2) > 0;
			for(int ii= 0; ii < uiImageStars.Length; ++ii) {
				UIImage uiImageStar = uiImageStars[ii];
				if(ii < starCountFull) {
					uiImageStar.AtlasSprite = "Image_Star";
					uiImageStar.VertexColour = colourActiveStar;
				} else if(ii == starCountFull) {
					uiImageStar.AtlasSprite = starCountHalf ? "Image_StarHalf" : "Image_Star";
					uiImageStar.VertexColour = starCountHalf ? colourActiveStar : colourInactiveStar;
				} else {
					uiImageStar.AtlasSprite = "Image_Star";
					uiImageStar.VertexColour = colourInactiveStar;
				}
			}
		}
		
		if(thisStarCountX2 >= MetaConstsManager.metaConsts.dailyStarsNeeded && GetCanClaimReward()) {
			uiTextBlockTime.Text = TextManager.Msg("ARCH_PvPStars_Open");
			notifyIcon.Update(true);
		} else {
			var today = GetQuantisedDay();
			// Counts down to the start of the next quantised day. Below target it reads as time
			// remaining; at or above target with no claim available it reads as time until the
			// next claim.
			var nextday = today.AddDays(1.0f);
			string datetime = MenuMode_Helpers.FormatTimeShort(new ServerTime(nextday).SpanToServer());
			if(currentStarCountX2 < MetaConstsManager.metaConsts.dailyStarsNeeded) {
				uiTextBlockTime.Text = TextManager.Msg("ARCH_PvPStars_TimeRemaining").Replace("<VALUE>", datetime);
			} else {
				uiTextBlockTime.Text = TextManager.Msg("ARCH_PvPStars_TimeUntilNext").Replace("<VALUE>", datetime);
			}
			notifyIcon.Update(false);
		}
	}
	
	private bool GetCanClaimReward()
	{
		return GetCanClaimReward(currentStarCountX2);
	}
	
	private void OnClickAction(UIControl uiControl) {
		// Below target the click moves focus to the PvP enemy plot. At target it claims if
		// allowed, and otherwise does nothing.
		if(currentStarCountX2 < MetaConstsManager.metaConsts.dailyStarsNeeded) {
			MenuMode_Archipelago menuMode = MonoSingleton<MenuController>.Instance.RawLogicMode<MenuMode_Archipelago>();
			if(menuMode != null) {
				menuMode.FocusOnPlot(MetaConstsManager.metaConsts.missionUID_pvpEnemy, false);
			}
		}
		else if(GetCanClaimReward() == true) {
			UIHelper.ShowServerWaitDialog(-1.0f);
			RewardCardHelper rch = new RewardCardHelper();
			// update cards
			MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();
			// perform operation
			MonoSingletonAuto<ProfileManager>.Instance.RequestDailyStar((errorOccurred) => {
				if(!errorOccurred) {
					currentStarCountX2 = -1;	// force updates
					// The wait dialog is dismissed on both success and error.
					UIHelper.DismissServerWaitDialog();
					List<MetaCard> pickups = rch.GatherRewards();
					if(pickups != null && pickups.Count > 0) {
						// The reward dialog opens only when there are pickups; card limits are
						// checked from its completion callback.
						ModalCardRewardDialog.InvokeAsync_PVPDailyStars(pickups, () => {
							MenuMode_Helpers.CheckCardLimits();
						});
					}
				} else { UIHelper.DismissServerWaitDialog(); ServerErrorHandler.ProcessServerError(); }
			});
		}
	}

	//---------------------------------------------
	// functions

	private void LoadDynamicModels()
	{
		// Starts a load only when none is running and nothing is loaded yet, so re-enabling after
		// a finished load does not duplicate models.
		if(inLoadAndInstantiateDynamicIcons == false && this.modelControlToAssetRefMap.Count == 0) {
			this.inLoadAndInstantiateDynamicIcons = true;
			this.terminationLoadDynamicIcons = false;
			// Runs on the MenuController rather than this object, so disabling this object does
			// not stop it; the termination flag is how ReleaseDynamicModels cuts it short.
			MonoSingleton<MenuController>.Instance.StartCoroutine(LoadAndInstantiateDynamicModels());
		}
	}
	
	private bool inLoadAndInstantiateDynamicIcons = false;
	private bool terminationLoadDynamicIcons = false;
	private System.Collections.IEnumerator LoadAndInstantiateDynamicModels()
	{
		// load models from asset folder
		foreach(var modelControlToAsset in this.modelControlToAssetMap) {
			string modelKey = modelControlToAsset.Key;
			string modelAsset = modelControlToAsset.Value;
			if(!MenuMode_Helpers.CheckIsAssetFileUsed(modelKey)) continue;			// skip if not used in XUI file
			
			AssetBundleRequest req = AssetManager.LoadAssetAsync(modelPathRoot + modelAsset);
			// Polled once per frame. If a release happens mid-load, the loaded asset is unloaded
			// and the coroutine exits.
			while(!req.isDone) {
				if(terminationLoadDynamicIcons == true) {
					AssetManager.UnloadAssetXXX(req.asset);
					yield break;
				}
				yield return null;
			}
			this.modelControlToAssetRefMap.Add(modelKey,new AssetRef(req.asset));
		}
		
		// instantiate objects, find target in xui
		foreach(var modelControlToAsset in this.modelControlToAssetRefMap) {
			string modelKey = modelControlToAsset.Key;
			if(!MenuMode_Helpers.CheckIsAssetFileUsed(modelKey)) continue;			// skip if not used in XUI file
			
			Transform target;
			target = Helper.FindInChildren<Transform>(this.gameObject,"Model:"+modelKey);
			if(target == null) {
				UnityEngine.Debug.LogWarning("Failed to find model " + modelKey + " in " + this.name);
				continue;
			}

			// Instantiated from the AssetRef stored for this key in the first loop.
			GameObject goModel = ((UnityEngine.GameObject)GameObject.Instantiate(this.modelControlToAssetRefMap[modelKey]));
			if(!goModel) {
				UnityEngine.Debug.LogWarning("Failed to instantiate " + this.modelControlToAssetMap[modelKey] + " in " + this.name);
				continue;
			}
			
			goModel.transform.parent = target;
			goModel.transform.localPosition = Vector3.zero;
			goModel.transform.localRotation = Quaternion.identity;
			// Sits at the target's origin with identity rotation and unit scale, so placement
			// comes entirely from the "Model:" child.
			goModel.transform.localScale = Vector3.one;
			
			foreach(UnityEngine.Renderer renderer in goModel.GetComponentsInChildren<UnityEngine.Renderer>(true)) {
				// Sets the colour on sharedMaterial, which changes it for every renderer using
				// that material, not just this copy.
				renderer.sharedMaterial.SetColor("_Color",target.GetComponent<UIImage>().VertexColour);
			}
			
			ZALVATIA.PrefabLink[] prefabLinks = goModel.GetComponentsInChildren<ZALVATIA.PrefabLink>(true);
			foreach(ZALVATIA.PrefabLink link in prefabLinks) {
				if(link.gameObject.name == "FullButNormalSprite" && MonoSingleton<CommodityCache>.ValidInstance(false) == true) {
					if(link.gameObject.GetComponent<Renderer>() != null && link.gameObject.GetComponent<Renderer>().sharedMaterial != null) {
						Material material = link.gameObject.GetComponent<Renderer>().sharedMaterial;
						if(material != null) {
							var profileCommodity = MonoSingletonAuto<ProfileManager>.ValidInstance() ? MonoSingletonAuto<ProfileManager>.Instance.GetCommoditySummary() : new ProfileManager.CommoditySummary();
							// The crate count is the smaller of capacity and stock, at least 0.
							// Clamping to 5..9 and subtracting 5 gives a frame from 0 to 4 on a
							// 3×5 sheet. For example, 7 becomes frame 2, giving offset (0.667, 0);
							// frame 4 gives (0.333, 0.2).
							int count = Mathf.Max(0,Mathf.Min(MetaCommodityPerk.Value(profileCommodity.Capacity,"Crates"),MetaCommodityPerk.Value(profileCommodity.Stock,"Crates")));
							count = Mathf.Clamp(count,5,9) - 5;		// remap count for crates sprite sheet
							material.SetVector("_SheetInfo", new Vector4(3, 5, count, 0));
							material.SetTextureOffset("_MainTex", new Vector2(count % 3 / 3.0f, Mathf.Floor(count / 3.0f) / 5.0f));
							material.SetTextureScale("_MainTex", new Vector2(1.0f / 3.0f, 1.0f / 5.0f));
						}
					}
				}
			}
			// PrefabLink and AssignLayer children are moved onto the model's own layer.
			prefabLinks = goModel.GetComponentsInChildren<ZALVATIA.PrefabLink>(true);
			foreach(ZALVATIA.PrefabLink link in prefabLinks) {
				link.gameObject.layer = goModel.layer;
			}
			foreach(ZALVATIA.AssignLayer layer in goModel.GetComponentsInChildren<ZALVATIA.AssignLayer>(true)) {
				layer.gameObject.layer = goModel.layer;
			}
			
			// Recorded so ReleaseDynamicModels can destroy it.
			this.modelControlToInstanceMap.Add(modelKey, goModel);
		}
		
		// Cleared only after both loops finish, so a second load cannot start mid-way.
		this.inLoadAndInstantiateDynamicIcons = false;
	}
	
	private void ReleaseDynamicModels()
	{
		// Setting the flag first stops an unfinished load at its next poll. Then instances are
		// destroyed, assets unloaded and both maps cleared, so the next enable can load again.
		this.terminationLoadDynamicIcons = true;
		foreach(string modelKey in this.modelControlToInstanceMap.Keys) {
			GameObject.Destroy(this.modelControlToInstanceMap[modelKey]);
		}
		foreach(KeyValuePair<string,AssetRef> pair in this.modelControlToAssetRefMap) {
			AssetManager.UnloadAsset(pair.Value);
		}
		this.modelControlToAssetRefMap.Clear();
		this.modelControlToInstanceMap.Clear();
	}
}
