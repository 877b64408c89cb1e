/*
 * Manages one dialog offering to finish the selected card's upgrade for gems. Static Show
 * instantiates the prefab if needed, fades in the background border and dialog grid, scales the
 * grid in and hooks the close button. Static Hide plays the reverse and destroys the dialog when
 * the border fade completes. The static hiding flag blocks a repeat Hide and lets a later Show
 * cancel the pending destroy. The component rereads the card each frame to update the cost text
 * and price, hides once the upgrade time has run out, and on purchase asks the profile manager to
 * finish the level-up.
 */
using UnityEngine;
using System;

#pragma warning disable 0108
public sealed class UIFinishNowDialog : MonoBehaviour {
	
	private static GameObject dialog = null;
	
	public static void Show() {
		if (!dialog) {
			dialog = Instantiate(MonoSingleton<UIGame>.Instance.prefabDialogFinishNow);
		}
		if (dialog) {
			dialog.SetActive(true);
			// The background border fades over 0.5 s, and the grid fades and scales over 0.15 s.
			var border = Helper.FindInChildren<UIBorder>(dialog, "Border:BGTrans");
			if (border) {
				var fader = border.GetOrAddComponent<UIFader>();
				if (fader) {
					fader.SetMode(UIFader.Mode.UISingle);
					fader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseOut, 0.0f, 1.0f, 0.5f);
				}
			}
			var grid = Helper.FindInChildren<UIGrid>(dialog, "Grid:Dialog");
			if (grid != null) {	
				var fader = grid.GetOrAddComponent<UIFader>();
				if (fader) {
					fader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseOut, 0.0f, 1.0f, 0.15f);
				}
				var scaler = grid.GetOrAddComponent<UIScaler>();
				if (scaler) {
					scaler.BeginScaleIn(0.15f);
				}
			}
			buttonClose = Helper.FindInChildren<UIButton>(dialog, "Button:Close");
			if (buttonClose) {
				buttonClose.onReleaseEvent += OnClose;
			}
			hiding = false;
		}
		MenuMode_MainMenu.UpdateTutorialArrow();
	}

	public static void Hide() {
		if (dialog && !hiding) {
			var border = Helper.FindInChildren<UIBorder>(dialog, "Border:BGTrans");
			if (border) {
				var fader = border.GetOrAddComponent<UIFader>();
				if (fader) {
					fader.SetMode(UIFader.Mode.UISingle);
					// The callback returns early if Show ran again before the fade finished, for
					// example after a cancelled purchase, so the reopened dialog isn't destroyed.
					fader.OnComplete(()=>{
						if (!hiding) { return; }
						dialog.SetActive(false);
						Destroy(dialog);
						dialog = null;
					});
					fader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseIn, 1.0f, 0.0f, 0.5f);
				}
			}
			var grid = Helper.FindInChildren<UIGrid>(dialog, "Grid:Dialog");
			if (grid != null) {	
				var fader = grid.GetOrAddComponent<UIFader>();
				if (fader) {
					fader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseIn, 1.0f, 0.0f, 0.15f);
				}
				var scaler = grid.GetOrAddComponent<UIScaler>();
				if (scaler) {
					scaler.BeginScaleOut(0.15f);
				}
			}
			if (buttonClose) {
				buttonClose.onReleaseEvent -= OnClose;
				buttonClose = null;
			}
			hiding = true;
		}
	}
	
	public static bool IsShowing() {
		// A dialog that is fading out still counts as showing until it is destroyed.
		return dialog && dialog.activeInHierarchy;
	}
	
	public static UIButton GetFinishButton() {
		if(dialog) {
			UIFinishNowDialog finishDialog = dialog.GetComponent<UIFinishNowDialog>();
			if(finishDialog) {
				return finishDialog.buttonFinishNow.GetButton().GetUIButton();
			}
		}
		return null;
	}

	public static void OnClose(UIControl control) {
		Hide();
	}
	
	/// <summary>
	/// These are static because the static Show and Hide manage them for the single dialog.
	/// </summary>
	private static UIButton buttonClose;
	private static bool hiding = false;
	
	private UITextBlock textBlockContent;
	private UITextBlock textBlockAmount;
	private MetaID selectedCardID;
	
	private XUIButton buttonCancel = new XUIButton();
	private XUIPurchaseButton buttonFinishNow = new XUIPurchaseButton();

	#region Init
	void Awake() {
		// The card is captured once at Awake, so later selection changes in the context panel
		// don't affect this dialog.
		this.selectedCardID = MonoSingleton<UIContextPanel>.Instance.SelectedCardID;

		// Bind
		buttonCancel.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button:Cancel"), OnCancel);
		buttonCancel.InstallEventHandlers();
        buttonFinishNow.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button:FinishNow"), OnFinishNow, OnFinishNowPrePrompt, OnFinishNowCancelled);
        buttonFinishNow.AddButtonHandlers();	
		
		UITextBlock title = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:Title");
		if(title) {
			title.Text = "FINISH NOW!";
		}
		
		textBlockContent = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:Content");
		textBlockAmount = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:Amount");

        MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton, false);
	}
	#endregion
	
	#region Update
	void Update() {
		MetaCard mc = MonoSingletonAuto<ProfileManager>.Instance.FindCard(selectedCardID);
		if(mc != null) { 
			TimeSpan t = mc.TimeTillUpgrade();
			int c = mc.GetFinishCost();
			// Once time runs out, Hide is called every frame, but the hiding flag makes each call
			// after the first do nothing.
			if(t.TotalSeconds <= 0.0) {
				Hide();
			} else {
				BuildingCardDefinition buildingCardDefinition = BuildingCardDefinition.Definition(mc);
				if(textBlockContent) {
					// Cost 0 reads "for free" and 1 uses the singular. 1500 formats through {1:n0}
					// as "1,500 Gems" under an English culture.
					switch(c) {
					case 0:
						textBlockContent.Text = string.Format(
							"Do you want to finish upgrading {0} for free?",
							TextManager.Msg (buildingCardDefinition.name));
						break;
					case 1:
						textBlockContent.Text = string.Format(
							"Do you want to finish upgrading {0} for {1:n0} {2}?",
							TextManager.Msg (buildingCardDefinition.name), c, "Gem");
						break;
					default:
						textBlockContent.Text = string.Format(
							"Do you want to finish upgrading {0} for {1:n0} {2}?",
							TextManager.Msg (buildingCardDefinition.name), c, "Gems");
						break;
					}
				}
				if(textBlockAmount) {
					if (c == 0)
						textBlockAmount.Text = "Free";
					else
						textBlockAmount.Text = string.Format("{0:n0}", c);
				}
				// The price string is rebuilt each frame as "commodityGem:" plus the current cost,
				// so it follows the falling finish cost.
				buttonFinishNow.PopulateForCommodity(string.Format("commodityGem:{0}", c), string.Empty);
			}
		}
	}
	#endregion
	
	#region OnDestroy
	void OnDestroy() {
        MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);
		buttonCancel.RemoveEventHandlers();
		buttonFinishNow.RemoveButtonHandlers();
		MenuMode_MainMenu.UpdateTutorialArrow();
	}
	#endregion
	
	#region Button callbacks
	void OnCancel(UIControl control) {
		Hide();
	}
    void OnAndroidBackButton()
    {
        OnCancel(buttonCancel.GetUIButton());
    }
	void OnFinishNowPrePrompt(UIControl control) {
		// Hack: because the purchase has to full screen modal and covers the Button:Finish button which disables it, 
		// we have to do this to get around it until we get a better solution
		Hide();
	}
	
	/// <summary>
	/// Reopens the dialog hidden by the pre-prompt. Because the dialog still exists and Show resets
	/// the hiding flag, the pending destroy callback is cancelled.
	/// </summary>
	void OnFinishNowCancelled(UIControl control) {
		Show ();
	}

	void OnFinishNow(UIControl control) {
		UIHelper.ShowServerWaitDialog();
		// Only the error flag is passed back. The card is looked up again afterwards to get its
		// updated state.
		MonoSingletonAuto<ProfileManager>.Instance.RequestFinishLevelUp(selectedCardID, (bool error) => {
			if(!error) {
				// Remove card and re add building card in right state
				MetaCard mc = MonoSingletonAuto<ProfileManager>.Instance.FindCard(selectedCardID);
				if(mc != null) { 
					// GridLocation takes the Y coordinate first.
					GridLocation e = new GridLocation(mc.GridY, mc.GridX);
					GridCell gc = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(e);
					if(gc != null) {
						gc.CreateBuilding_MapEditor(MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards());
					}

					MonoSingleton<UIContextPanel>.Instance.Refresh();

					// Fabric sound
					if(gc != null) {
						Fabric.EventManager.Instance.PostEvent("Hud/Spend_Gems", gc.gameObject);
					}

					MenuMode_MainMenu.UpdateTutorialArrow();
				}
				UIHelper.DismissServerWaitDialog();
				Hide();
			}
			else {
				// On failure the dialog stays open and the error goes to the shared server error
				// handler.
				UIHelper.DismissServerWaitDialog();

				ServerErrorHandler.ProcessServerError();
			}
		});
	}
	#endregion

}
#pragma warning restore 0108
