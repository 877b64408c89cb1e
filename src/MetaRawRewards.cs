/// <summary>
/// Rewards the server granted, as sent with ResponseRawRewards; ProfileManager keeps the last one.
/// </summary>
public class MetaRawRewards
{
}
