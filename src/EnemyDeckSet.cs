/// <summary>
/// Serializable record pairing a deck set ID with its deck names.
/// </summary>
[System.Serializable]
public class EnemyDeckSet
{
	public string deckSetID;

	public string[] decks;
}
