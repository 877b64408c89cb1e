/*
 * The constructor boots the first player; SwitchPlayer(true) moves the session to a second profile
 * on the same server, so steps before the switch belong to the first player and steps after it to
 * the second. Every request is expected to return false, and the effect is read from the profile's
 * cartel, chat and leaderboard data.
 */
using System.Linq;
using Xunit;

// The social jobs between two players on one server: a cartel made, found, joined and chatted in
// (the cartel screens), the global chat room, and the leaderboards (the leaderboard screen).
public class CartelChatAndLeaderboardTests : ServerFixture
{
	public CartelChatAndLeaderboardTests()
	{
		Assert.True(Boot());
	}

	[Fact]
	public void ACartelIsFoundAndJoinedByAnotherPlayerWhoSeesItsChat()
	{
		int gold = Profile.Gold();
		// Creating the cartel costs gold, which the assert on gold below checks without fixing the
		// amount.
		Assert.False(Request(del => Profile.RequestCreateCartel2("Gull Rock", "Never yield", 2, MetaCartel.Accessibility.Open, 0, del)));
		MetaCartel cartel = Profile.CartelData;
		Assert.Equal("Gull Rock", (string)cartel.Name);
		Assert.Equal(cartel.InternalID, Profile.GetProfile().CartelUID);
		Assert.True(Profile.Gold() < gold);
		Assert.False(Request(del => Profile.RequestCartelChatPutNew(new[] { "Welcome, crew" }, del)));

		SwitchPlayer(true);
		// The lower-case term finds "Gull Rock", and Single fails if the search returns any other
		// cartel or none.
		Assert.False(Request(del => Profile.RequestSearchCartel("gull", 10, del)));
		MetaCartel found = Profile.GetCartelOverviews().Single();
		Assert.True(CartelHelpers.CheckCartelJoinCriteria(Profile.Trophies(), found));
		Assert.False(Request(del => Profile.RequestJoinCartel(found.InternalID, del)));
		// Two members: the creator and the player who has just joined.
		Assert.Equal(2, Profile.CartelData.NumMembers);
		Assert.False(Request(del => Profile.RequestCartelChatGetAll(50, del)));
		// The joiner sees the one message the creator posted before the switch.
		Assert.Single(Profile.cartelChat.messages);

		Assert.False(Request(Profile.RequestLeaveCartel));
		Assert.False(Request(del => Profile.RequestCartelMembers(found.InternalID, del)));
		// After the second player leaves, the member list fetched by the cartel's ID holds only
		// the creator.
		Assert.Single(Profile.CartelMembers);
	}

	[Fact]
	public void AGlobalChatMessageReachesTheOtherPlayer()
	{
		Assert.False(Request(Profile.RequestFindChatRoom));
		Assert.False(Request(del => Profile.RequestGlobalChatPutNew(Profile.ChatRoomID, new[] { "Anyone for a raid?" }, del)));

		SwitchPlayer(true);
		Assert.False(Request(Profile.RequestFindChatRoom));
		Assert.False(Request(del => Profile.RequestChatGetAll(Profile.ChatRoomID, 20, del)));
		MetaChatMessage message = Profile.globalChat.messages.Single();
		Assert.True(ChatHelpers.GetIsValidMessage(message));
		Assert.False(Request(del => Profile.RequestChatGetAll(Profile.ChatRoomID, 20, del)));
		// A second fetch brings no new messages, because the one message was already fetched.
		Assert.Empty(Profile.globalChat.newMessages);
	}

	[Fact]
	public void TheLeaderboardRanksBothPlayersAndPlacesUs()
	{
		string other = OtherPlayer();
		Assert.False(Request(del => Profile.RequestPersonalLB(MetaConstsManager.metaConsts.leaderboardsContentList[0], del)));
		MetaPersonalLB board = Profile.LBPersonal;
		Assert.Equal(2, board.TopN.Length);
		Assert.Contains(board.TopN, slot => (string)slot.ProfileID == other);
		// OurPosition indexes TopN, and the entry at that index carries our analytics ID.
		Assert.Equal(Profile.GetAnalID(), board.TopN[board.OurPosition].ProfileID);
	}
}
