/// <summary>
/// Reply carrying a list of cartels (random picks or search results); null when there are none.
/// </summary>
public class CardMessageResponseCartelOverview
{
	public MetaCartel[]		Cartels;
}
