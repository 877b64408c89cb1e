/// <summary>
/// Reply to a Time request: the server's current time, in ServerTime's text form.
/// </summary>
public class CardMessageResponseServerTime
{
	public string	Time;
}
