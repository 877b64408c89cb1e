/*
 * Keeps a list of ResourceItem objects and steps one shared enumerator through it each frame, so
 * IsMyUpdate tells each item whether this frame is its turn. It also looks up the player-stat UI
 * elements by child name into an array indexed by PlayerStatTypes bit position, and EnableStats
 * shows or hides them from a flag mask. BindStats must run before EnableStats.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResourceManager : MonoSingletonAuto<ResourceManager>
{
	public enum PlayerStatTypes
	{
		/// <summary>
		/// Each single flag's bit position equals its index in playerStatElements, e.g. Gold = 1
		/// &lt;&lt; 6 is slot 6.
		/// </summary>
		None			= 0,
		XP				= 1 << 0,
		Builders		= 1 << 1,
		Trophies		= 1 << 2,
		Shield			= 1 << 3,
		Dynamic			= 1 << 4,
		Gems			= 1 << 5,
		Gold			= 1 << 6,
		Elixir			= 1 << 7,
		Oil				= 1 << 8,
		FreeGems		= 1 << 9,
		FreeGacha		= 1 << 10,
		Common			= XP | Gems | Gold,
		MainMenu		= XP | Builders | Gems | Gold | Elixir | Oil | FreeGems | FreeGacha,
		Archipelago		= Gems | Gold | Elixir | Oil,
		PVP				= Trophies | Shield,
		All				= XP | Builders | Trophies | Shield | Dynamic | Gems | Gold | Elixir | Oil | FreeGems
	}

	private List<ResourceItem> resources = new List<ResourceItem>();
	private System.Collections.Generic.IEnumerator<ResourceItem> enumerator;
	private UIElement[] playerStatElements;
	/// <summary>
	/// Matches the eleven single-bit flags and the eleven slots filled by BindStats.
	/// </summary>
	private int numStats = 11;

	//--------------------
	//-- Public Methods --

	public void Register( ResourceItem item )
	{
		if( !resources.Contains( item ) )
		{
			resources.Add( item );
			// Changing the list invalidates the old enumerator, so a new one is taken, restarting
			// the cycle before the first item.
			enumerator = resources.GetEnumerator();
		}
	}

	public void DeRegister( ResourceItem item )
	{
		if( resources.Contains( item ) )
		{
			resources.Remove( item );
			enumerator = resources.GetEnumerator();
		}
	}

	public bool IsMyUpdate( ResourceItem item )
	{
		// True for just the item the enumerator points at, giving each registered item one turn
		// per pass.
		if( enumerator != null && item == enumerator.Current )
			return true;

		return false;
	}

	//--------------------
	//- Private Methods --

	private void Update()
	{
		if( enumerator == null )
			return;

		// At the end, Reset puts the enumerator before the first item, so that frame matches no
		// item and the next frame starts over.
		if( !enumerator.MoveNext() )
			enumerator.Reset();
	}	

	public void BindStats()
	{
		playerStatElements = new UIElement[numStats];

		UIElement parent = MenuController.Instance.uiCommonElements.uiElement_playerStats;
		playerStatElements[0] = Helper.FindInChildren<UIGrid>( parent, "Grid:XP" );
		playerStatElements[1] = Helper.FindInChildren<UIGrid>( parent, "Grid:Builders" );
		playerStatElements[2] = Helper.FindInChildren<UIGrid>( parent, "PF_Currency:commodityTrophy" );
		playerStatElements[3] = Helper.FindInChildren<UIGrid>( parent, "PF_Currency:commodityShield" );
		playerStatElements[4] = Helper.FindInChildren<UIGrid>( parent, "PF_Currency:dynamicCommodity" );
		playerStatElements[5] = Helper.FindInChildren<UIGrid>( parent, "PF_Currency:commodityGem" );
		playerStatElements[6] = Helper.FindInChildren<UIGrid>( parent, "PF_Currency:commodityGold" );
		playerStatElements[7] = Helper.FindInChildren<UIGrid>( parent, "PF_Currency:commodityElixir" );
		playerStatElements[8] = Helper.FindInChildren<UIGrid>( parent, "PF_Currency:commodityOil" );
		playerStatElements[9] = Helper.FindInChildren<UIGrid>( parent, "Grid: Free Gems" );
		playerStatElements[10] = Helper.FindInChildren<UIGrid>( parent, "Grid: Free Gacha" );
	}

	private void EnableStat( int stat, bool enabled )
	{
		if( enabled )
		{
			playerStatElements[stat].Visibility = UIElement.VisibilityType.Visible;
			if( stat == 9 || stat == 10 )
				playerStatElements[stat].gameObject.SetActive( true );
		}
		else
		{
			playerStatElements[stat].Visibility = UIElement.VisibilityType.Collapsed;
			if( stat == 9 || stat == 10 )
				playerStatElements[stat].gameObject.SetActive( false );
		}
	}

	public void EnableStats( int stats )
	{
		UIElement parent = MenuController.Instance.uiCommonElements.uiElement_playerStats;
		// A zero mask hides the whole stats panel.
		parent.gameObject.SetActive( stats != 0 );

		for( int i=0; i<numStats; ++i )
		{
			// The low bit is the flag for slot i; the shift below brings the next flag down.
			// Example: Common = 97 (binary 1100001) enables slots 0, 5 and 6.
			bool enabled = stats % 2 != 0;

			if( enabled && i == 9 && !UIFreeGemsInfo.GetIsVisible() )
				enabled = false;

			if( enabled && i == 10  && !UIFreeGachaInfo.GetIsVisible() )
				enabled = false;

			EnableStat( i, enabled );

			stats >>= 1;
		}
	}

	public UIButton GetGemShopButton()
	{
		// Slot 5 is the gems element; before BindStats this returns null.
		if( playerStatElements != null && playerStatElements.Length > 5 && playerStatElements[5] != null )
			return Helper.FindInChildren<UIButton>( playerStatElements[5].gameObject, "Button:Add" );

		return null;
	}
}
