/// <summary>
/// A code the server made for moving this profile to another device, and when it expires.
/// </summary>
public class MetaTransferCode
{
	public string		Code;
	public ServerTime	ValidTill;
}
