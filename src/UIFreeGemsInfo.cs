/*
 * Drives a main-menu badge for a free-gems quest: static helpers decide visibility, completion,
 * reward size and countdown from profile, quest and meta-constant data, and an enabled instance
 * applies them to its button and time text. Update recomputes state only when the cards version
 * changes, but rewrites the countdown every frame while incomplete. While visible, a coroutine on
 * the menu controller loads the icon prefabs, instantiates them under the named child controls and
 * records them in two maps. On disable, ReleaseShopIcons stops that coroutine via a flag, destroys
 * the instances and unloads the assets, so they are rebuilt the next time the badge shows.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIFreeGemsInfo : MonoBehaviour
{
	// Variables

	private static string questID = "FF";
	/// <summary>
	/// Battles-won count captured the first time visibility is checked; -1 means not yet read.
	/// </summary>
	private static int initialBattlesWon = -1;
	private static readonly string preferenceKey = "UI_FreeGemInfo_initialBattlesWon";
	private static readonly string iconPathRoot = "Assets/Interface/MetaGame_Heist/3DShop/PrefabsNew/";
	private XUIButton button = new XUIButton();
	private UITextBlock textBlockTime;
	private bool isVisible;
	private bool isComplete;
	/// <summary>
	/// Starts at -1 so the first Update recomputes state, unless CardsVersion is itself -1.
	/// </summary>
	private int cardVersion = -1;
	
	private static UIFreeGemsInfo instance;
	private bool inLoadAndInstantiateShopIcons = false;
	private bool terminationLoadShopIcons = false;

	/// <summary>
	/// Key is the child control that hosts the icon; value is the prefab file name appended to
	/// iconPathRoot.
	/// </summary>
	private Dictionary<string, string> iconControlToAssetMap = new Dictionary<string, string>()
	{
		{ "SackIcon", "PF_HUD_IconGemSack.prefab" },
	};

	/// <summary>
	/// A non-empty map means icons are loaded or partly loaded, which stops LoadIcons from starting
	/// another load.
	/// </summary>
	private Dictionary<string, AssetRef> iconControlToAssetRefMap = new Dictionary<string, AssetRef>();
	private Dictionary<string, GameObject> iconControlToInstanceMap = new Dictionary<string, GameObject>();

	// external static interface

	public static UIButton GetButton()
	{
		// Null while no instance is enabled, because OnDisable clears the static reference.
		return (instance != null) ? instance.button.GetUIButton() : null;
	}

	public static bool GetIsVisible()
	{
		if (initialBattlesWon == -1)
		{
			// The count is kept in player prefs, so visibility stays judged by the count seen the
			// first time, not the current one.
			initialBattlesWon = PlayerPrefsHelper.ReadInt(preferenceKey, -1);
			if (initialBattlesWon == -1)
			{
				initialBattlesWon = MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityWinBattle");
				PlayerPrefsHelper.WriteInt(preferenceKey, initialBattlesWon);
			}
		}
		// Shown only to players who had at most one win when first checked, while the quest offers
		// gems and is not yet collected.
		return initialBattlesWon <= 1 && GetRewardGems() > 0 && !MonoSingletonAuto<QuestManager>.Instance.QuestCollected(questID);
	}

	public static bool GetIsComplete()
	{
		return MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityWinBattle") >= MetaConstsManager.metaConsts.freeGemsMissionWinsRequired;
	}

	public static int GetRewardGems()
	{
		string[] rewards = MonoSingletonAuto<QuestManager>.Instance.GetReward(questID);
		if (rewards != null && rewards.Length > 0)
		{
			string[] rewardSplit = rewards[0].Split(':');
			int rewardGems;
			// Accepts only the first reward entry in the form "commodityGem:50", which yields 50;
			// any other shape yields 0.
			if (rewardSplit.Length == 2 && rewardSplit[0] == "commodityGem" && int.TryParse(rewardSplit[1], out rewardGems))
			{
				return rewardGems;
			}
		}
		return 0;
	}

	public static System.TimeSpan GetTimeRemaining()
	{
		System.TimeSpan elapsedTime = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().FirstLogin.SpanFromServer();
		int interval = MetaConstsManager.metaConsts.freeGemsDurationInMinutes * 60;
		// Countdown repeats each interval: with a 60-minute duration (3600 s) and 5000 s since
		// first login, 5000 % 3600 = 1400 and 3600 - 1400 = 2200 s, giving 0:36:40. A duration of
		// zero would divide by zero.
		int remainingSeconds = interval - ((int)elapsedTime.TotalSeconds % interval);
		return new System.TimeSpan(remainingSeconds / 3600, remainingSeconds / 60 % 60, remainingSeconds % 60);
	}

	public static void CollectReward(System.Action<bool> onComplete)
	{
		// Passes the request's error flag straight through; a null callback is ignored.
		MonoSingletonAuto<ProfileManager>.Instance.RequestQuestFinish(questID, (bool errorOccurred) => { if (onComplete != null) { onComplete(errorOccurred); } });
	}

	// MonoBehaviour

	private void Awake()
	{
		textBlockTime = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Time");
		button.Bind(gameObject.GetComponent<UIButton>(), OnClickAction, XUIButton.StateType.AnimateImageBrightnessAndScale);
	}

	private void OnEnable()
	{
		instance = this;
		button.InstallEventHandlers();
	}

	private void OnDisable()
	{
		instance = null;
		button.RemoveEventHandlers();
		ReleaseShopIcons();
	}

	private void Update()
	{
		if (cardVersion != ProfileManager.CardsVersion)
		{
			cardVersion = ProfileManager.CardsVersion;
			isVisible = GetIsVisible();
			isComplete = GetIsComplete();
			button.SetVisibility(isVisible ? UIElement.VisibilityType.Active : UIElement.VisibilityType.InactiveNoUpdates);
			button.SetActive(isVisible);
			if (isComplete)
			{
				// Set once per state change; the per-frame countdown below is skipped while
				// complete.
				textBlockTime.Text = TextManager.Msg("FREEGEMS_Badge_Collect");
			}
		}
		if (isVisible)
		{
			LoadIcons();
		}
		if (isVisible && !isComplete)
		{
			System.TimeSpan timeRemaining = GetTimeRemaining();
			textBlockTime.Text = TextManager.Msg("FREEGEMS_Badge_Time").Replace("<VALUE>", MenuMode_Helpers.FormatTimeShort(timeRemaining));
		}
	}

	// private members

	private void OnClickAction(UIControl control)
	{
		if (isVisible)
		{
			if (isComplete)
			{
				// A completed badge opens the shop; otherwise the free-gems dialog opens and the
				// tutorial arrow is refreshed.
				ModalShopDialog.InvokeAsync(false);
			}
			else
			{
				ModalFreeGemsDialog.InvokeAsync();
				MenuMode_MainMenu.UpdateTutorialArrow();
			}
		}
	}

	private void LoadIcons()
	{
		if (inLoadAndInstantiateShopIcons == false && iconControlToAssetRefMap.Count == 0)
		{
			inLoadAndInstantiateShopIcons = true;
			terminationLoadShopIcons = false;
			// Runs on the menu controller, so disabling this object does not stop it;
			// ReleaseShopIcons ends it through terminationLoadShopIcons instead.
			MonoSingleton<MenuController>.Instance.StartCoroutine(LoadAndInstantiateShopIcons());
		}
	}

	private IEnumerator LoadAndInstantiateShopIcons()
	{
		for(Dictionary<string, string>.Enumerator en = iconControlToAssetMap.GetEnumerator(); en.MoveNext() && !terminationLoadShopIcons; )
		{
			var item = en.Current;
			string control = item.Key;
			string iconName = item.Value;
			if (iconControlToAssetRefMap.ContainsKey(control) == false)
			{
				AssetRef _item = AssetManager.LoadAssetDependency(iconPathRoot + iconName, AssetContext.Get(AssetContext.Types.Shop));
				// Polls once per frame until the asset loads or a release asks the loop to stop.
				while (!_item.Loaded && !terminationLoadShopIcons)
				{
					yield return 0;
				}
				if (terminationLoadShopIcons)
				{
					break;
				}
				iconControlToAssetRefMap[control] = _item;

				// instantiate particle system

				Transform controlTransform = Helper.FindInChildren<Transform>(gameObject, control);
				GameObject instance = Helper.InstantiateGameObject(controlTransform.gameObject, _item.Asset, true);
				iconControlToInstanceMap[control] = instance;


				// clone prefab Link component data

				ZALVATIA.PrefabLink[] prefabLinkItemOriginalArray = _item.LoadedObject.GetComponentsInChildren<ZALVATIA.PrefabLink>(true);
				ZALVATIA.PrefabLink[] prefabLinkArray = instance.GetComponentsInChildren<ZALVATIA.PrefabLink>(true);

				// Pairs prefab and instance PrefabLink components by index, copying name, layer,
				// tag and local transform.
				for(int i=0; i<prefabLinkItemOriginalArray.Length; i++)
				{
					ZALVATIA.PrefabLink prefabLink = prefabLinkArray[i];
					ZALVATIA.PrefabLink prefabLinkItemOriginal = prefabLinkItemOriginalArray[i];

					prefabLink.name = prefabLinkItemOriginal.name;
					prefabLink.layer = prefabLinkItemOriginal.layer;
					prefabLink.tag = prefabLinkItemOriginal.tag;
					prefabLink.gameObject.transform.localScale = prefabLinkItemOriginal.gameObject.transform.localScale;
					prefabLink.gameObject.transform.localPosition = prefabLinkItemOriginal.gameObject.transform.localPosition;
					prefabLink.gameObject.transform.localEulerAngles = prefabLinkItemOriginal.gameObject.transform.localEulerAngles;
				}
			}
		}
		// Both flags are reset here so a later LoadIcons call can start a fresh load.
		inLoadAndInstantiateShopIcons = false;
		terminationLoadShopIcons = false;
	}

	private void ReleaseShopIcons()
	{
		terminationLoadShopIcons = true;

		foreach (string control in iconControlToInstanceMap.Keys)
		{
			GameObject.Destroy(iconControlToInstanceMap[control]);
		}

		foreach (var item in iconControlToAssetRefMap)
		{
			AssetManager.UnloadAsset(item.Value);
		}

		// Empty maps let LoadIcons load the icons again the next time the badge is visible.
		iconControlToAssetRefMap.Clear();
		iconControlToInstanceMap.Clear();
	}
}
