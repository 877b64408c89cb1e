using Xunit;

// Moving a profile to another device: the code made on the old device, its preview and the
// transfer to the new device's social account, through the ProfileManager calls that
// ProfileTransferUtil makes (the util itself needs a signed-in social account, which the sign-in
// stand-in never has).
public class ProfileTransferTests : ServerFixture
{
	[Fact]
	public void ACodeShowsTheProfileAndMovesItToTheNewDevicesAccount()
	{
		Assert.True(Boot());
		Assert.False(Request(Profile.RequestGenerateCode));
		MetaTransferCode code = Profile.TransferCode;
		Assert.True(code.ValidTill.IsInTheFuture());
		int gold = Profile.Gold();

		// On the new device the player types the code shown; the util sends it marked as the
		// server's, in capitals.
		SwitchPlayer(true);
		string shown = code.Code.Substring(code.Code.IndexOf(':') + 1);
		string sent = "SG:" + shown.ToUpper();
		Assert.False(Request(del => Profile.RequestVerifyCode(sent, "G-new-device", "G", del)));
		Assert.Equal(gold, MonoSingletonAuto<ProfileTransferUtil>.Instance.GetCommodityCount(Profile.ProfilePeek, "commodityGold"));
		Assert.False(Request(del => Profile.RequestTransferProfile(sent, "G-new-device", "G", del)));

		Assert.False(Request(del => Profile.RequestQueryGameCentre2("G-new-device", "G", del)));
		Assert.Equal(ProfileManager.ProfilePermutationEnum.AuthAccountLinkedProfNotLinked, Profile.GetProfilePermutationEnum());
	}
}
