/*
 * Drives two cartel menu screens. One creates or edits a cartel's settings (name, icon, access
 * type, minimum trophies, motto) and sends them to the profile manager. The other searches for
 * cartels by text, or at random, and lists the results as panels. Bind must run first because
 * every other method uses the widgets it looks up. On-screen keyboard callbacks check a
 * current-edit-target field to decide which widget or value they update. Server requests show a
 * wait dialog and answer through callbacks that either leave the mode or hand the error to
 * ServerErrorHandler.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


/// <summary>
/// Holds working copies of the cartel settings and shows them in the bound widgets. Nothing reaches
/// the server until the action button passes validation. The expected call order is Bind, then one
/// of the SetCartelInfo overloads, then Populate.
/// </summary>
public class CartelEditSettingsUI
{
	/// <summary>
	/// Names the text field the on-screen keyboard is editing. None means no edit is in progress,
	/// and the keyboard callbacks then change nothing.
	/// </summary>
	private enum EditTextObject
	{
		None,
		Name,
		Motto,
	}

	//---------------------------------------------------------------
	//
	// PRIVATE MEMBERS
	//
	//---------------------------------------------------------------
	private static readonly string iconButtonNamePrefx = "Button: Icon ";

	/// <summary>
	/// Border tints for the icon grid, applied each time the panel opens: the entry matching
	/// workingIcon gets the tinted colour and every other entry gets plain white.
	/// </summary>
	private static readonly Color colorIconPanelSelected 	= new Color32(230, 223, 201, 255);
	private static readonly Color colorIconPanelUnselected  = new Color32(255, 255, 255, 255);

	private XUIButton buttonName = new XUIButton();
	private XUIButton buttonIcon = new XUIButton();
	private XUIButton buttonMotto = new XUIButton();
	private XUIButton buttonTypePrevious = new XUIButton();
	private XUIButton buttonTypeNext = new XUIButton();

	private XUIButton buttonMinTrophyPrevious = new XUIButton();
	private XUIButton buttonMinTrophyNext = new XUIButton();
	
	/// <summary>
	/// Shows the creation cost for a new cartel, or a plain save label when editing; Populate picks
	/// which.
	/// </summary>
	private XUIPurchaseButton buttonAction = new XUIPurchaseButton();	

	/// <summary>
	/// While this panel is active, the name, motto, type, trophy and action handlers return at
	/// once, so only the icon grid responds.
	/// </summary>
	private GameObject goBrowseIconPanel;
	private UIImage uiImageBrowseIconPanelIcon;
	private UIImage uiImageIcon;
	private UITextBlock uiTextBlockType;
	private UITextBlock uiTextBlockMinTrophy;
	private UIScrollViewer uiScrollViewerMotto;

	/// <summary>
	/// Filled by Bind from the button grid's children; each button's UserData holds its icon index.
	/// </summary>
	private List<XUIButton> browseIconButtonList = new List<XUIButton>();
	
	private EditTextObject currentEditTextObject;

	/// <summary>
	/// Values being edited. They are sent only from OnClickAction. An empty name or motto is
	/// displayed as the cached default text, but the stored value stays empty.
	/// </summary>
	private string workingName = string.Empty;
	private int workingIcon;
	private MetaCartel.Accessibility workingAccess;
	private int workingMinTrophy;
	private string workingMotto = string.Empty;
	private string costToCreate = string.Empty;
	private string defaultName = string.Empty;
	private string defaultMotto = string.Empty;

	/// <summary>
	/// Chooses between the save and create paths in OnClickAction, and locks the name button in
	/// Populate.
	/// </summary>
	private bool editingExistingCartel;

	//---------------------------------------------------------------
	//
	// PUBLIC MEMBERS
	//
	//---------------------------------------------------------------
	public CartelEditSettingsUI()
	{

	}

	/// <summary>
	/// Resolves every widget by its child name under goParent and wires the click handlers. Calling
	/// it again rebuilds the icon button list instead of appending to it.
	/// </summary>
	public void Bind( GameObject goParent, UIButton uiButtonAction )  
	{
		goBrowseIconPanel = Helper.FindInChildren( goParent, "Grid: Browse Icon" );
		uiImageBrowseIconPanelIcon = Helper.FindInChildren<UIImage>( goBrowseIconPanel, "Image: Icon" );

		buttonName.Bind( Helper.FindInChildren<UIButton>( goParent, "Button: Name" ), OnClickName, XUIButton.StateType.AnimateBorderColours );
		buttonIcon.Bind( Helper.FindInChildren<UIButton>( goParent, "Button: Icon" ), OnClickIcon, XUIButton.StateType.AnimateBorderColours );
		buttonMotto.Bind( Helper.FindInChildren<UIButton>( goParent, "Button: Description" ), OnClickMotto, XUIButton.StateType.AnimateBorderColours );

		buttonTypePrevious.Bind( Helper.FindInChildren<UIButton>( goParent, "Button: Previous Type" ), OnClickTypePrevious, XUIButton.StateType.AnimateBorderColours );
		buttonTypeNext.Bind( Helper.FindInChildren<UIButton>( goParent, "Button: Next Type" ), OnClickTypeNext, XUIButton.StateType.AnimateBorderColours );


		buttonMinTrophyPrevious.Bind( Helper.FindInChildren<UIButton>( goParent, "Button: Previous Min Trophy" ), OnClickMinTrophyPrevious, XUIButton.StateType.AnimateBorderColours );
		buttonMinTrophyNext.Bind( Helper.FindInChildren<UIButton>( goParent, "Button: Next Min Trophy" ), OnClickMinTrophyNext, XUIButton.StateType.AnimateBorderColours );

		buttonAction.Bind( uiButtonAction, OnClickAction );

		// Reinit the button handlers now the umg data for buttons has been parsed.
		buttonIcon.InstallEventHandlers();
		// buttonName gets no handlers here; Populate installs them for a new cartel and removes
		// them when editing an existing one.
		buttonMotto.InstallEventHandlers();
		buttonTypePrevious.InstallEventHandlers();
		buttonTypeNext.InstallEventHandlers();
		buttonMinTrophyPrevious.InstallEventHandlers();
		buttonMinTrophyNext.InstallEventHandlers();
		buttonAction.AddButtonHandlers();

		uiImageIcon = Helper.FindInChildren<UIImage>( goParent, "Image: Icon" );
		uiTextBlockType = Helper.FindInChildren<UITextBlock>( goParent, "TextBlock: Type" );
		uiTextBlockMinTrophy = Helper.FindInChildren<UITextBlock>( goParent, "TextBlock: Min Trophy" );
		uiScrollViewerMotto = Helper.FindInChildren<UIScrollViewer>( goParent, "ScrollViewer: Description" );
		// Auto is the resting state; EditText disables the scrollbar while the motto is typed, and
		// finalise or reject sets it back to Auto.
		uiScrollViewerMotto.VerticalScrollBarVisibility = UIScrollViewer.ScrollBarVisibilityType.Auto;

		// Cleared first so a repeated Bind does not keep buttons from a previous binding.
		browseIconButtonList.Clear();
		GameObject button_grid = Helper.FindInChildren( goParent, "Grid: Button Grid" );
		List<GameObject> childList = Helper.FetchChildList( button_grid.transform );

		for ( int childIndex = 0; childIndex < childList.Count; ++childIndex )
		{
			GameObject goSearchByButton = childList[childIndex];

			if ( goSearchByButton.name.StartsWith( iconButtonNamePrefx ) )
			{
				// The index is the text after the prefix, so "Button: Icon 7" gives 7.
				// Convert.ToInt32 throws a FormatException if that suffix is not a number.
				int iconIndex = System.Convert.ToInt32( goSearchByButton.name.Substring( iconButtonNamePrefx.Length ) );

				// Only positive indices get a button; a child named "Button: Icon 0" is skipped.
				if ( iconIndex > 0 )
				{
					XUIButton button = new XUIButton();
					button.Bind( goSearchByButton.GetComponent<UIButton>(), OnClickBrowseIcon, XUIButton.StateType.AnimateBorderColours );
					// The index stored here is what OnClickBrowseIcon assigns to workingIcon and
					// what OnClickIcon compares against to pick the highlighted border.
					button.GetUIButton().UserData = iconIndex;
					button.InstallEventHandlers();

					browseIconButtonList.Add( button );
				}				
			}
		}

		goBrowseIconPanel.SetActive( false );

		// Cache the default name and motto text for speed.
		defaultName = TextManager.Msg( "CARTEL_Create_DefaultName" );
		defaultMotto = TextManager.Msg( "CARTEL_Create_DefaultDescription" );
	}


	// Call this function to display UI for a new cartel to create.
	public void SetCartelInfo( string costToCreate )
	{
		// Defaults for a new cartel: icon 1, open access, the lowest allowed trophy requirement,
		// and an empty name and motto that Populate displays as the default texts.
		workingName = string.Empty;
		workingIcon = 1;
		workingAccess = MetaCartel.Accessibility.AnyoneCanJoin;
		workingMinTrophy = MetaConstsManager.metaConsts.cartelCreateMinPlayerTrophy;
		workingMotto = string.Empty;
		editingExistingCartel = false;
		this.costToCreate = costToCreate;
	}


	// Call this function to display UI for editing an existing cartel to create.
	public void SetCartelInfo(MetaCartel cartelInfo )
	{
		// Copies the existing cartel's values. costToCreate is cleared because the save button
		// shows no price.
		workingName = cartelInfo.Name;
		workingIcon = cartelInfo.Icon;
		workingAccess = cartelInfo.Access;
		workingMinTrophy = cartelInfo.MinTrophies;
		workingMotto = cartelInfo.Motto;
		editingExistingCartel = true;
		costToCreate = string.Empty;
	}

	/// <summary>
	/// Pushes the working values into the widgets, so it must follow SetCartelInfo. Empty name or
	/// motto strings are replaced on screen by the default texts.
	/// </summary>
	public void Populate()
	{
		buttonName.SetText( ( workingName.Length > 0 ) ? workingName : defaultName );
		uiImageIcon.AtlasSprite = MenuMode_Helpers.GetCartelIconFromIndex( workingIcon );
		buttonMotto.SetText( ( workingMotto.Length > 0 ) ? workingMotto : defaultMotto );
		uiTextBlockType.TextManagerMessage = MenuMode_Helpers.GetCartelAccessibilityAsManagedText( workingAccess );
		uiTextBlockMinTrophy.Text = MenuMode_Helpers.FormatNumber( workingMinTrophy );

		if ( editingExistingCartel )
		{	
			// Disable changing the name once the cartel has been created.
			buttonName.RemoveEventHandlers();

			buttonAction.PopulateForText( TextManager.Msg( "CARTEL_Create_SaveButton" ), null );
		}
		else
		{
			// Handlers are installed again here because an earlier Populate for an existing cartel
			// may have removed them from this same instance.
			buttonName.InstallEventHandlers();
			buttonAction.PopulateForCommodity( costToCreate, TextManager.Msg( "CARTEL_Create_CreatePrompt" ) );
		}
	}


	/// <summary>
	/// Meant to run every frame. While the motto is being typed, the text aligns to the bottom once
	/// it is taller than its parent, keeping the newest line in view. For example, text 300 high in
	/// a 200-high box aligns to the bottom; text 150 high aligns to the top.
	/// </summary>
	public void Update()
	{
		if ( currentEditTextObject == EditTextObject.Motto )
		{
			UISystemText uiSystemText = buttonMotto.GetUISystemText();
			buttonMotto.SetTextHorizontalAlignment( UIElement.HorizontalAlignmentType.Left );
			buttonMotto.SetTextVerticalAlignment( ( uiSystemText.RenderSize.height > uiSystemText.Parent.FinalRect.height ) ? UIElement.VerticalAlignmentType.Bottom : UIElement.VerticalAlignmentType.Top  );
		}
	}


	public void OnLoseFocus()
	{
		// Hide the on-screen keyboard, because the user has done something other than interact with the OSK.
		MonoSingletonAuto<OSKHelper>.Instance.Finish( false );
	}

	
	public void CleanUp()
	{
		// Hide the on-screen keyboard.
		MonoSingletonAuto<OSKHelper>.Instance.Finish( false );
		// Also closes the icon panel, so the screen opens without it next time.
		goBrowseIconPanel.SetActive( false );
	}


	/// <summary>
	/// Asking again for the field already being edited returns early and does not restart the
	/// keyboard. The cancel delegate routes to OnOSKFinalise, so cancelling commits whatever text
	/// the keyboard hands back, while rejecting restores the last committed value. Passing None
	/// begins no edit.
	/// </summary>
	private void EditText( EditTextObject textObject )
	{
		if ( textObject == currentEditTextObject )
		{
			return;
		}

		OSKHelper.OSKDelegate displayDelegate = delegate( string displayText ) { OnOSKDisplayText( displayText ); };
		OSKHelper.OSKDelegate finaliseDelegate = delegate( string finalText ) { OnOSKFinalise( finalText ); };
		OSKHelper.OSKDelegate rejectDelegate = delegate( string finalText ) { OnOSKReject( finalText ); };
		OSKHelper.OSKDelegate cancelDelegate = delegate( string finalText ) { OnOSKFinalise( finalText ); };

		switch ( textObject )
		{
			case EditTextObject.Motto:
				// The scrollbar stays disabled for the whole keyboard session; OnOSKFinalise and
				// OnOSKReject restore it to Auto.
				uiScrollViewerMotto.VerticalScrollBarVisibility = UIScrollViewer.ScrollBarVisibilityType.Disabled;
				MonoSingletonAuto<OSKHelper>.Instance.BeginEdit( workingMotto,
																	false,
																	false,
																	MetaConstsManager.metaConsts.cartelMaxMottoLength,
																	MetaConstsManager.metaConsts.languageTextEntryMaxWordLength,
																	displayDelegate,
																	finaliseDelegate,
																	rejectDelegate,
																	cancelDelegate );
				break;

			case EditTextObject.Name:
				MonoSingletonAuto<OSKHelper>.Instance.BeginEdit( workingName,
																	false,
																	false,
																	MetaConstsManager.metaConsts.cartelMaxNameLength,
																	MetaConstsManager.metaConsts.languageTextEntryMaxWordLength,
																	displayDelegate,
																	finaliseDelegate,
																	rejectDelegate,
																	cancelDelegate );
				break;

			default:
				break;			
		}

		// Recorded so the keyboard callbacks know which widget and working value they apply to.
		currentEditTextObject = textObject;
	}


	/// <summary>
	/// Live preview only: updates the button label while typing and leaves the working values
	/// untouched.
	/// </summary>
	private void OnOSKDisplayText( string displayText )
	{
		switch ( currentEditTextObject )
		{
			case EditTextObject.Motto:
				buttonMotto.SetText( displayText );
				break;

			case EditTextObject.Name:
				buttonName.SetText( displayText );
				break;

			default:
				break;
		}		
	}


	/// <summary>
	/// Commits the keyboard text to the working value. An empty result shows the default text. The
	/// motto is set back to top alignment because Update stops adjusting it once the target returns
	/// to None.
	/// </summary>
	private void OnOSKFinalise( string finalText )
	{
		switch ( currentEditTextObject )
		{
			case EditTextObject.Motto:
				workingMotto = finalText;
				buttonMotto.SetText( ( workingMotto.Length > 0 ) ? workingMotto : defaultMotto );
				uiScrollViewerMotto.VerticalScrollBarVisibility = UIScrollViewer.ScrollBarVisibilityType.Auto;
				buttonMotto.SetTextHorizontalAlignment( UIElement.HorizontalAlignmentType.Left );
				buttonMotto.SetTextVerticalAlignment( UIElement.VerticalAlignmentType.Top );
				break;

			case EditTextObject.Name:
				workingName = finalText;
				buttonName.SetText( ( workingName.Length > 0 ) ? workingName : defaultName );
				break;

			default:
				break;
		}

		currentEditTextObject = EditTextObject.None;		
	}


	/// <summary>
	/// Discards the typed text and shows the last committed value again, or the default text if
	/// that value is empty.
	/// </summary>
	private void OnOSKReject( string finalText )
	{
		switch ( currentEditTextObject )
		{
			case EditTextObject.Motto:
				buttonMotto.SetText( ( workingMotto.Length > 0 ) ? workingMotto : defaultMotto );
				uiScrollViewerMotto.VerticalScrollBarVisibility = UIScrollViewer.ScrollBarVisibilityType.Auto;
				buttonMotto.SetTextHorizontalAlignment( UIElement.HorizontalAlignmentType.Left );
				buttonMotto.SetTextVerticalAlignment( UIElement.VerticalAlignmentType.Top );
				break;

			case EditTextObject.Name:
				buttonName.SetText( ( workingName.Length > 0 ) ? workingName : defaultName );
				break;

			default:
				break;
		}		

		currentEditTextObject = EditTextObject.None;		
	}

	private void OnClickName( UIControl uiControl )
	{
		if ( goBrowseIconPanel.activeInHierarchy )
		{
			return;
		}

		EditText( EditTextObject.Name );
	}

	/// <summary>
	/// Has no early return while the icon panel is open. It closes the keyboard, shows the current
	/// icon in the panel, and recolours every grid border so only the one whose UserData equals
	/// workingIcon is tinted.
	/// </summary>
	private void OnClickIcon( UIControl uiControl )
	{
		// Hide the on-screen keyboard.
		MonoSingletonAuto<OSKHelper>.Instance.Finish( true );

		uiImageBrowseIconPanelIcon.AtlasSprite = MenuMode_Helpers.GetCartelIconFromIndex( workingIcon );

		foreach ( XUIButton button in browseIconButtonList )
		{
			UIButton uiButton = button.GetUIButton();
			bool isSelected = ( uiButton.UserData == workingIcon );
			UIBorder border = Helper.FindInChildren<UIBorder>( uiButton, "Border:Outline" );
			border.Colour = isSelected ? colorIconPanelSelected : colorIconPanelUnselected;
		}

		goBrowseIconPanel.SetActive( true );
	}

	private void OnClickMotto( UIControl uiControl )
	{
		if ( goBrowseIconPanel.activeInHierarchy )
		{
			return;
		}

		EditText( EditTextObject.Motto );
	}

	private void OnClickTypePrevious( UIControl uiControl )
	{
		if ( goBrowseIconPanel.activeInHierarchy )
		{
			return;
		}

		// Hide the on-screen keyboard.
		MonoSingletonAuto<OSKHelper>.Instance.Finish( true );

		// Steps back one enum value and wraps from AnyoneCanJoin to InviteOnly. The arithmetic
		// treats the values from AnyoneCanJoin to InviteOnly as one contiguous range.
		if ( workingAccess > MetaCartel.Accessibility.AnyoneCanJoin )
		{
			workingAccess -= 1;
		}
		else
		{
			workingAccess = MetaCartel.Accessibility.InviteOnly;
		}

		uiTextBlockType.TextManagerMessage = MenuMode_Helpers.GetCartelAccessibilityAsManagedText( workingAccess );
	}

	private void OnClickTypeNext( UIControl uiControl )
	{
		if ( goBrowseIconPanel.activeInHierarchy )
		{
			return;
		}

		// Hide the on-screen keyboard.
		MonoSingletonAuto<OSKHelper>.Instance.Finish( true );

		// Mirror of the previous handler: steps forward one value and wraps from InviteOnly back
		// to AnyoneCanJoin.
		if ( workingAccess < MetaCartel.Accessibility.InviteOnly )
		{
			workingAccess += 1;
		}
		else
		{
			workingAccess = MetaCartel.Accessibility.AnyoneCanJoin;
		}

		uiTextBlockType.TextManagerMessage = MenuMode_Helpers.GetCartelAccessibilityAsManagedText( workingAccess );
	}

	private void OnClickMinTrophyPrevious( UIControl uiControl )
	{		
		if ( goBrowseIconPanel.activeInHierarchy )
		{
			return;
		}

		// Hide the on-screen keyboard.
		MonoSingletonAuto<OSKHelper>.Instance.Finish( true );

		// A value that is not a multiple of step snaps down to one; a value that already is drops
		// by a whole step. With step 100: 250 becomes 200, and 200 becomes 100. If the result
		// falls below the minimum, it wraps to the maximum.
		int step = MetaConstsManager.metaConsts.cartelCreateMinTrophyStep;

		if ( ( workingMinTrophy % step ) != 0 )
		{
			workingMinTrophy = ( workingMinTrophy / step ) * step;
		}
		else 
		{
			workingMinTrophy -= step;
		}
		
		if ( workingMinTrophy < MetaConstsManager.metaConsts.cartelCreateMinPlayerTrophy )
		{
			// Wraps to max.
			workingMinTrophy = MetaConstsManager.metaConsts.cartelCreateMaxPlayerTrophy;
		}

		uiTextBlockMinTrophy.Text = MenuMode_Helpers.FormatNumber( workingMinTrophy );
	}

	private void OnClickMinTrophyNext( UIControl uiControl )
	{
		if ( goBrowseIconPanel.activeInHierarchy )
		{
			return;
		}

		// Hide the on-screen keyboard.
		MonoSingletonAuto<OSKHelper>.Instance.Finish( true );

		// A value that is not a multiple of step snaps up to the next multiple; a value that
		// already is rises by a whole step. With step 100: 250 becomes 300, and 300 becomes 400.
		// Going past the maximum wraps to the minimum, which the next press snaps onto the step
		// grid.
		int step = MetaConstsManager.metaConsts.cartelCreateMinTrophyStep;

		if ( ( workingMinTrophy % step ) != 0 )
		{
			workingMinTrophy = ( ( workingMinTrophy / step ) + 1 ) * step;
		}
		else 
		{
			workingMinTrophy += step;
		}

		if ( workingMinTrophy > MetaConstsManager.metaConsts.cartelCreateMaxPlayerTrophy )
		{			
			// Wraps to min.
			workingMinTrophy = MetaConstsManager.metaConsts.cartelCreateMinPlayerTrophy;
		}

		uiTextBlockMinTrophy.Text = MenuMode_Helpers.FormatNumber( workingMinTrophy );
	}

	/// <summary>
	/// On success, releases the UI island, dismisses the wait dialog and returns to the previous
	/// menu mode. On error, it only calls ServerErrorHandler.ProcessServerError.
	/// </summary>
	void OnServerResponseRequestChangeCartelDetails( bool errorOccurred )
	{
		if ( !errorOccurred )
		{
			MonoSingletonAuto<IslandManager>.Instance.ReleaseUIIsland();
			UIHelper.DismissServerWaitDialog();
			MenuController.TransitionToPreviousMode();
		}
		else
		{
			ServerErrorHandler.ProcessServerError();
		}
	} 


	/// <summary>
	/// Dismisses the wait dialog and resumes the top strip whatever the outcome, balancing the
	/// SuspendUpdate call in OnClickAction. The join-cartel tutorial step fires only on a
	/// successful creation while that tutorial is active.
	/// </summary>
	void OnServerResponseRequestCreateCartel( bool errorOccurred )
	{
		UIHelper.DismissServerWaitDialog();
		ModalTopStripDialog.ResumeUpdate();

		// Runs only when creation succeeded.
		if( !errorOccurred && UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.JoinCartel )
		{
			TutorialDialog.DoJoinedCartel();
		}

		if ( !errorOccurred )
		{
			MonoSingletonAuto<IslandManager>.Instance.ReleaseUIIsland();
			MenuController.TransitionToPreviousMode();
		}
		else
		{
			ServerErrorHandler.ProcessServerError();
		}
	} 
	

	/// <summary>
	/// Sends the create request with all working values. If passed true, it only resumes the top
	/// strip and sends nothing. OnClickAction calls it directly with false.
	/// </summary>
	void OnCartelCreatedDelegate( bool purchaseCancelled )
	{
		if ( !purchaseCancelled )
		{		
			UIHelper.ShowServerWaitDialog( -1.0f );
			
			// Create cartel.
			MonoSingletonAuto<ProfileManager>.Instance.RequestCreateCartel2( workingName, workingMotto, workingIcon, workingAccess, workingMinTrophy, OnServerResponseRequestCreateCartel );
		}
		else
		{
			ModalTopStripDialog.ResumeUpdate();
		}
	}

	/// <summary>
	/// Trims the name and motto, then rejects an empty name before an empty motto, showing a modal
	/// dialog and sending nothing. The trimmed values stay in the working fields either way.
	/// Editing sends every setting except the name; creating goes through OnCartelCreatedDelegate.
	/// </summary>
	private void OnClickAction( UIControl uiControl )
	{
		if ( goBrowseIconPanel.activeInHierarchy )
		{
			return;
		}

		// Hide the on-screen keyboard.
		MonoSingletonAuto<OSKHelper>.Instance.Finish( true );
		// Clean up the cartel name.		
		workingName = workingName.Trim();
		workingMotto = workingMotto.Trim();

		// Trimming first means a name of only spaces, such as "   ", becomes empty and is rejected
		// here.
		if( workingName.Length == 0 )
		{
			ModalGenericDialog modal = ModalGenericDialog.FetchDialog();

			if ( modal != null )
			{
				modal.SetActionHandler( null, true );
				modal.SetCloseHandler( null, true );
				modal.InvokeDialog( TextManager.Msg( "CARTEL_BlankName_Title" ), TextManager.Msg("CARTEL_BlankName_Message"), TextManager.Msg("CARTEL_BlankName_ButtonText"), null, Layers.User_UIBluescreen );
			}

			return; // cannot proceed.			
		}

		if ( workingMotto.Length == 0 )
		{
			ModalGenericDialog modal = ModalGenericDialog.FetchDialog();

			if ( modal != null )
			{
				modal.SetActionHandler( null, true );
				modal.SetCloseHandler( null, true );
				modal.InvokeDialog( TextManager.Msg( "CARTEL_BlankMotto_Title" ), TextManager.Msg("CARTEL_BlankMotto_Message"), TextManager.Msg("CARTEL_BlankMotto_ButtonText"), null, Layers.User_UIBluescreen );
			}
			return; // cannot proceed
		}

		// Handle editing an existing cartel.
		if( editingExistingCartel )
		{
			UIHelper.ShowServerWaitDialog( -1.0f );
			// Edit cartel.
			MonoSingletonAuto<ProfileManager>.Instance.RequestChangeCartelDetails2( workingMotto, workingIcon, workingAccess, workingMinTrophy, OnServerResponseRequestChangeCartelDetails );
		}
		// Handle creating a new cartel
		else
		{
			// Kind of a hack, so that the top strip doesn't cover the purchase panel
			ModalTopStripDialog.SuspendUpdate();
			// Called directly with false, as though the purchase were confirmed.
			OnCartelCreatedDelegate( false );
		}
	}


	/// <summary>
	/// Reads the index that Bind stored in the button's UserData, shows that icon, and closes the
	/// panel. The border colours are not changed here; OnClickIcon recomputes them on the next
	/// open.
	/// </summary>
	private void OnClickBrowseIcon( UIControl uiControl )
	{
		UIButton uiButton = uiControl as UIButton;

		workingIcon = uiButton.UserData;

		uiImageIcon.AtlasSprite = MenuMode_Helpers.GetCartelIconFromIndex( workingIcon );

		goBrowseIconPanel.SetActive( false );
	}
}


/// <summary>
/// Lets the user type search text, then asks the profile manager for matching cartels, or for
/// random ones when the text is empty. The overviews that come back are shown as CartelInfoPanel
/// entries, one per cartel ID.
/// </summary>
public class CartelSearchUI
{
	/// <summary>
	/// Which field the keyboard is editing; Name is the search box, and None means no edit is in
	/// progress.
	/// </summary>
	private enum EditTextObject
	{
		None,
		Name,
	}

	//---------------------------------------------------------------
	//
	// PRIVATE MEMBERS
	//
	//---------------------------------------------------------------
	private XUIButton buttonEditText = new XUIButton();
	private XUIButton buttonDoSearch = new XUIButton();
	private List<CartelInfoPanel> cartelPanels = new List<CartelInfoPanel>();
	
	private UITextBlock uiTextBlockEmpty;
	private UIScrollViewer uiScrollViewer;
	private UIStackPanel uiStackPanel;
	
	private EditTextObject currentEditTextObject;

	private string searchText = string.Empty;
	/// <summary>
	/// IDs already shown for the current results. DoSearch clears this set, but ClearList does not.
	/// </summary>
	HashSet<MetaID> uniqueCartelIDs = new HashSet<MetaID>();
	
	//---------------------------------------------------------------
	//
	// PUBLIC MEMBERS
	//
	//---------------------------------------------------------------
	public CartelSearchUI()
	{

	}
	public void Bind( GameObject goParent )  
	{
		buttonEditText.Bind( Helper.FindInChildren<UIButton>( goParent, "Button: Edit Text" ), OnClickEditText, XUIButton.StateType.AnimateBorderColours );
		buttonDoSearch.Bind( Helper.FindInChildren<UIButton>( goParent, "Button: Do Search" ), OnClickDoSearch, XUIButton.StateType.AnimateBorderColours );

		buttonEditText.InstallEventHandlers();
		buttonDoSearch.InstallEventHandlers();
		
		uiTextBlockEmpty = Helper.FindInChildren<UITextBlock>( goParent, "TextBlock: Empty" );
		uiScrollViewer = Helper.FindInChildren<UIScrollViewer>( goParent, "ScrollViewer" );
		uiStackPanel = Helper.FindInChildren<UIStackPanel>( uiScrollViewer, "StackPanel" );
	}


	/// <summary>
	/// Resets the search text and shows the instructions message. When showRandomList is true, it
	/// immediately runs a random search, because searchText is now empty.
	/// </summary>
	public void Populate( bool showRandomList = false )
	{
		searchText = string.Empty;
		
		buttonEditText.SetText( TextManager.Msg( "CHAT_EnterTextPrompt" ) );

		uiTextBlockEmpty.TextManagerMessage = "CARTEL_Search_InstructionsPrompt";
		uiTextBlockEmpty.gameObject.SetActive( true );

		ClearList();		
		if ( showRandomList )
		{
			DoSearch();		
		}
	}


	/// <summary>
	/// Returns the first result's button, or null when the list is empty.
	/// </summary>
	public UIElement GetFirstCartelElement()
	{
		if ( cartelPanels != null && cartelPanels.Count > 0 )
			return cartelPanels[0].GetUIButton();

		return null;
	}

	/// <summary>
	/// Sorts a copy of the overviews so cartels whose name equals searchText, ignoring case, come
	/// first; for example, "Wolves" leads for the search "wolves". Two exact matches compare equal,
	/// and all others fall back to CartelHelpers.Compare. Panels are appended without clearing, so
	/// DoSearch must clear them before the request. If nothing was added, the empty message
	/// switches to the no-results text.
	/// </summary>
	private void PopulateWithCartels()
	{
		if ( MonoSingletonAuto<ProfileManager>.Instance.GetCartelOverviews() != null )
		{

			List<MetaCartel> list = new List<MetaCartel>(MonoSingletonAuto<ProfileManager>.Instance.GetCartelOverviews());
			list.Sort( delegate(MetaCartel x, MetaCartel y) 
			{
				bool xMatch = x.Name.text.Equals(searchText, StringComparison.OrdinalIgnoreCase);
				bool yMatch = y.Name.text.Equals(searchText, StringComparison.OrdinalIgnoreCase);
				if(xMatch && yMatch)
				{
					return 0;
				} 
				if(xMatch)
				{
					return -1;
				}
				if(yMatch)
				{
					return 1;
				}
	        	return CartelHelpers.Compare(x, y); } );

			foreach ( MetaCartel cartelInfo in list )
			{
				// If the user has entered the same cartel in the search box twice, this will create two MetaCartel objects with the same InternalID,
				// so as a workaround we will just not add duplicate objects in this special case.
				if ( !uniqueCartelIDs.Contains( cartelInfo.InternalID ) )
				{
					uniqueCartelIDs.Add( cartelInfo.InternalID );
	
					CartelInfoPanel infoPanel = new CartelInfoPanel();
					infoPanel.CreateAndBind( uiStackPanel );
					Helper.SetClipMethod( infoPanel.GetUIButton(), UIElement.ClipMethodType.Partial );
					infoPanel.Populate( cartelInfo );
					cartelPanels.Add( infoPanel );
				}
			}
		}

		if ( cartelPanels.Count > 0 )
		{
			uiTextBlockEmpty.gameObject.SetActive( false );
		}
		else
		{
			uiTextBlockEmpty.TextManagerMessage = "CARTEL_Search_Empty";
			uiTextBlockEmpty.gameObject.SetActive( true );
		}
	}
		

	public void OnLoseFocus()
	{
		// Hide the on-screen keyboard, because the user has done something other than interact with the OSK.
		MonoSingletonAuto<OSKHelper>.Instance.Finish( false );
	}

	
	public void CleanUp()
	{
		// Hide the on-screen keyboard.
		MonoSingletonAuto<OSKHelper>.Instance.Finish( false );
		ClearList();
	}

	/// <summary>
	/// Removes the result panels and scrolls back to the top. uniqueCartelIDs is left as it is.
	/// </summary>
	private void ClearList()
	{
		cartelPanels.Clear();
		uiStackPanel.DestroyChildElements();
		
		uiScrollViewer.ScrollPosition = Vector2.zero;
		uiScrollViewer.SetFocusPosition( Vector3.zero );
	}
	
	/// <summary>
	/// Unlike the settings screen, this always finishes any open keyboard session and starts a new
	/// one, even for the same field. The button shows the current searchText before typing begins.
	/// </summary>
	private void EditText( EditTextObject textObject )
	{
		MonoSingletonAuto<OSKHelper>.Instance.Finish( true );

		OSKHelper.OSKDelegate displayDelegate = delegate( string displayText ) { OnOSKDisplayText( displayText ); };
		OSKHelper.OSKDelegate finaliseDelegate = delegate( string finalText ) { OnOSKFinalise( finalText ); };
		OSKHelper.OSKDelegate rejectDelegate = delegate( string finalText ) { OnOSKReject( finalText ); };
		OSKHelper.OSKDelegate hideDelegate = delegate( string finalText ) { OnOSKHide( finalText ); };

		currentEditTextObject = textObject;

		switch ( currentEditTextObject )
		{
		case EditTextObject.Name:
			buttonEditText.SetText( searchText );
			
			MonoSingletonAuto<OSKHelper>.Instance.BeginEdit( searchText,
			                                               false,
			                                               false,
			                                               MetaConstsManager.metaConsts.cartelMaxSearchLength,
			                                               MetaConstsManager.metaConsts.languageTextEntryMaxWordLength,
			                                               displayDelegate,
			                                               finaliseDelegate,
			                                               rejectDelegate,
														   hideDelegate );
			break;
		}
	}
	
	
	private void OnOSKDisplayText( string displayText )
	{
		switch ( currentEditTextObject )
		{
		case EditTextObject.Name:
			buttonEditText.SetText( displayText );
			
			UISystemText uiSystemText = buttonEditText.GetUISystemText();
			// Right-aligns the text once it is wider than its box, so the end being typed stays
			// visible; otherwise it stays left-aligned.
			if ( uiSystemText.RenderSize.width > uiSystemText.Parent.FinalRect.width )
			{
				buttonEditText.SetTextHorizontalAlignment( UIElement.HorizontalAlignmentType.Right );
			}
			else
			{
				buttonEditText.SetTextHorizontalAlignment( UIElement.HorizontalAlignmentType.Left );
			}
			break;
		}
	}
	
	
	/// <summary>
	/// Stores the text and searches straight away.
	/// </summary>
	private void OnOSKFinalise( string finalText )
	{
		switch ( currentEditTextObject )
		{
		case EditTextObject.Name:
			searchText = finalText;
			buttonEditText.SetTextHorizontalAlignment( UIElement.HorizontalAlignmentType.Left );
			DoSearch();
			break;
		}
		currentEditTextObject = EditTextObject.None;		
	}
	
	
	/// <summary>
	/// Keeps the typed text as searchText when the keyboard is hidden, but starts no search.
	/// </summary>
	private void OnOSKHide( string finalText )
	{
		switch ( currentEditTextObject )
		{
		case EditTextObject.Name:
			searchText = finalText;
			buttonEditText.SetTextHorizontalAlignment( UIElement.HorizontalAlignmentType.Left );
			break;
		}
		currentEditTextObject = EditTextObject.None;		
	}
	
	
	/// <summary>
	/// Blanks the button label; searchText keeps its previous value.
	/// </summary>
	private void OnOSKReject( string finalText )
	{
		switch ( currentEditTextObject )
		{
		case EditTextObject.Name:
			buttonEditText.SetText( string.Empty );
			buttonEditText.SetTextHorizontalAlignment( UIElement.HorizontalAlignmentType.Left );
			break;
		}
		currentEditTextObject = EditTextObject.None;		
	}
	
	private void OnClickEditText( UIControl uiControl )
	{
		EditText( EditTextObject.Name );
	}
	
	private void OnClickDoSearch( UIControl uiControl )
	{
		MonoSingletonAuto<OSKHelper>.Instance.Finish( true );
		DoSearch();
	}

	/// <summary>
	/// On success, builds the result panels and then dismisses the wait dialog. On error, it
	/// dismisses the dialog and passes the error to ServerErrorHandler.
	/// </summary>
	private void OnServerResponseRequestSearchCartel( bool errorOccurred )
	{
		if ( !errorOccurred )
		{
			PopulateWithCartels();
			UIHelper.DismissServerWaitDialog();
		}
		else
		{
			UIHelper.DismissServerWaitDialog();
			ServerErrorHandler.ProcessServerError();
		}
	} 

	/// <summary>
	/// Clears the panels, their elements and the seen-ID set before sending the request, so the
	/// list holds only this response. Empty text requests random cartels; both requests ask for at
	/// most 20 items.
	/// </summary>
	private void DoSearch()
	{
		// This search can take a while to complete, so display a waiting message.
		UIHelper.ShowServerWaitDialog( -1.0f );

		// Clear stored cartels so we only get freshest results.
		cartelPanels.Clear();
		uiStackPanel.DestroyChildElements();
		uniqueCartelIDs.Clear();

		if ( !string.IsNullOrEmpty( searchText ) )
		{
			MonoSingletonAuto<ProfileManager>.Instance.RequestSearchCartel( searchText, /* max_items */ 20, OnServerResponseRequestSearchCartel );
		} 
		else
		{		
			// If the user failed to enter all the checkbox data, we just search for site-wide/random.
			MonoSingletonAuto<ProfileManager>.Instance.RequestFindRandomCartels( /* max_items */ 20, OnServerResponseRequestSearchCartel );
		}
	}
}
