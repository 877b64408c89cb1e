/// <summary>
/// Reply carrying the details of one cartel.
/// </summary>
public class CardMessageResponseCartel
{
	public MetaCartel	CartelData;
}
