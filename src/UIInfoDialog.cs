/*
 * Shows a modal info dialog for the building card selected in the context panel. The static Show
 * creates one shared dialog instance, plays fade and scale-in animations, and keeps a server wait
 * dialog up until the grid fade ends. The static Hide plays the reverse and destroys the instance
 * when the background fade completes. On the instance, Awake fills in the title, level,
 * description, icon and a sorted list of variable rows, plus a colour legend. A back-button
 * delegate is pushed in Awake and popped in OnDestroy, and cancel, close and back all go through
 * Hide.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class UIInfoDialog : MonoBehaviour
{
	/// <summary>
	/// True from the start of Hide until the dialog is destroyed. Show resets it, and the pending
	/// completion callback then returns early, so a dialog shown again mid-fade is not destroyed.
	/// </summary>
	private static bool hiding;
	/// <summary>
	/// The single shared dialog. It stays null until the first Show and is cleared again when a
	/// hide finishes.
	/// </summary>
	private static GameObject dialog = null;

	private XUIButton buttonCancel = new XUIButton();
	private UIButton buttonCloseDialog;
	private UIStackPanel stackPanelInfo;
	private UITextBlock[] uiTextKeys = new UITextBlock[2];

	private MetaCard selectedCard = null;
	private UIBuildingIcon buildingIcon;

	private UIGrid uiGridKeys;
	
	//---------------------------------------------
	// public functions
	
	public static void Show()
	{
		UIHelper.ShowServerWaitDialog(5.0f);
		
		// Stays true unless a grid fader takes over dismissing the wait dialog from its completion
		// callback.
		bool doDismissDialog = true;
		if (dialog == null) {
			dialog = Instantiate(MonoSingleton<UIGame>.Instance.prefabDialogInfo);
		}
		if(dialog != null)
		{
			// Uses the prefab's name in place of the "(Clone)" name Unity gives instantiated
			// objects.
			dialog.name = MonoSingleton<UIGame>.Instance.prefabDialogInfo.name;
			dialog.SetActive(true);
			
			UIBorder background = Helper.FindInChildren<UIBorder>(dialog, "Border:BGTrans");
			if(background != null) {
				UIFader fader = Helper.GetOrAddComponent<UIFader>(background);
				if(fader) {
					fader.SetMode(UIFader.Mode.UISingle);
					fader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseOut, 0.0f, 1.0f, 0.5f, 0.0f);
				}
			}

			UIGrid grid = Helper.FindInChildren<UIGrid>(dialog, "Grid:Dialog");
			if(grid != null) {
				UIFader fader = Helper.GetOrAddComponent<UIFader>(grid);
				if(fader) {
					doDismissDialog = false;
					// The wait dialog stays up until the grid fade completes, not just until Show
					// returns.
					fader.OnComplete(() => { UIHelper.DismissServerWaitDialog(); });
					fader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseOut, 0.0f, 1.0f, 0.15f, 0.0f);
				}
				UIScaler scaler = Helper.GetOrAddComponent<UIScaler>(grid);
				if(scaler) {
					scaler.BeginScaleIn(0.15f, 0.0f);
				}
			}
			
			UI3DScaler background3D = dialog.GetComponentInChildren<UI3DScaler>();
			if(background3D) {
				UIScaler scaler = Helper.GetOrAddComponent<UIScaler>(background3D);
				if(scaler) {
					scaler.BeginScale(ZALVATIA.EasingFunctions.EaseType.CubicEaseOut, 0.01f, 1.0f, 0.15f, 0.0f);
				}
			}
			
			hiding = false;
		}
		
		if(doDismissDialog == true) {
			UIHelper.DismissServerWaitDialog();
		}
	}

	public static void Hide()
	{
		// Does nothing with no dialog or while a hide is already running, so repeated calls do not
		// restart the outro.
		if(dialog != null && hiding == false) {
			UIBorder background = Helper.FindInChildren<UIBorder>(dialog, "Border:BGTrans");
			if(background != null) {
				UIFader fader = Helper.GetOrAddComponent<UIFader>(background);
				if(fader) {
					fader.SetMode(UIFader.Mode.UISingle);
					// On completion the dialog is deactivated, destroyed and the static cleared,
					// so the next Show instantiates a fresh copy whose Awake rebuilds the content.
					fader.OnComplete(() => { if(hiding == false) { return; } dialog.SetActive(false); Destroy(dialog); dialog = null;  });
					fader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseIn, 1.0f, 0.0f, 0.5f, 0.0f);
				}
			}

			UIGrid grid = Helper.FindInChildren<UIGrid>(dialog, "Grid:Dialog");
			if(grid != null) {
				UIFader fader = Helper.GetOrAddComponent<UIFader>(grid);
				if(fader) {
					fader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseIn, 1.0f, 0.0f, 0.15f, 0.0f);
				}
				UIScaler scaler = Helper.GetOrAddComponent<UIScaler>(grid);
				if(scaler) {
					scaler.BeginScaleOut(0.15f, 0.0f);
				}
			}
			
			UI3DScaler background3D = dialog.GetComponentInChildren<UI3DScaler>();
			if(background3D) {
				UIScaler scaler = Helper.GetOrAddComponent<UIScaler>(background3D);
				if(scaler) {
					scaler.BeginScale(ZALVATIA.EasingFunctions.EaseType.CubicEaseIn, 1.0f, 0.01f, 0.15f, 0.0f);
				}
			}
			
			hiding = true;
		}
	}
	
	//---------------------------------------------
	// component methods
	
	private void Awake()
	{
		// The key grid and its two text blocks are fetched up front; the legend code later fills
		// them in order via textIndex.
		uiGridKeys = Helper.FindInChildren<UIGrid>(this.gameObject, "Grid:Keys");
		uiTextKeys[0] = Helper.FindInChildren<UITextBlock>(uiGridKeys, "TextBlock:Key1");
		uiTextKeys[1] = Helper.FindInChildren<UITextBlock>(uiGridKeys, "TextBlock:Key2");

		// Read once here, so the content reflects the card selected when this instance woke. A
		// Show on an existing dialog does not refresh it.
		selectedCard = MonoSingleton<UIContextPanel>.Instance.SelectedCard;
		
		// Cancel handlers are installed here and removed in OnDestroy.
		this.buttonCancel.Bind(Helper.FindInChildren<UIButton>(this.gameObject, "Button:Cancel"),OnCancel, XUIButton.StateType.AnimateBorderColours);
				
		// add in event handlers
		this.buttonCancel.InstallEventHandlers();
		
		bool containsVANAttributes = false;
		bool containsVANBoosters = false;
		
		// buildings
		if(this.selectedCard != null) {
			BuildingCardDefinition definition = BuildingCardDefinition.Definition(this.selectedCard);
			if(definition != null) {
				// The close button is bound only when a building definition exists; otherwise
				// buttonCloseDialog stays null, which OnCancel ignores.
				buttonCloseDialog = Helper.FindInChildren<UIButton>(this.gameObject, "Button: Close");
				buttonCloseDialog.onReleaseEvent += OnCancel;
				
				// headline
				UITextBlock title = Helper.FindInChildren<UITextBlock>(this.gameObject, "TextBlock:Title");
				if(title) {
					title.TextManagerMessage = TextManager.Msg(definition.name);
				}

				// content
				UIGrid grid = Helper.FindInChildren<UIGrid>(this.gameObject, "Grid:Content");
				if(grid) {
					UITextBlock level = Helper.FindInChildren<UITextBlock>(grid, "TextBlock:Level");
					UIImage type = Helper.FindInChildren<UIImage>(grid, "Image:Type");
					UITextBlock typeInfo = Helper.FindInChildren<UITextBlock>(grid, "TextBlock:TypeInfo");
					
					if(level) {
						level.Text = string.Format(TextManager.Msg("INFODIALOG_Level"), definition.level);
					}
					if(typeInfo) {
						typeInfo.Text = string.IsNullOrEmpty(definition.description) ? string.Empty : TextManager.Msg(definition.description);
					}
					
					// The icon is parented under Image:Type with a fixed scale of 15, the
					// definition's model size, an offset of (0, -10, 180) and a layer argument of
					// -1.
					buildingIcon = new UIBuildingIcon(definition.IconAssetKey(), type.gameObject, 15.0f, definition.modelSize, new Vector3(0,-10,180), true, -1);
					
					stackPanelInfo = Helper.FindInChildren<UIStackPanel>(grid, "StackPanel:Info");
					if(stackPanelInfo) {
						// destroy all children
						while(stackPanelInfo.Children.Count > 0) {
							stackPanelInfo.DestroyChild(stackPanelInfo.Children[0]);
						}
					
						IEnumerable<VariableDecorator> vars = BuildingCardDefinition.GetInfoVariables(selectedCard);
					
						// Rows are added in ascending Order; null entries are skipped.
						foreach(VariableDecorator variable in vars.OrderBy(x => x.Order)) {
							if(variable != null) {
								GameObject variableGo = Instantiate(MonoSingleton<UIGame>.Instance.prefabVariableDecorator);
								if(variableGo) {
									UIElement variableElem = variableGo.GetComponent<UIElement>();
									UIVariableDecorator variableDecorator = variableGo.GetComponent<UIVariableDecorator>();
									if(variableDecorator != null) {
										variableDecorator.Initialise(variable);
										variableDecorator.Refresh();
										
										// Any row whose value contains the attribute or booster
										// colour code sets the matching flag, which decides which
										// legend lines appear.
										if(variableDecorator.ValueContains(MetaConstsManager.metaConsts.buildingInfoAttributeColour) == true) {
											containsVANAttributes = true;
										}
										if(variableDecorator.ValueContains(MetaConstsManager.metaConsts.buildingInfoBoosterColour) == true) {
											containsVANBoosters = true;
										}
									}
									
									if(variableElem) {
										stackPanelInfo.AddChild(variableElem);
									}
								}
							}
						}
						
						// Both key rows are collapsed first, then filled in order, so a dialog
						// with only boosters puts the booster text in Key1 and leaves Key2
						// collapsed.
						uiGridKeys.Visibility = (containsVANAttributes == true || containsVANBoosters == true) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
						uiTextKeys[0].Visibility = UIElement.VisibilityType.Collapsed;
						uiTextKeys[1].Visibility = UIElement.VisibilityType.Collapsed;
						int textIndex = 0;
						if(containsVANAttributes == true) {
							uiTextKeys[textIndex].Visibility = UIElement.VisibilityType.Visible;
							uiTextKeys[textIndex++].Text = MetaConstsManager.metaConsts.buildingInfoAttributeColour + TextManager.Msg("INFODIALOG_AttributeDesc");
						}
						if(containsVANBoosters == true) {
							uiTextKeys[textIndex].Visibility = UIElement.VisibilityType.Visible;
							uiTextKeys[textIndex++].Text = MetaConstsManager.metaConsts.buildingInfoBoosterColour + TextManager.Msg("INFODIALOG_BoosterDesc");
						}
					}
				}
			}
			
		}
		
		// Paired with the pop in OnDestroy, so the back delegate lives exactly as long as this
		// instance.
		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton, false);
	}
	
	private void OnDestroy()
	{
		MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);

		// remove event handlers
		this.buttonCancel.RemoveEventHandlers();
	}
	
	//---------------------------------------------
	// methods
	
	private void OnCancel(UIControl control)
	{
		Hide();
	}
	
	private void OnAndroidBackButton()
	{
		// Routes the back button into the same Hide path as the cancel and close buttons.
		OnCancel(this.buttonCloseDialog);
	}
}
