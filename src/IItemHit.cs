/// <summary>
/// Marks components that react when the object they sit on takes a hit (found with
/// IItemHelpers.FindItemHitInterface).
/// </summary>
public interface IItemHit
{
}
