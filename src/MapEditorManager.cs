using UnityEngine;

public class MapEditorManager : MonoSingletonAuto<MapEditorManager> 
{
	MapEditor theEditor;
	IslandCards editorIslandCards;
	MissionDecks editorMissionDecks;
	bool mapEditorEnabled = false;
	bool mapEditorCardsEnabled = false;
	/// <summary>
	/// Any value other than ProfileManager.CardsVersion makes the next TryRefreshIslandCards
	/// rebuild the cards.
	/// </summary>
	int cardsVersion = 74565;		// CHANGE THIS WHEN YOU MAKE CHANGES TO THE ISLAND CARDS.  A BIT UNINTUITIVE, BUT FINE FOR THE MOMENT.

	public static void OnEditorEnable(MapEditor editor)
	{
		if (MonoSingletonAuto<MapEditorManager>.ValidInstance())
		{
			MonoSingletonAuto<MapEditorManager>.Instance.theEditor = editor;
			MonoSingletonAuto<MapEditorManager>.Instance.mapEditorEnabled = true;

			// set the version to refresh the island cards during the next call to EditorIslandCards
			MonoSingletonAuto<MapEditorManager>.Instance.cardsVersion = ProfileManager.CardsVersion-1;
		}
			
	}

	public static void OnEditorDisable()
	{
		if (MonoSingletonAuto<MapEditorManager>.ValidInstance())
		{
			MonoSingletonAuto<MapEditorManager>.Instance.theEditor = null;
			MonoSingletonAuto<MapEditorManager>.Instance.mapEditorEnabled = false;

			// set the version to refresh the island cards during the next call to EditorIslandCards
			MonoSingletonAuto<MapEditorManager>.Instance.cardsVersion = ProfileManager.CardsVersion-1;
		}
	}

	public static void OnEditorDestroy()
	{
		if (MonoSingletonAuto<MapEditorManager>.ValidInstance())
		{
			MonoSingletonAuto<MapEditorManager>.Instance.theEditor = null;
			MonoSingletonAuto<MapEditorManager>.Instance.mapEditorEnabled = false;

			// set the version to refresh the island cards during the next call to EditorIslandCards
			MonoSingletonAuto<MapEditorManager>.Instance.cardsVersion = ProfileManager.CardsVersion-1;
		}
	}

	public MapEditor MapEditor()
	{
		return theEditor;
	}

	public bool MapEditorEnabled()
	{
		return mapEditorEnabled;
	}

	public void SetMapEditorEnabled(bool state)
	{
		mapEditorEnabled = state;
	}

	/// <summary>
	/// True whenever a MenuController already exists; false never creates one.
	/// </summary>
	public bool MapEditorLoaded()
	{
		// valid instance if we are in a level
		if (MonoSingleton<MenuController>.ValidInstance(false))		// false means don't create the MonoSingleton if it isn't there
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Editor cards are used when either the editor is active or they have been switched on on
	/// their own.
	/// </summary>
	public bool EditorCardsEnabled()
	{
		return mapEditorEnabled || mapEditorCardsEnabled;
	}

	public void SetEditorCardsEnabled(bool state)
	{
		mapEditorCardsEnabled = state;
	}

	// the island cards are saved off locally in the editor, so that if we have to refresh them because of an editor change, we can
	// then just send them to the IslandManager when we are done playtesting.
	public IslandCards EditorIslandCards(bool refresh = true)
	{
		if (refresh)
		{
			TryRefreshIslandCards();
		}
		return editorIslandCards;
	}

	public MissionDecks EditorMissionDecks()
	{
		// the mission decks are saved off locally in the editor, so that if we have to refresh them because of an editor change, we can
		// then just send them the the EnemyDeckManager when we are done playtesting.
		TryRefreshIslandCards();
		return editorMissionDecks;
	}

	public EnemyCard PullEnemyCard(string deckName)
	{
		// this is tweaked to search local data if we are in the editor
		TryRefreshIslandCards();
		return editorMissionDecks.PullEnemyCard(deckName);
	}

	public void AddEnemyDeck(string deckName, EnemyDeck deck)
	{
		TryRefreshIslandCards();
		editorMissionDecks.AddEnemyDeck(deckName, deck);
	}

	/// <summary>
	/// Rebuilds both sets together, so editor mission decks are always built from the island cards
	/// made in the same pass.
	/// </summary>
	void TryRefreshIslandCards()
	{
		// if the command line arguments have changed, then we need to recalculate the cards
		// this shouldn't really happen in dev, but it's nice to insure it's properly handled
		if (ProfileManager.CardsVersion != cardsVersion)
		{
			cardsVersion = ProfileManager.CardsVersion;

			editorIslandCards = new IslandCards(0);
			editorMissionDecks = new MissionDecks();

			// Enemy decks take their input from the building cards of the freshly made island.
			MonoSingletonAuto<EnemyDeckManager>.Instance.BuildEnemyDecks(editorMissionDecks, editorIslandCards.Cards("building"));
		}
	}
}
