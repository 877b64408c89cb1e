/// <summary>
/// Base of every message sent to the game server. ServerDataManager writes it as JSON; the
/// session fields are filled from ProfileManager when the message is made, and nonce and retry
/// carry int.MaxValue until ServerDataManager.PatchNonce replaces them with the real values.
/// </summary>
public class CardMessageRequest
{
	public string	sessionID;						// session ID, else profile ID, else "NewUser"
	public string	sessionRandom;					// per-run random value from ProfileManager.ClearCards
	public int		nonce = int.MaxValue;			// placeholder patched by PatchNonce
	public int		retry = int.MaxValue;			// placeholder patched by PatchNonce

	public CardMessageRequest()
	{
		MonoSingletonAuto<ProfileManager>.Instance.FillCardMessageRequest( this );
	}
}
