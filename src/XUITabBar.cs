/*
 * Manages a row of tab buttons, keeps one tab styled as active and reports selections through a
 * single int callback. AddTabButton stores each tab ID in its button's UserData so the press,
 * leave and release handlers can find the matching entry. Releasing a button runs SelectTab, where
 * HighlightTab restyles every tab and records activeTabID before the callback set by
 * SetEventHandler runs. Pressing and leaving restyle only that one button.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class XUITabBar : Object
{
	/// <summary>
	/// Chooses which edge border AddTabButton shows: LeftEdge shows only the left fix, RightEdge
	/// only the right fix, and Middle hides both.
	/// </summary>
	public enum Position
	{
		LeftEdge,
		RightEdge,
		Middle,			/// anything other than left and right edges, just use this :)
	}
	
	/// <summary>
	/// Holds one tab's button and the children found by name under it; a lookup may find nothing,
	/// so every use of those children is null-checked.
	/// </summary>
	private sealed class TabButtonItem
	{
		public int 				tabID;
		public UIButton			uiButton;
		public UIBorder			uiBorderTab;
		public UIBorder			uiBorderTabLeftFix;
		public UIBorder			uiBorderTabRightFix;
		public UITextBlock 		uiTextBlock;
		public NotificationIcon	notifyIcon;
	};

	private System.Action<int> 	onClickDelegate;
	private List<TabButtonItem> tabButtons						 	= new List<TabButtonItem>();
	/// <summary>
	/// -1 means no tab is active, so the next HighlightTab with any ID restyles every tab.
	/// </summary>
	private int 				activeTabID							= -1;
	private readonly Color 		colourActiveText				 	= new Color32( 255, 255, 255, 255 );
	private readonly Color 		colourInactiveText				 	= new Color32( 255, 255, 255, 255 );
	
	public XUITabBar()
	{
	}
	
	public void SetEventHandler( System.Action<int> onClick )
	{
		onClickDelegate = onClick;
	}
	
	/// <summary>
	/// ResetAllEvents runs before the handlers are attached so the button's events go only to this
	/// bar. Adding a tabID twice keeps two entries, but List.Find lookups reach only the first.
	/// </summary>
	public void AddTabButton( UIButton uiButton, int tabID, Position position = Position.Middle )
	{
		uiButton.UserData			= tabID;
		uiButton.ResetAllEvents();
		uiButton.onReleaseEvent 	+= OnClickButton;
		uiButton.onClickEvent 		+= OnHoldButton;
		uiButton.onLeaveEvent 		+= OnLeaveButton;
		
		TabButtonItem tbi			= new TabButtonItem();
		tbi.tabID 					= tabID;
		tbi.uiButton 				= uiButton;
		tbi.uiBorderTab 			= Helper.FindInChildren<UIBorder>( uiButton, "Border:tab" );
		tbi.uiBorderTabLeftFix 		= Helper.FindInChildren<UIBorder>( uiButton, "Border:tab:LeftFix" );
		tbi.uiBorderTabRightFix 	= Helper.FindInChildren<UIBorder>( uiButton, "Border:tab:RightFix" );
		tbi.uiTextBlock 			= Helper.FindInChildren<UITextBlock>( uiButton, "TextBlock" );
		tbi.notifyIcon				= new NotificationIcon(	Helper.FindInChildren<UIElement>( uiButton, "UI BottomStrip Notification Icon" ), null, null );

		if ( tbi.uiBorderTabLeftFix != null )
		{
			tbi.uiBorderTabLeftFix.Visibility 	= ( position == Position.LeftEdge ) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
		}

		if ( tbi.uiBorderTabRightFix != null )
		{
			tbi.uiBorderTabRightFix.Visibility 	= ( position == Position.RightEdge ) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
		}

		// Starts the icon in its no-pending state.
		tbi.notifyIcon.Update( false );
		
		tabButtons.Add( tbi );
	}
	
	public UIButton GetTabButtonUI( int tabID )
	{
		TabButtonItem tbi = tabButtons.Find( x => x.tabID == tabID );
		
		if ( tbi != null )
		{
			return tbi.uiButton;
		}
		
		return null;
	}
	
	public UIElement.VisibilityType GetTabButtonVisibility( int tabID )
	{
		TabButtonItem tbi = tabButtons.Find( x => x.tabID == tabID );
		
		if ( tbi != null )
		{
			return tbi.uiButton.Visibility;
		}
		
		return UIElement.VisibilityType.Hidden;
	}
	
	public void SetTabButtonVisibility( int tabID, UIElement.VisibilityType visibility )
	{
		TabButtonItem tbi = tabButtons.Find( x => x.tabID == tabID );
		
		if ( tbi != null )
		{
			tbi.uiButton.Visibility = visibility;
		}
		
		// activeTabID is cleared on any visibility change, shown or hidden, so the next SelectTab
		// for this ID restyles and calls back again.
		if ( this.activeTabID == tabID )
		{
			this.activeTabID = -1;
		}
	}
	
	public void SetTabButtonName( int tabID, string name )
	{
		TabButtonItem tbi = tabButtons.Find( x => x.tabID == tabID );
		
		if ( tbi != null && tbi.uiTextBlock != null )
		{
			tbi.uiTextBlock.Text = name;
		}
	}
	
	public void ShowTabButtonNotification( int tabID, bool hasPending )
	{
		TabButtonItem tbi = tabButtons.Find( x => x.tabID == tabID );
		
		if ( tbi != null && tbi.notifyIcon != null )
		{
			tbi.notifyIcon.Update( hasPending );
		}	
	}

	/// <summary>
	/// Restyles only when the ID changes. An ID with no entry turns every tab grey and is still
	/// stored as active.
	/// </summary>
	public void HighlightTab( int tabID )
	{
		if ( activeTabID != tabID )
		{
			foreach ( TabButtonItem tbi in tabButtons )
			{
				ShowTabButton( tbi, tbi.tabID == tabID );
			}

			activeTabID = tabID;
		}
	}

	public void SelectTab( int tabID, bool force = false )
	{
		// With force set, the callback runs again for the tab that is already active; HighlightTab
		// then does nothing because the ID is unchanged.
		if ( activeTabID != tabID || force )
		{
			HighlightTab( tabID );
			
			if ( onClickDelegate != null )
			{
				onClickDelegate( tabID );
			}
		}
	}
	
	private void ShowTabButton( TabButtonItem tbi, bool isActiveTab )
	{
		// An active tab gets ZIndex 10 and the Panel_Tab sprite on all three borders; an inactive
		// tab gets ZIndex 0 and Panel_TabGrey.
		if ( isActiveTab )
		{
			if ( tbi.uiButton != null )
			{
				tbi.uiButton.ZIndex = 10;
			}

			if ( tbi.uiBorderTab != null )
			{
				tbi.uiBorderTab.AtlasSprite = "Panel_Tab";
			}
			
			if ( tbi.uiBorderTabLeftFix != null )
			{
				tbi.uiBorderTabLeftFix.AtlasSprite = "Panel_Tab";
			}
			
			if ( tbi.uiBorderTabRightFix != null )
			{
				tbi.uiBorderTabRightFix.AtlasSprite = "Panel_Tab";
			}
			
			if ( tbi.uiTextBlock != null )
			{
				tbi.uiTextBlock.FontColour = colourActiveText;
			}
		}
		else
		{
			if ( tbi.uiButton != null )
			{
				tbi.uiButton.ZIndex = 0;
			}

			if ( tbi.uiBorderTab != null )
			{
				tbi.uiBorderTab.AtlasSprite = "Panel_TabGrey";
			}
			
			if ( tbi.uiBorderTabLeftFix != null )
			{
				tbi.uiBorderTabLeftFix.AtlasSprite = "Panel_TabGrey";
			}
			
			if ( tbi.uiBorderTabRightFix != null )
			{
				tbi.uiBorderTabRightFix.AtlasSprite = "Panel_TabGrey";
			}
			
			if ( tbi.uiTextBlock != null )
			{
				tbi.uiTextBlock.FontColour = colourInactiveText;
			}
		}
	}
	
	private void OnHoldButton( UIControl uiControl )
	{
		// On press, the tab takes the active style without changing activeTabID or running the
		// callback.
		int tabID = ( uiControl as UIButton ).UserData;
		TabButtonItem tbi = tabButtons.Find( x => x.tabID == tabID );
		
		if ( tbi != null )
		{
			ShowTabButton( tbi, true );
		}
	}
	
	private void OnLeaveButton( UIControl uiControl )
	{
		// If the pointer leaves before release, the button goes back to the style its activeTabID
		// state calls for, undoing the press highlight.
		int tabID = ( uiControl as UIButton ).UserData;
		TabButtonItem tbi = tabButtons.Find( x => x.tabID == tabID );
		
		if ( tbi != null )
		{
			ShowTabButton( tbi, ( tabID == activeTabID ) );
		}
	}
	
	private void OnClickButton( UIControl uiControl )
	{
		int tabID = ( uiControl as UIButton ).UserData;

		// The Hud/Select event is posted through Fabric on every release, even when the tab is
		// already active and SelectTab does nothing.
		Fabric.EventManager.Instance.PostEvent( "Hud/Select" );
		
		SelectTab( tabID );
	}
};
