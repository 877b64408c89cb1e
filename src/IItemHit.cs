/// <summary>
/// Implemented by components that react when the object they sit on takes a hit, with its health
/// before and after (found with IItemHelpers.FindItemHitInterface).
/// </summary>
public interface IItemHit
{
	void OnHit(HitInfo hitInfo, float healthBefore, float healthAfter);
}
