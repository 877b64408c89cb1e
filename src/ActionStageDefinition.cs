/// <summary>
/// Holds a stage's uid, its asset path and the deck names it belongs to.
/// </summary>
public class ActionStageDefinition
{
    public string uid;
    public string assetPath;
    public string[] Decks;
}
