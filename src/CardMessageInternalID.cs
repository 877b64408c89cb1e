/// <summary>
/// Server reply naming one card by its internal ID (the card to remove, for ResponseRemoveCard).
/// </summary>
public class CardMessageInternalID
{
	public MetaID	IID;
}
