/*
 * Tests call ServerDataManager's encoding helpers directly, checking round trips and refusals,
 * then read a profile through LitJson and dates through ServerTime.
 */
using System;
using System.Text;
using UnityEngine;
using Xunit;

// The encodings the game's server traffic and data files rest on: LZ4 packing and Base85 text of
// data files, AES, MD5 hashes, and the profile's player text, IDs and times.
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
		// Each malformed text must raise OverflowException in particular, not some other error.
		Assert.Throws<OverflowException>(() => ServerDataManager.Base85Decode(text));
	}

	[Fact]
	public void TruncatedPackedDataIsRefused()
	{
		byte[] packed = ServerDataManager.Compress("{\"name\":\"a data file\",\"value\":12345}");
		// Dropping the last three bytes, or passing two bytes, must throw rather than return
		// partial text.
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

		// The 29 plain bytes come back as 32, two whole 16-byte AES blocks; empty input or an
		// empty key gives null instead of throwing.
		Assert.Equal(32, secret.Length);
		Assert.NotEqual(plain, secret[..plain.Length]);
		Assert.Equal(plain, ServerDataManager.DecryptAes(secret, key, iv));
		Assert.Null(ServerDataManager.EncryptAes(new byte[0], key, iv));
		Assert.Null(ServerDataManager.DecryptAes(secret, new byte[0], iv));
	}

	[Fact]
	public void DataFileHashIsTheMd5OfItsText()
	{
		// The expected value is the MD5 digest of "abc" in lowercase hex.
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", ServerDataManager.GetD5("abc"));
	}

	[Fact]
	public void ProfileFromTheServerReadsPlayerTextIdsAndTimes()
	{
		Profile profile = LitJson.JsonMapper.ToObject<Profile>("{\"Name\":\"Zo%C3%AB %26 co\",\"CartelUID\":\"c42\",\"FirstLogin\":\"2016-05-01T12:30:00Z\"}");

		Assert.Equal("Zoë & co", (string)profile.Name);
		// The name is read percent-decoded, and SendString encodes it again, with spaces as %20.
		Assert.Equal("Zo%C3%AB%20%26%20co", profile.Name.SendString());
		Assert.True(profile.CartelUID == (MetaID)"c42");
		Assert.Equal(new DateTime(2016, 5, 1, 12, 30, 0, DateTimeKind.Utc), profile.FirstLogin.Time());
	}

	[Theory]
	[InlineData("5/1/16", "2016-01-05T00:00:00Z")]
	[InlineData("2016-12-25", "")]
	public void SpreadsheetDatesAreReadDayFirst(string date, string expected)
	{
		// As MetaMissionsGlobalManager reads mission dates.
		ServerTime time = new ServerTime(string.Empty);
		// "5/1/16" is read day first, as 5 January 2016, while the ISO form is not accepted:
		// IsValid is false and ToString is empty.
		time.SetFromSSUKDate(date);
		Assert.Equal(expected != "", time.IsValid());
		Assert.Equal(expected, time.ToString());
	}
}
