/// <summary>
/// A chat room's reply to a "get all" request. The client sends the hash of the state it last
/// saw; the server answers with its current hash and the changes since then: All holds a fresh
/// page of messages when the client's hash was unknown, Del, Mod and New the messages deleted,
/// modified and added since. A list with nothing in it may be null.
/// </summary>
public class MetaChatMessageAll
{
	public string				Hash;
	public MetaChatMessage[]	All;
	public MetaChatMessage[]	Del;
	public MetaChatMessage[]	Mod;
	public MetaChatMessage[]	New;
}
