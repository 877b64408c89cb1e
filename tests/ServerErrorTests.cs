using System;
using System.Net;
using System.Threading.Tasks;
using Xunit;

// The error paths the server jobs rest on: a refused reply (final for the session: later requests
// wait until the error dialog restarts the game), a graceful fail (no error for the caller), a lost
// connection and a broken reply (both kept for a retry the player asks for), as ServerDataManager
// and ServerErrorHandler handle them. The player's answer to a dialog is the device's dismissal.
public class ServerErrorTests : ServerFixture
{
	[Fact]
	public void ARefusedRequestHoldsLaterOnesUntilTheErrorDialogRestartsTheGame()
	{
		Assert.True(Boot());
		MetaCard hq = Profile.FindCard("buildingHQ_1");
		Assert.False(Request(del => Profile.RequestLevelUp(hq.IID, 1, false, del)));
		Assert.True(Request(del => Profile.RequestLevelUp(hq.IID, 1, false, del)));
		Assert.Equal(ServerDataManager.ServerErrorType.ServerRefused, Server.GetErrorType());
		Assert.True(Server.ServerErrorFatal());

		bool? later = null;
		Profile.RequestServerTime(e => later = e);
		RunUntil(() => false, 20);
		Assert.Null(later);
		Assert.Equal(1, Server.RequestsInQueue());

		ServerErrorHandler.ProcessServerError();
		Assert.True(ServerErrorHandler.DialogOpen());
		NativeDialog.OnMessageBoxCancel();
		Assert.False(ServerErrorHandler.DialogOpen());
		Assert.True(later);

		// The next boot makes the connection anew, and the profile is as the server kept it.
		Assert.True(Boot());
		Assert.True(Profile.FindCard(hq.IID).UnderConstruction());
	}

	[Fact]
	public void AGracefulFailIsNoErrorForTheCallerAndTheNextRequestGoesOn()
	{
		Assert.True(Boot());
		int gems = Profile.Gems();
		ServerDataManager.ServerErrorType answer = ServerDataManager.ServerErrorType.None;
		Assert.False(Request(del => Profile.RequestFreeGem(e => { answer = Server.GetErrorType(); del(e); })));
		Assert.Equal(ServerDataManager.ServerErrorType.GracefulFail, answer);
		Assert.Equal(ServerDataManager.ServerErrorType.None, Server.GetErrorType());
		Assert.Equal(gems, Profile.Gems());
		Assert.False(Request(Profile.RequestServerTime));
	}

	[Fact]
	public void ALostConnectionIsRetriedWhenThePlayerAsksOnceTheServerIsBack()
	{
		Uri server = new Uri(GameServer.Url);
		GameServer.Stop();
		StartBoot();
		Assert.True(RunUntil(ServerErrorHandler.ConnectivityErrorOpen));
		Assert.False(ServerErrorHandler.UpdateConnectivity());
		Assert.Equal(ProfileManager.LogInStatus.InProgress, Profile.logInStatus);

		GameServer.Start(server.Port, savePath);
		NativeDialog.OnMessageBoxCancel();
		Assert.True(RunUntil(() => Profile.logInStatus == ProfileManager.LogInStatus.Ended));
		Assert.True(Profile.Gold() > 0);
	}

	[Fact]
	public void ABrokenReplyIsTakenForANetworkErrorAndRetried()
	{
		Assert.True(Boot());
		Uri server = new Uri(GameServer.Url);
		GameServer.Stop();
		HttpListener broken = new HttpListener();
		broken.Prefixes.Add(server.GetLeftPart(UriPartial.Authority) + "/");
		broken.Start();
		Task.Run(() => AnswerGarbage(broken));

		bool? answered = null;
		Profile.RequestServerTime(e => answered = e);
		Assert.True(RunUntil(ServerErrorHandler.ConnectivityErrorOpen));
		Assert.Null(answered);

		broken.Close();
		GameServer.Start(server.Port, savePath);
		NativeDialog.OnMessageBoxCancel();
		Assert.True(RunUntil(() => answered != null));
		Assert.False(answered.Value);
	}

	// Passes the connectivity test, then answers every message with bytes that are no reply.
	static async Task AnswerGarbage(HttpListener listener)
	{
		while (listener.IsListening) {
			HttpListenerContext context;
			try {
				context = await listener.GetContextAsync();
			} catch (Exception) {
				return;
			}
			byte[] body = System.Text.Encoding.ASCII.GetBytes(context.Request.Url.AbsolutePath.StartsWith("/TC") ? "AJ:31.8.13" : "not a reply at all, just some bytes");
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
	}
}
