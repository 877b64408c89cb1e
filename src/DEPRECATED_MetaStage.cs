/// <summary>
/// Retired server data type; ProfileManager still keeps a list of it, which nothing fills.
/// </summary>
public class DEPRECATED_MetaStage
{
}
