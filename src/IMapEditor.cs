/// <summary>
/// Implemented by island objects that react when the map editor is switched on; MapEditor calls
/// OnMapEditorEnable on each one under the island's quadrant root.
/// </summary>
public interface IMapEditor
{
	void OnMapEditorEnable();
}
