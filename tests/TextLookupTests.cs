using System.Reflection;
using UnityEngine;
using Xunit;

// Text lookup: LanguageManager picks the language and loads its text data file into TextManager,
// which answers by key, with A/B remaps from the meta constants and tokens filled by delegates.
public class TextLookupTests
{
	LanguageManager languages;

	public TextLookupTests()
	{
		GameFeed.Reset();
		languages = MonoSingletonAuto<LanguageManager>.Instance;
	}

	// The boot's two language steps, then the text data file they ask for.
	void LoadText(string textDB)
	{
		languages.LoadData1();
		GameFeed.DataFile("LanguageInfo.JSON", """
[{"languageType":"English","languageCode":"en","cultureCode":"en-US","isDefault":true,"isSupported":true},
{"languageType":"French","languageCode":"fr","cultureCode":"fr-FR","isSupported":false}]
""");
		GameFeed.DataFile("SystemLanguageMap.JSON", """
[{"systemLanguage":"pt","languageType":"Portuguese","countryCodeOverrides":["BR:Brazilian","bad","PT:European"]}]
""");
		languages.LoadData2();
		GameFeed.DataFile(ProjectGlobals.TextDBName + "_en.JSON", textDB);
	}

	[Fact]
	public void TheLanguagesTextIsLoadedAndLookedUpByKey()
	{
		LoadText("""{"MENU_Shop":"Shop","commodityGold":"Gold"}""");
		Assert.Equal("English", languages.GameLanguage);
		Assert.Equal("Shop", TextManager.Msg("MENU_Shop"));
		Assert.True(TextManager.GetHasMessage("commodityGold"));
		// A missing key shows itself, so the gap is seen.
		Assert.False(TextManager.GetHasMessage("MENU_Quit"));
		Assert.Equal("MENU_Quit", TextManager.Msg("MENU_Quit"));
		Assert.Equal(string.Empty, TextManager.Msg(null));
	}

	[Fact]
	public void TokensAreFilledByTheDelegatesRegisteredForThem()
	{
		LoadText("""{"TUT_Enemies":"Defeat <NUMENEMIES> enemies","TUT_Other":"No <NAME> here"}""");
		ActionStageManager stages = MonoSingletonAuto<ActionStageManager>.Instance;
		stages.SetTokenizingStage(null);
		Assert.Equal("Defeat CANNOT EVALUATE enemies", TextManager.TokenisedMsg("TUT_Enemies"));

		ActionStage stage = new GameObject("Stage").AddComponent<ActionStage>();
		stage.CalculateNumEnemies();
		stages.SetTokenizingStage(stage);
		Assert.Equal("Defeat 0 enemies", TextManager.TokenisedMsg("TUT_Enemies"));
		Assert.Equal("No <NAME> here", TextManager.TokenisedMsg("TUT_Other"));
	}

	[Fact]
	public void ABTestKeysFromTheMetaConstantsPointAKeyAtAnotherMessage()
	{
		LoadText("""{"BUTTON_Play":"Play","BUTTON_PlayB":"Play now!","BUTTON_Raid":"Raid"}""");
		MetaConstsManager.LoadData();
		GameFeed.DataFile(MonoSingletonAuto<ProfileManager>.Instance.CreateTweakFileName(),
			"""{"abMsgKeys":["BUTTON_Play:BUTTON_PlayB","BUTTON_Raid:BUTTON_RaidB"]}""");
		MetaConstsManager.ConcreteABTests();
		typeof(GameFlow).GetMethod("RemapABTestMsgKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

		Assert.Equal("Play now!", TextManager.Msg("BUTTON_Play"));
		// A remap to a message that does not exist keeps the key's own.
		Assert.Equal("Raid", TextManager.Msg("BUTTON_Raid"));
	}

	[Fact]
	public void TheDevicesLanguageAndCountryChooseTheGameLanguage()
	{
		LoadText("{}");
		Assert.Equal("European", languages.LanguageFromSystemLanguage("pt", "PT"));
		Assert.Equal("Portuguese", languages.LanguageFromSystemLanguage("pt", "AO"));
		Assert.Equal("English", languages.LanguageFromSystemLanguage("de", "DE"));
	}
}
