/// <summary>
/// Generic server reply line: its strings and ints, whose meaning depends on the request.
/// </summary>
public class CardMessageResponseGeneric
{
	public string[]	Strs;
	public int[]	Ints;
}
