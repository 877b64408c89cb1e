/// <summary>
/// One general buff as read from GeneralBuffCards.JSON: the stats it modifies and, per stat, the
/// effect ("10%", "+5", "#40", with {0} {1} ... standing for the buff's values) and an optional
/// condition.
/// </summary>
[System.Serializable]
public class BuffDefinition
{
	public string friendlyID;
	public string[] modifyStat;
	public string[] effect;
	public string[] condition;
	public float[] values;
}
