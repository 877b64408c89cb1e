/// <summary>
/// Reply that opens a response; its nonce is checked against the expected received nonce.
/// </summary>
public class CardMessageResponseOpen
{
	public int		nonce;
}
