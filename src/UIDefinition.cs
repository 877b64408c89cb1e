/// <summary>
/// The resolution class the UI is drawn for: SD uses the low-resolution atlases and one pixel per
/// layout unit, HD the high-resolution atlases and two pixels per layout unit.
/// </summary>
public enum UIDefinition
{
	SD,
	HD
}
