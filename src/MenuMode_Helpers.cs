using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using LitJson;
using UnityEngine;

/// <summary>
/// Shared helpers of the menu screens: number and time formatting in the game's language, XP
/// levels, league, cartel and damage-type icons, reward filtering and analytics, mission start and
/// proceed requests, offer trigger points, the Android back button, and the ad zone IDs.
/// </summary>
public static class MenuMode_Helpers
{
	public static readonly string adZoneIDXP = "adZoneXP";

	public static readonly string adZoneIDSpeedBuild = "adZoneSpeedBuild";

	public static readonly string adZoneIDCoolDown = "adZoneCoolDown";

	/// <summary>
	/// Seconds after a collect effect is started before its objects are released.
	/// </summary>
	private static readonly float collectEffectLifetime = 3f;

	private static readonly Color[] damageColours = new Color[]
	{
		new Color32(235, 64, 52, 255),
		new Color32(52, 140, 235, 255),
		new Color32(90, 200, 60, 255),
		new Color32(240, 205, 40, 255),
		new Color32(170, 80, 220, 255),
	};

	#region Formatting

	/// <summary>
	/// The culture of the game's language, or the invariant culture when it has none.
	/// </summary>
	private static CultureInfo GameCulture()
	{
		LanguageManager.LanguageInfo info;
		if (MonoSingletonAuto<LanguageManager>.ValidInstance() && MonoSingletonAuto<LanguageManager>.Instance.LanguageDic != null
			&& MonoSingletonAuto<LanguageManager>.Instance.GameLanguage != null
			&& MonoSingletonAuto<LanguageManager>.Instance.LanguageDic.TryGetValue(MonoSingletonAuto<LanguageManager>.Instance.GameLanguage, out info))
		{
			try
			{
				return CultureInfo.GetCultureInfo(info.cultureCode);
			}
			catch (Exception)
			{
			}
		}
		return CultureInfo.InvariantCulture;
	}

	/// <summary>
	/// Whole number with the game culture's group separators, e.g. 12345 as "12,345".
	/// </summary>
	public static string FormatNumber(int value)
	{
		return value.ToString("N0", GameCulture());
	}

	/// <summary>
	/// Rounded down to a whole number first.
	/// </summary>
	public static string FormatNumber(float value)
	{
		return FormatNumber(Mathf.FloorToInt(value));
	}

	/// <summary>
	/// The two largest units of the span with the meta constants' formats: days and hours, hours and
	/// minutes, minutes and seconds, or seconds. A negative span shows as zero.
	/// </summary>
	public static string FormatTime(TimeSpan span)
	{
		if (span < TimeSpan.Zero)
		{
			span = TimeSpan.Zero;
		}
		if (span.Days > 0)
		{
			return FormatWith(metaFormat(m => m.timeFormatDH, "{0}d {1}h"), span.Days, span.Hours);
		}
		if (span.Hours > 0)
		{
			return FormatWith(metaFormat(m => m.timeFormatHM, "{0}h {1}m"), span.Hours, span.Minutes);
		}
		if (span.Minutes > 0)
		{
			return FormatWith(metaFormat(m => m.timeFormatMS, "{0}m {1}s"), span.Minutes, span.Seconds);
		}
		return FormatWith(metaFormat(m => m.timeFormatS, "{0}s"), span.Seconds, 0);
	}

	/// <summary>
	/// Like FormatTime, but under an hour only the minutes are shown (rounded up), and under a
	/// minute only the seconds.
	/// </summary>
	public static string FormatTimeShort(TimeSpan span)
	{
		if (span < TimeSpan.Zero)
		{
			span = TimeSpan.Zero;
		}
		if (span.Days > 0)
		{
			return FormatWith(metaFormat(m => m.timeFormatDH, "{0}d {1}h"), span.Days, span.Hours);
		}
		if (span.Hours > 0)
		{
			return FormatWith(metaFormat(m => m.timeFormatHM, "{0}h {1}m"), span.Hours, span.Minutes);
		}
		if (span.Minutes > 0)
		{
			int minutes = Mathf.CeilToInt((float)span.TotalMinutes);
			return FormatWith(metaFormat(m => m.timeFormatM, "{0}m"), minutes, 0);
		}
		return FormatWith(metaFormat(m => m.timeFormatS, "{0}s"), span.Seconds, 0);
	}

	/// <summary>
	/// How long ago, in the largest whole unit: "TIME_Ago_Days" and so on with &lt;VALUE&gt;,
	/// "TIME_Ago_Now" under a minute.
	/// </summary>
	public static string FormatTimeAgo(TimeSpan span)
	{
		if (span.TotalDays >= 1.0)
		{
			return TextManager.Msg("TIME_Ago_Days").Replace("<VALUE>", FormatNumber((int)span.TotalDays));
		}
		if (span.TotalHours >= 1.0)
		{
			return TextManager.Msg("TIME_Ago_Hours").Replace("<VALUE>", FormatNumber((int)span.TotalHours));
		}
		if (span.TotalMinutes >= 1.0)
		{
			return TextManager.Msg("TIME_Ago_Minutes").Replace("<VALUE>", FormatNumber((int)span.TotalMinutes));
		}
		return TextManager.Msg("TIME_Ago_Now");
	}

	private static string metaFormat(Func<MetaConsts, string> field, string fallback)
	{
		string format = (MetaConstsManager.metaConsts != null) ? field(MetaConstsManager.metaConsts) : null;
		return string.IsNullOrEmpty(format) ? fallback : format;
	}

	private static string FormatWith(string format, int first, int second)
	{
		return string.Format(format, first, second);
	}

	#endregion

	#region XP and levels

	public static int GetHeroLevel()
	{
		return MonoSingletonAuto<ProfileManager>.Instance.GetHeroXPLevel();
	}

	/// <summary>
	/// The XP a hero level takes to reach the next one (its commodityXP level-up cost), 0 at the
	/// top level.
	/// </summary>
	private static int XPToLevelUp(HeroCardDefinition definition)
	{
		if (definition == null || string.IsNullOrEmpty(definition.levelUpID) || definition.levelUpCost == null)
		{
			return 0;
		}
		foreach (string cost in definition.levelUpCost)
		{
			string[] parts = cost.Split(':');
			int amount;
			if (parts.Length == 2 && parts[0] == "commodityXP" && int.TryParse(parts[1], out amount))
			{
				return amount;
			}
		}
		return 0;
	}

	private static HeroCardDefinition FirstHeroDefinition()
	{
		HeroCardDefinition first = null;
		foreach (HeroCardDefinition definition in MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<HeroCardDefinition>())
		{
			if (first == null || definition.level < first.level)
			{
				first = definition;
			}
		}
		return first;
	}

	/// <summary>
	/// Walks the hero levels from the first, spending totalXP on each level-up: the level reached,
	/// the XP left over towards the next level and the XP that level-up takes (0 at the top).
	/// </summary>
	public static void GetXPProgress(int totalXP, out int level, out int progressToNextLevel, out int requiredXPForNextLevel, out Color fillColour)
	{
		HeroCardDefinition definition = FirstHeroDefinition();
		int remaining = Mathf.Max(0, totalXP);
		int required = XPToLevelUp(definition);
		while (definition != null && required > 0 && remaining >= required)
		{
			HeroCardDefinition next = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<HeroCardDefinition>(definition.levelUpID);
			if (next == null)
			{
				break;
			}
			remaining -= required;
			definition = next;
			required = XPToLevelUp(definition);
		}
		level = (definition != null) ? definition.level : 0;
		progressToNextLevel = (required > 0) ? remaining : 0;
		requiredXPForNextLevel = required;
		GetXPProgressColour(level, out fillColour);
	}

	/// <summary>
	/// As above with the progress as a fraction of the level, 1 at the top level.
	/// </summary>
	public static void GetXPProgress(int totalXP, out int level, out float progressFraction, out Color fillColour)
	{
		int progress;
		int required;
		GetXPProgress(totalXP, out level, out progress, out required, out fillColour);
		progressFraction = (required != 0) ? (progress / (float)required) : 1f;
	}

	public static int GetXPProgressAsLevel(int totalXP)
	{
		int level;
		int progress;
		int required;
		Color colour;
		GetXPProgress(totalXP, out level, out progress, out required, out colour);
		return level;
	}

	/// <summary>
	/// The player's hero: its level, its XP (spent on each level-up) towards the next, and what
	/// that takes.
	/// </summary>
	public static void GetHeroXPProgress(out int level, out int progressToNextLevel, out int requiredXPForNextLevel, out Color fillColour)
	{
		HeroCardDefinition definition = HeroCardDefinition.GetHeroCardDefinition();
		level = (definition != null) ? definition.level : 0;
		requiredXPForNextLevel = XPToLevelUp(definition);
		progressToNextLevel = (requiredXPForNextLevel > 0) ? Mathf.Min(MonoSingletonAuto<ProfileManager>.Instance.XP(), requiredXPForNextLevel) : 0;
		GetXPProgressColour(level, out fillColour);
	}

	public static void GetHeroXPProgress(out int level, out float progressFraction, out Color fillColour)
	{
		int progress;
		int required;
		GetHeroXPProgress(out level, out progress, out required, out fillColour);
		progressFraction = (required != 0) ? (progress / (float)required) : 1f;
	}

	/// <summary>
	/// The levelColour (RGB, 0 to 255) of the hero definition of that level; white when it has none.
	/// </summary>
	public static void GetXPProgressColour(int level, out Color fillColour)
	{
		fillColour = Color.white;
		foreach (HeroCardDefinition definition in MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<HeroCardDefinition>())
		{
			if (definition.level == level && definition.levelColour != null && definition.levelColour.Length >= 3)
			{
				fillColour = new Color32((byte)definition.levelColour[0], (byte)definition.levelColour[1], (byte)definition.levelColour[2], 255);
				return;
			}
		}
	}

	/// <summary>
	/// The localised name of a squad rank.
	/// </summary>
	public static string GetRankName(int rank)
	{
		return TextManager.Msg("SQUAD_RankName_" + rank.ToString());
	}

	#endregion

	#region Leagues and cartels

	/// <summary>
	/// The inverse of LeaderboardUIManager.GetLeagueIndex: index 0 is no league (major 0) and 22 the
	/// top league (major 8), both without a sub-league (minor -1); between them three sub-leagues per
	/// major league, e.g. 5 is major 2, minor 1.
	/// </summary>
	public static void DecomposeLeagueIndex(int leagueIndex, out int major, out int minor)
	{
		if (leagueIndex <= 0)
		{
			major = 0;
			minor = -1;
		}
		else if (leagueIndex >= 22)
		{
			major = 8;
			minor = -1;
		}
		else
		{
			major = (leagueIndex - 1) / 3 + 1;
			minor = (leagueIndex - 1) % 3;
		}
	}

	/// <summary>
	/// The badge sprite of the major league and the overlay of the sub-league (empty without one).
	/// </summary>
	public static void GetLeagueIconsFromIndex(int leagueIndex, out string spriteMajor, out string spriteMinor)
	{
		int major;
		int minor;
		DecomposeLeagueIndex(leagueIndex, out major, out minor);
		spriteMajor = "Icon_League_" + major.ToString();
		spriteMinor = (minor >= 0) ? ("Icon_SubLeague_" + minor.ToString()) : string.Empty;
	}

	public static string GetCartelIconFromIndex(int iconIndex)
	{
		return "Icon_Cartel_" + Mathf.Max(0, iconIndex).ToString();
	}

	/// <summary>
	/// The text key naming how a cartel can be joined.
	/// </summary>
	public static string GetCartelAccessibilityAsManagedText(MetaCartel.Accessibility access)
	{
		return (access == MetaCartel.Accessibility.InviteOnly) ? "CARTEL_Access_InviteOnly" : "CARTEL_Access_Open";
	}

	public static string GetCartelRankAsText(MetaCartelRank rank)
	{
		return TextManager.Msg("CARTEL_Rank_" + rank.ToString());
	}

	#endregion

	#region Damage types

	/// <summary>
	/// The icon and tint of a damage element; an undefined element gets the plain attack icon.
	/// </summary>
	public static void GetDamageSpriteAndColour(DamageHandlerBase.DamageElement element, out string sprite, out Color colour)
	{
		int index = (int)element;
		if (index < 0 || index >= damageColours.Length)
		{
			sprite = "Icon_ATK";
			colour = Color.white;
			return;
		}
		sprite = "Icon_ATK_" + element.ToString();
		colour = damageColours[index];
	}

	public static string GetDamageTypeAsString(DamageHandlerBase.DamageElement element)
	{
		return element.ToString();
	}

	/// <summary>
	/// The element of the weapon with that ID; Undefined for an unknown weapon.
	/// </summary>
	public static DamageHandlerBase.DamageElement GetWeaponDamageType(string weaponID)
	{
		WeaponDatabase.WeaponDBItem weapon = string.IsNullOrEmpty(weaponID) ? null : WeaponDatabase.GetWeaponByID(weaponID);
		return (weapon != null) ? weapon.GetDamageElement() : DamageHandlerBase.DamageElement.Undefined;
	}

	#endregion

	#region Commodities and rewards

	/// <summary>
	/// "RRGGBB" or "RRGGBBAA", with or without '#'; fallback when it doesn't parse.
	/// </summary>
	public static Color ConvertHexToColour(string hex, Color fallback)
	{
		if (string.IsNullOrEmpty(hex))
		{
			return fallback;
		}
		string digits = hex.TrimStart('#');
		uint value;
		if ((digits.Length != 6 && digits.Length != 8) || !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
		{
			return fallback;
		}
		if (digits.Length == 6)
		{
			value = (value << 8) | 0xFF;
		}
		return new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
	}

	/// <summary>
	/// The gem price of a "commodityX:amount" cost: gems are themselves, gold, oil, elixir and
	/// medals go through the meta constants' tables. False for anything else.
	/// </summary>
	public static bool ConvertCommodityToHard(string commodity, out int hardCost)
	{
		hardCost = 0;
		if (string.IsNullOrEmpty(commodity))
		{
			return false;
		}
		string[] parts = commodity.Split(':');
		int amount;
		if (parts.Length != 2 || !int.TryParse(parts[1], out amount))
		{
			return false;
		}
		switch (parts[0])
		{
		case "commodityGem":
			hardCost = amount;
			return true;
		case "commodityGold":
		case "commodityOil":
		case "commodityElixir":
			hardCost = MetaConstsManager.CommodityToHard(parts[0], amount);
			return true;
		}
		if (parts[0].StartsWith("commodityMedal"))
		{
			hardCost = MetaConstsManager.MedalToHard(amount);
			return true;
		}
		return false;
	}

	/// <summary>
	/// A reward is shown unless its ID starts with one of the meta constants' filterRewardCards,
	/// which filterRewardCards_ForceIn and the caller's filterIn override.
	/// </summary>
	public static bool ShouldShowCard(string reward, string[] filterIn)
	{
		if (string.IsNullOrEmpty(reward))
		{
			return false;
		}
		string fid = reward.Split(':')[0];
		if (StartsWithAny(fid, filterIn))
		{
			return true;
		}
		MetaConsts consts = MetaConstsManager.metaConsts;
		if (consts != null && StartsWithAny(fid, consts.filterRewardCards_ForceIn))
		{
			return true;
		}
		return consts == null || !StartsWithAny(fid, consts.filterRewardCards);
	}

	public static bool ShouldShowCard(MetaCard card, string[] filterIn)
	{
		return card != null && ShouldShowCard(card.FID, filterIn);
	}

	private static bool StartsWithAny(string fid, string[] prefixes)
	{
		if (prefixes != null)
		{
			foreach (string prefix in prefixes)
			{
				if (!string.IsNullOrEmpty(prefix) && fid.StartsWith(prefix))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Reports the cards received, with where they came from, as a PlayerReceivesItem event.
	/// </summary>
	public static void RecordAnalyticsForCardReward(List<MetaCard> cards, string source, string purchaseID)
	{
		List<string> rewards = new List<string>();
		if (cards != null)
		{
			foreach (MetaCard card in cards)
			{
				rewards.Add(card.FID + ":" + card.Value.ToString());
			}
		}
		SendCardRewardEvent(rewards, source, purchaseID);
	}

	public static void RecordAnalyticsForCardReward(string reward, string source)
	{
		SendCardRewardEvent(new List<string> { reward }, source, string.Empty);
	}

	private static void SendCardRewardEvent(List<string> rewards, string source, string purchaseID)
	{
		if (!MonoSingletonAuto<AnalyticsDataManager>.ValidInstance() || MonoSingletonAuto<AnalyticsDataManager>.Instance.SA_Skip(AnalyticsDataManager.EventMask.PlayerReceivesItem))
		{
			return;
		}
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["source"] = source;
		data["items"] = rewards.ToArray();
		if (!string.IsNullOrEmpty(purchaseID))
		{
			data["purchaseID"] = purchaseID;
		}
		MonoSingletonAuto<ProfileManager>.Instance.RequestLogGeneric(AnalyticsDataManager.EventMask.PlayerReceivesItem, JsonMapper.ToJson(data), delegate(bool error)
		{
			if (error)
			{
				ServerErrorHandler.ProcessServerError();
			}
		});
	}

	/// <summary>
	/// After rewards: when a commodity now holds more than its storage takes, the player is told
	/// which, once per check.
	/// </summary>
	public static void CheckCardLimits()
	{
		ProfileManager.CommoditySummary summary = MonoSingletonAuto<ProfileManager>.Instance.GetCommoditySummary();
		if (summary == null)
		{
			return;
		}
		List<string> overflowing = new List<string>();
		foreach (KeyValuePair<string, int> stock in summary.Stock)
		{
			int capacity;
			if (summary.Capacity.TryGetValue(stock.Key, out capacity) && capacity > 0 && stock.Value > capacity)
			{
				overflowing.Add(TextManager.Msg("commodity" + stock.Key));
			}
		}
		if (overflowing.Count == 0)
		{
			return;
		}
		ModalGenericDialog dialog = ModalGenericDialog.FetchDialog();
		if (dialog != null)
		{
			dialog.SetActionHandler(null, true);
			dialog.SetCloseHandler(null, true);
			dialog.InvokeDialog(TextManager.Msg("CARDLIMIT_StorageFull_Title"), TextManager.Msg("CARDLIMIT_StorageFull_Prompt").Replace("<NAME>", string.Join(", ", overflowing.ToArray())), TextManager.Msg("CARDLIMIT_StorageFull_ButtonText"), null, Layers.User_UIBluescreen);
		}
	}

	/// <summary>
	/// Plays the commodity's collect effect at root, on layer, with its sound; with
	/// flyToCounter the particles head for the commodity's counter in the player stats.
	/// onComplete runs when the effect has been released.
	/// </summary>
	public static void PlayEffectCollect(int value, string commodity, GameObject root, bool flyToCounter, Action onComplete, Layers layer)
	{
		if (value <= 0 || root == null || !MonoSingleton<UIGame>.ValidInstance(false))
		{
			if (onComplete != null)
			{
				onComplete();
			}
			return;
		}
		CommodityEffectInfo effectInfo = null;
		if (MonoSingleton<UIGame>.Instance.commodityEffects != null)
		{
			effectInfo = MonoSingleton<UIGame>.Instance.commodityEffects.Find(x => x.commodity == commodity);
		}
		GameObject goEffect = null;
		if (effectInfo != null)
		{
			GameObject prefab = (UIManager.Definition == UIDefinition.HD) ? effectInfo.effectHD : effectInfo.effectSD;
			if (prefab != null)
			{
				goEffect = ZALVATIA.SceneManager.ObjectPools.Instantiate(prefab);
			}
			if (!string.IsNullOrEmpty(effectInfo.soundFX))
			{
				Fabric.EventManager.Instance.PostEvent(effectInfo.soundFX);
			}
		}
		if (goEffect != null)
		{
			Helper.SetParentLocal(goEffect, root.transform);
			goEffect.transform.localPosition = Vector3.zero;
			goEffect.transform.localScale = Vector3.one;
			Helper.SetLayer(goEffect, (int)layer, true);
			if (flyToCounter && MonoSingleton<MenuController>.Instance.uiCommonElements != null)
			{
				UIElement counter = Helper.FindInChildren<UIGrid>(MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_playerStats, "PF_Currency:" + commodity);
				UIImage target = (counter != null) ? Helper.FindInChildren<UIImage>(counter, "Image:Icon") : null;
				if (target != null)
				{
					foreach (ParticlePositionAttractor attractor in goEffect.GetComponentsInChildren<ParticlePositionAttractor>(true))
					{
						attractor.Target = target.gameObject;
					}
				}
			}
		}
		MonoSingleton<MenuController>.Instance.StartCoroutine(ReleaseCollectEffect(goEffect, onComplete));
	}

	private static IEnumerator ReleaseCollectEffect(GameObject goEffect, Action onComplete)
	{
		yield return new WaitForSeconds(collectEffectLifetime);
		if (goEffect != null)
		{
			ZALVATIA.SceneManager.ObjectPools.Destroy(goEffect);
		}
		if (onComplete != null)
		{
			onComplete();
		}
	}

	#endregion

	#region Missions

	public static void StartPVEMission(string missionUID, Action<bool> onComplete)
	{
		MonoSingletonAuto<MissionManager>.Instance.RequestStartMission(missionUID, delegate(bool error)
		{
			onComplete(error);
		});
	}

	public static void ProceedPVEMission(string missionUID, Action<bool> onComplete)
	{
		MonoSingletonAuto<MissionManager>.Instance.RequestProceedMission(missionUID, delegate(bool error)
		{
			onComplete(error);
		});
	}

	/// <summary>
	/// Finds the session's enemy first (which may fail with no enemy found), then proceeds.
	/// </summary>
	public static void ProceedPVPMission(string missionUID, Action<bool> onComplete)
	{
		MonoSingletonAuto<PVPManager>.Instance.NewPVPEnemy(delegate(bool error)
		{
			if (error)
			{
				onComplete(true);
				return;
			}
			ProceedPVEMission(missionUID, onComplete);
		});
	}

	/// <summary>
	/// Starts the mission against the session's enemy, then proceeds it.
	/// </summary>
	public static void StartProceedPVPMission(string missionUID, Action<bool> onComplete)
	{
		StartPVEMission(missionUID, delegate(bool error)
		{
			if (error)
			{
				onComplete(true);
				return;
			}
			ProceedPVEMission(missionUID, onComplete);
		});
	}

	#endregion

	#region Menus

	/// <summary>
	/// Shows the offer waiting at the trigger point, if any; onComplete gets false once it has
	/// closed (at once when there is none), true when its content failed to load.
	/// </summary>
	public static void ProcessOfferTriggerPoint(string triggerPointID, Action<bool> onComplete)
	{
		string offerID = MonoSingletonAuto<OfferManager>.Instance.OfferForTriggerPoint(triggerPointID);
		ModalOfferDialog dialog = string.IsNullOrEmpty(offerID) ? null : ModalDialogBase.FindDialogObject<ModalOfferDialog>("UIRoot:ContentOfferDialog2");
		if (dialog == null || !dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			onComplete(false);
			return;
		}
		dialog.BindOffer(offerID, string.Empty);
		dialog.LoadAssets(delegate(bool error)
		{
			if (error)
			{
				onComplete(true);
				return;
			}
			dialog.InvokeDialog(delegate
			{
				onComplete(false);
			});
		});
	}

	/// <summary>
	/// True on the frame the Android back button (the escape key) is pressed.
	/// </summary>
	public static bool TestForAndroidBackButton()
	{
		return Input.GetKeyDown(KeyCode.Escape);
	}

	public static void ViewWebPage(string url)
	{
		if (!string.IsNullOrEmpty(url))
		{
			Application.OpenURL(url);
		}
	}

	/// <summary>
	/// Lays out at once every UI root at or under go, so it is drawn right on the frame it shows.
	/// </summary>
	public static void ForceUpdate(GameObject go)
	{
		foreach (UIRoot root in go.GetComponentsInChildren<UIRoot>(true))
		{
			root.ForceUpdate();
		}
	}

	/// <summary>
	/// Whether a loaded menu scene has a "Model:" node for that key, where the model is placed.
	/// </summary>
	public static bool CheckIsAssetFileUsed(string modelKey)
	{
		if (!MonoSingleton<MenuControllerScenes>.ValidInstance(false))
		{
			return false;
		}
		foreach (GameObject root in MonoSingleton<MenuControllerScenes>.Instance.RootNodeMap().Values)
		{
			if (root != null && Helper.FindInChildren(root.transform, "Model:" + modelKey) != null)
			{
				return true;
			}
		}
		return false;
	}

	#endregion
}
