/// <summary>
/// The cartel league standing; ProfileManager keeps a slot for it, but no request fills it.
/// </summary>
public class MetaCartelLeague
{
}
