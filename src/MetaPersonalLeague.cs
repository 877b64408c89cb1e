/// <summary>
/// The personal league standing; ProfileManager keeps a slot for it, but the league request
/// answers with a MetaPersonalLB.
/// </summary>
public class MetaPersonalLeague
{
}
