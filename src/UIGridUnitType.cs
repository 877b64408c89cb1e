/// <summary>
/// How a UIGrid row height or column width is given: sized to its content (Auto), fixed in layout
/// units (Pixel), or a weighted share of the space left over (Star).
/// </summary>
public enum UIGridUnitType
{
	Auto,
	Pixel,
	Star
}
