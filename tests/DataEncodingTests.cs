using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Xunit;

// The encodings the game's server traffic and data files rest on: LZ4 packing and Base85 text of
// data files, AES, MD5 hashes, the profile's player text, IDs and times, and JSON data files.
public class DataEncodingTests
{
	public DataEncodingTests()
	{
		PlayerLoop.Reset();
	}

	[Fact]
	public void DataFileTextComesBackFromItsPackedBase85Form()
	{
		// Lengths that end in every size of Base85 group.
		for (string json = "{\"a\":[1,2,3]}"; json.Length < 18; json += " ") {
			string sent = ServerDataManager.Base85Encode(ServerDataManager.Compress(json));
			Assert.Equal(json, ServerDataManager.DecompressToSting(ServerDataManager.Base85Decode(sent)));
		}
	}

	[Theory]
	[InlineData("abcd\"")]
	[InlineData("abcde1")]
	[InlineData("~~~~~")]
	public void MalformedBase85IsRefused(string text)
	{
		Assert.Throws<OverflowException>(() => ServerDataManager.Base85Decode(text));
	}

	[Fact]
	public void TruncatedPackedDataIsRefused()
	{
		byte[] packed = ServerDataManager.Compress("{\"name\":\"a data file\",\"value\":12345}");
		Assert.ThrowsAny<Exception>(() => ServerDataManager.DecompressToSting(packed[..(packed.Length - 3)]));
		Assert.ThrowsAny<Exception>(() => ServerDataManager.DecompressToSting(new byte[] { 1, 2 }));
	}

	[Fact]
	public void AesGivesBackWhatItEncryptedWithTheSameKey()
	{
		byte[] key = new byte[32];
		byte[] iv = new byte[16];
		for (int i = 0; i < key.Length; i++) {
			key[i] = (byte)(i * 7 + 3);
		}
		byte[] plain = Encoding.ASCII.GetBytes("a data file of 29 plain bytes");

		byte[] secret = ServerDataManager.EncryptAes(plain, key, iv);

		Assert.Equal(32, secret.Length);
		Assert.NotEqual(plain, secret[..plain.Length]);
		Assert.Equal(plain, ServerDataManager.DecryptAes(secret, key, iv));
		Assert.Null(ServerDataManager.EncryptAes(new byte[0], key, iv));
		Assert.Null(ServerDataManager.DecryptAes(secret, new byte[0], iv));
	}

	[Fact]
	public void DataFileHashIsTheMd5OfItsText()
	{
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", ServerDataManager.GetD5("abc"));
	}

	[Fact]
	public void ProfileFromTheServerReadsPlayerTextIdsAndTimes()
	{
		Profile profile = LitJson.JsonMapper.ToObject<Profile>("{\"Name\":\"Zo%C3%AB %26 co\",\"CartelUID\":\"c42\",\"FirstLogin\":\"2016-05-01T12:30:00Z\",\"ChatBanUntil\":\"2999-01-01T00:00:00Z\",\"PushNotifs\":3}");

		Assert.Equal("Zoë & co", (string)profile.Name);
		Assert.Equal("Zo%C3%AB%20%26%20co", profile.Name.SendString());
		Assert.True(profile.CartelUID == (MetaID)"c42");
		Assert.Equal(new DateTime(2016, 5, 1, 12, 30, 0, DateTimeKind.Utc), profile.FirstLogin.Time());
		Assert.Equal("2016-05-01T12:30:00Z", profile.FirstLogin.RawString());
		Assert.True(profile.FirstLogin.IsInThePast());
		Assert.True(profile.ChatBanUntil.IsInTheFuture());
		Assert.True(profile.ChatBanUntil.SpanToServer() > TimeSpan.Zero);
		Assert.True(profile.FirstLogin.SpanFromServer() > TimeSpan.Zero);
		Assert.True(profile.ChatBanUntil.IsInTheFuture(profile.FirstLogin));
	}

	[Theory]
	[InlineData("25/12/2016 18:30", "2016-12-25T18:30:00Z")]
	[InlineData("5/1/16", "2016-01-05T00:00:00Z")]
	[InlineData("2016-12-25", "")]
	[InlineData("", "")]
	public void SpreadsheetDatesAreReadDayFirst(string date, string expected)
	{
		// As MetaMissionsGlobalManager reads mission dates.
		ServerTime time = new ServerTime(string.Empty);
		time.SetFromSSUKDate(date);
		Assert.Equal(expected != "", time.IsValid());
		Assert.Equal(expected, time.ToString());
	}

	[Fact]
	public void EqualTimesWrittenDifferentlyShareADictionaryEntry()
	{
		// As CardEventManager keys its schedule.
		Dictionary<ServerTime, int> byDate = new Dictionary<ServerTime, int>(new ServerTimeEqualityComparer());
		byDate[new ServerTime("2016-05-01T12:30:00Z")] = 1;
		byDate[new ServerTime("2016-05-01T13:30:00+01:00")] = 2;
		byDate[new ServerTime(new DateTime(2016, 5, 1, 12, 30, 1))] = 3;
		Assert.Equal(2, byDate.Count);
		Assert.Equal(2, byDate[new ServerTime(1462105800L)]);
	}

	[Fact]
	public void IdsCompareByTheirTextAndEmptyOrZeroIsNoId()
	{
		Dictionary<MetaID, string> names = new Dictionary<MetaID, string>();
		names[(MetaID)"p1"] = "first";
		names[new MetaID("p1")] = "again";
		Assert.Single(names);
		Assert.True((MetaID)123L == new MetaID(123L));
		Assert.False((MetaID)123L == (MetaID)124L);
		Assert.True(new MetaID(123L).Valid());
		Assert.False(MetaID.None.Valid());
		Assert.False(((MetaID)"0").Valid());
	}

	// RequestDataFile2 hands its callers the file's JSON wrapped as the value of "data".
	static string AsRequestDataFile2Gives(string json)
	{
		return "{\n\t\"data\":\n" + json + "\n}";
	}

	[Fact]
	public void DataFileListsAreReadAsTheirManagersReadThem()
	{
		List<LeaderboardUIManager.LeagueInfo> leagues = ZALVATIAJson.ToObject<List<LeaderboardUIManager.LeagueInfo>, LeaderboardUIManager.ListLeagueInfo>(
			AsRequestDataFile2Gives("[{\"name\":\"Bronze\",\"min\":0,\"max\":99,\"winFromStars\":[\"1\",\"2\"]},{\"name\":\"Silver\",\"min\":100}]"), ZALVATIAJson.JsonLib.UnityJson);
		Assert.Equal(new[] { "Bronze", "Silver" }, leagues.ConvertAll(l => l.name));
		Assert.Equal(99, leagues[0].max);

		List<LanguageManager.LanguageInfo> languages = ZALVATIAJson.ToObject<List<LanguageManager.LanguageInfo>, LanguageManager.ListLanguageInfo>(
			AsRequestDataFile2Gives("[{\"languageType\":\"English\",\"languageCode\":\"en\",\"isDefault\":true}]"), ZALVATIAJson.JsonLib.LitJson);
		Assert.True(languages[0].isDefault);

		// RequestDataFile hands the file as it is: a top-level array.
		List<MakeItRainData> rain = ZALVATIAJson.ToObject<List<MakeItRainData>>("[{\"day\":2,\"cashValue\":50,\"maxMultiplier\":1.5}]", ZALVATIAJson.JsonLib.UnityJson);
		Assert.Equal(1.5f, rain[0].maxMultiplier);
		Assert.Equal(50, rain[0].cashValue);
	}
}
