/// <summary>
/// One item moved on the island grid: the card's internal ID and its new column, row and angle.
/// </summary>
public class MetaMultiMove
{
	public string	internalID;
	public int[]	XYAs;
}
