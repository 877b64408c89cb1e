/// <summary>
/// A message with no content beyond the session fields of CardMessageRequest.
/// </summary>
public class CardMessageEmpty : CardMessageRequest
{
}
