/*
 * Loads the language tables from the server, picks the game language, then loads that language's
 * text database and UI font. LoadData1 issues two requests that fill languageDic,
 * systemLanguageMap and defaultLanguage. LoadData2 must run after those callbacks: SelectLanguage
 * reads the stored PlayerPrefs choice or the device locale, and those lookups depend on the filled
 * dictionaries. EnumerateData1 and EnumerateData2 return the number of requests each load step
 * issues. The selected gameLanguage then drives the text file name, the culture used for
 * upper-casing and the font substitution.
 */
using UnityEngine;
using System;

using System.Text;
using System.Collections.Generic;

/// <summary>
/// Selects the game language and loads its text and fonts.
/// </summary>
public sealed class LanguageManager : MonoSingletonAuto<LanguageManager>
{
	[Serializable]
	public class LanguageInfo
	{
		/// <summary>
		/// Key into languageDic and the value stored in gameLanguage; languageCode names the text
		/// database file and cultureCode feeds ToUpperForGameCulture.
		/// </summary>
		public string languageType;
		public string languageCode;
		public string cultureCode;
		public bool isDefault;
		public bool isSupported;
	}

	[Serializable]
	public class SystemLanguageInfo
	{
		public string systemLanguage;
		public string languageType;
		/// <summary>
		/// Each entry is read as "COUNTRY:LanguageType" by LanguageFromSystemLanguage.
		/// </summary>
		public string[] countryCodeOverrides;
	}

	public class ListLanguageInfo
	{
		public List<LanguageInfo> data;
	}

	public class ListSystemLanguageInfo
	{
		public List<SystemLanguageInfo> data;
	}

	private string gameLanguage = string.Empty;
	private string defaultLanguage = string.Empty;
	private string systemLanguage = string.Empty;
	private string systemCountryCode = string.Empty;
	public string GameLanguage { get { return gameLanguage; } }
	public string SystemLanguage { get { return systemLanguage; } }
	public string SystemCountryCode { get { return systemCountryCode; } }

	/// <summary>
	/// Keyed by languageType; a later JSON entry with the same type replaces an earlier one.
	/// </summary>
	private Dictionary<string, LanguageInfo> languageDic = new Dictionary<string, LanguageInfo>();
	public Dictionary<string, LanguageInfo> LanguageDic { get { return languageDic; } }
	/// <summary>
	/// Keyed by systemLanguage strings such as "zh-hans" as produced by
	/// GetSystemLanguageAndCountry.
	/// </summary>
	private Dictionary<string, SystemLanguageInfo> systemLanguageMap = new Dictionary<string, SystemLanguageInfo>();

	private List<LanguageInfo> languageInfo;
	private List<SystemLanguageInfo> systemLanguageInfo;

	public void Awake()
	{
		// Runs before any tables are loaded, so languageDic is still empty here and the passed-in
		// default plays no part.
		GetSystemLanguageAndCountry(null, out systemLanguage, out systemCountryCode);
	}



	// Language used when no other language can be chosen
	private void SetDefaultLanguage(string lang)
	{
		defaultLanguage = lang;
	}

	// Sets the game language; returns true if the language is known and supported.
	public bool SetLanguage (string newLanguage, bool forceUKToUS = true)
	{
		// Force US English
		newLanguage = "English";
		bool isLanegurageChanged = false;
		if (languageDic != null && languageDic.ContainsKey(newLanguage))
		{
			LanguageInfo info = languageDic[newLanguage];
			if (info.isSupported)
			{
				gameLanguage = newLanguage;
				isLanegurageChanged = true;
			}
			else
			{
				gameLanguage = defaultLanguage;
			}
		}
		return isLanegurageChanged;
	}



	/// <summary>
	/// Maps a locale to a language type. Example: entry languageType "Chinese" with override
	/// "TW:Chinese Traditional" and country "TW" gives "Chinese Traditional". The loop never
	/// breaks, so the last matching override wins. An unmapped language returns defaultLanguage,
	/// which stays empty until LoadData1 has seen an isDefault entry.
	/// </summary>
	public string LanguageFromSystemLanguage(string systemLanguage, string systemCountryCode)
	{
		if (systemLanguageMap != null && systemLanguageMap.ContainsKey(systemLanguage))
		{
			SystemLanguageInfo info = systemLanguageMap[systemLanguage];
			string langType = info.languageType;
			if (info.countryCodeOverrides != null)
			{
				foreach(string keyVal in info.countryCodeOverrides)
				{
					if (keyVal != null)
					{
						// Entries without exactly one colon are ignored.
						string[] kv = keyVal.Split(':');
						if (kv.Length == 2 && kv[0] == systemCountryCode)
						{
							langType = kv[1];
						}
					}
				}
			}
			return langType;
		}

		return defaultLanguage;
	}

	public void GetSystemLanguageAndCountry(string _defaultLanguage, out string systemLanguage, out string systemCountry)
	{
		if (_defaultLanguage != null && languageDic != null && languageDic.ContainsKey(_defaultLanguage))
		{
			systemLanguage = languageDic[_defaultLanguage].languageCode;
			systemCountry = languageDic[_defaultLanguage].languageCode;
		}
		else
		{
			// Default system language & country
			systemLanguage = String.Empty;
			systemCountry = String.Empty;
		}

		// Reads the default java.util.Locale through the Android bridge, so this only works on an
		// Android player.
		AndroidJavaClass cls_Locale = new AndroidJavaClass("java/util/Locale");
		AndroidJavaObject obj_Locale = cls_Locale.CallStatic<AndroidJavaObject>("getDefault");
		systemCountryCode = obj_Locale.Call<string>("getCountry");
		systemLanguage = obj_Locale.Call<string>("getLanguage");

		if (systemCountryCode != null) systemCountryCode = systemCountryCode.ToUpper();
		if (systemLanguage != null) systemLanguage = systemLanguage.ToLower();

		// Chinese is split by region into script variants; other "zh" regions keep plain "zh".
		if (systemCountryCode != null && systemLanguage != null && systemLanguage == "zh")
		{
			if (systemCountryCode == "CN")
			{
				systemLanguage = "zh-hans";
			}
			else if (systemCountryCode == "TW")
			{
				systemLanguage = "zh-hant";
			}
		}
	}








    #region PRICE FORMAT
    //
    //-------------------------------------------------------------------------
    //  PRICE FORMAT
    //

	// Returns the store's formatted price. The currency is set to the currency symbol,
	// or empty if none is available.
	public string FormatPrice(string iapCurrencySymbol, float iapPrice, string iapFormattedPrice, out string currency_iso, out string currency_symbol)
	{
		// Null inputs become empty strings, and the ISO output receives the symbol.
		string _result = iapFormattedPrice  ?? string.Empty;
		currency_symbol = iapCurrencySymbol ?? string.Empty;
		currency_iso = currency_symbol;
		return _result;
	}
    #endregion


	public string ToUpperForGameCulture(string text)
	{
		string result = string.Empty;
		LanguageInfo info;
		// An unknown game language, or a culture name that CultureInfo.GetCultureInfo rejects with
		// an exception, falls back to the current culture's ToUpper.
		if(LanguageDic.TryGetValue(GameLanguage, out info))
		{
			try
			{
				result = text.ToUpper(System.Globalization.CultureInfo.GetCultureInfo(info.cultureCode));
			}
			catch
			{
				result = text.ToUpper();
			}
		}
		else
		{
			result = text.ToUpper();
		}
		return result;
	}






	#region Server Loading
	public int EnumerateData1()
	{
		// Matches the two requests issued by LoadData1.
		return 2;
	}

	public void LoadData1()
	{
		ServerDataManager sdm = MonoSingletonAuto<ServerDataManager>.Instance;
		// If several entries are marked isDefault, the last one processed becomes the default.
		sdm.RequestDataFile2("LanguageInfo.JSON", (string data) =>
			{
				languageInfo = ZALVATIAJson.ToObject<List<LanguageInfo>, ListLanguageInfo>(data, ZALVATIAJson.JsonLib.LitJson);
				foreach(LanguageInfo info in languageInfo)
				{
					languageDic[info.languageType] = info;

					if (info.isDefault)
					{
						SetDefaultLanguage(info.languageType);
					}
				}
			});

		sdm.RequestDataFile2("SystemLanguageMap.JSON", (string data) =>
			{
				systemLanguageInfo = ZALVATIAJson.ToObject<List<SystemLanguageInfo>, ListSystemLanguageInfo>(data, ZALVATIAJson.JsonLib.LitJson);
				foreach(SystemLanguageInfo info in systemLanguageInfo)
				{
					systemLanguageMap[info.systemLanguage] = info;
				}
			});
	}

	public int EnumerateData2()
	{
		// Matches the single request issued by LoadData2.
		return 1;
	}

	public void LoadData2()
	{
		SelectLanguage();

		LanguageInfo info = null;
		// Falls back to "en" when GameLanguage has no entry, giving a file name such as
		// TextDBName_en.JSON.
		string lang = "en";
		if (LanguageDic.TryGetValue(GameLanguage, out info))
		{
			lang = info.languageCode;
		}
		string sTextDB = ProjectGlobals.TextDBName + "_" + lang + ".JSON";
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(sTextDB, (string data) =>
			{
				Dictionary<string, string> d = ZALVATIAJson.ToObject<Dictionary<string, string>>(data, ZALVATIAJson.JsonLib.LitJson);
				TextManager.Load(d , "en");
			});
	}
	#endregion

	public void SetLanguageAndStore(string newLanguage, bool forceUKToUS = true)
	{
		SetLanguage(newLanguage, forceUKToUS);
		// Stores the argument exactly as passed; SelectLanguage reads it back on the next load.
		PlayerPrefs.SetString("UIGameLanguage", newLanguage);
	}

	private void SelectLanguage()
	{
		// Read stored language
		string tempStr = PlayerPrefs.GetString("UIGameLanguage", string.Empty);
		gameLanguage = tempStr;
		if (gameLanguage == string.Empty)
		{
			gameLanguage = defaultLanguage;
		}
		gameLanguage = "English";

		GetSystemLanguageAndCountry(gameLanguage, out systemLanguage, out systemCountryCode);

		// The stored choice is tried first. If none is stored, or SetLanguage rejects it, the
		// language mapped from the device locale is used instead.
		if (tempStr.Length == 0 || !SetLanguage(tempStr, true))
		{
			SetLanguage(LanguageFromSystemLanguage(systemLanguage, systemCountryCode), true);
		}

		UIFontStyle tgtFontStyle = UIFontStyle.Find("hhUI");
		UIFontStyle srcFontStyle;
		// Any language not listed here, English included, gets the backup font.
		switch (gameLanguage)
		{
		case "Russian":
			srcFontStyle = Resources.Load("hhUI_Russian", typeof(UIFontStyle)) as UIFontStyle;
			break;
		case "Chinese Simplified":
			srcFontStyle = Resources.Load("hhUI_Chinese", typeof(UIFontStyle)) as UIFontStyle;
			break;
		case "Chinese Traditional":
			srcFontStyle = Resources.Load("hhUI_ChineseTW", typeof(UIFontStyle)) as UIFontStyle;
			break;
		case "Japanese":
			srcFontStyle = Resources.Load("hhUI_Japanese", typeof(UIFontStyle)) as UIFontStyle;
			break;
		case "Korean":
			srcFontStyle = Resources.Load("hhUI_Korean", typeof(UIFontStyle)) as UIFontStyle;
			break;
		default:
			// This is a last resort in case none of the above fonts are working.
			srcFontStyle = Resources.Load("hhUI_Backup", typeof(UIFontStyle)) as UIFontStyle;
			break;
		}
		// Substitutes the loaded font into the shared "hhUI" style, so every UI element using that
		// style picks up the font.
		UIFontStyle.Substitute(tgtFontStyle, srcFontStyle);
	}
}
