/// <summary>
/// The kind of an inbox message, sent as its number.
/// </summary>
public enum MetaMessageType
{
	MsgTypeNewText = 0,				// text: Strs are title, body, link
	MsgTypeNewCard = 1,				// card to collect: Strs are title, body, card FID
	MsgTypeRequestedCard = 2,		// cartel gift: Strs[0] is the card FID
	MsgTypeAdvertCard = 3,			// reward for a watched advert: Strs are title, body, card FID
}
