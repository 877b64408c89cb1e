/// <summary>
/// The partitions (root objects) of ZALVATIA.SceneManager that spawned objects are grouped under.
/// </summary>
public enum PartitionID
{
	Persistent,
	SceneGroups,
	Skins,
	VFX,
	HUD,
	Enemy,
	Allies
}
