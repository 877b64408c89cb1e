/// <summary>
/// ZALVATIA.Core under the name most files use without importing the ZALVATIA namespace.
/// </summary>
public class Core : ZALVATIA.Core
{
	private Core()
	{
	}
}
