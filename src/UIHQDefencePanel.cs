/*
 * Shows one defence slot in a defence-selection dialog. Assign either builds a 3D icon, cost
 * widgets and name/level text from an attribute card definition, or shows the empty-slot text when
 * given the dialog's empty marker. Both buttons forward clicks to the active dialog's OnPanelClick
 * unless the slot is locked. SetSelected only stores a flag; Update reads it every frame to show
 * and pulse the background border, or hide it. The icon is released on disable and before each new
 * Assign, and button handlers are removed on destroy.
 */
using UnityEngine;

public class UIHQDefencePanel : MonoBehaviour
{
	/// <summary>
	/// A and B share the same RGB and differ only in alpha (0 and 255), so lerping between them in
	/// Update pulses the border's opacity without changing its hue.
	/// </summary>
	private static readonly Color32 selectionColorA = new Color32(242, 120, 27, 0);
	private static readonly Color32 selectionColorB = new Color32(242, 120, 27, 255);
	private static readonly Color32 defaultColor = new Color32(244, 244, 225, 255);
	private static readonly Color32 disabledColor = new Color32(20, 20, 20, 255);
	private static readonly Color32 disabledTextColor = new Color32(69, 71, 75, 255);
	
	public UIButton buttonSelect;
	public UIButton buttonPurchase;
	public UITextBlock textState;
	public UITextBlock textState2;
	public UIStackPanel commodityPanel;
	public UITextBlock textName;
	public UITextBlock textSubName;
	public UITextBlock textMessage;
	public Transform iconRoot;
	
	private UIBuildingIcon buildingIcon;
	/// <summary>
	/// Replaced on every Assign, including with the empty marker; AttributeFID returns it so the
	/// dialog can tell which card this slot holds.
	/// </summary>
	private string attributeFID = string.Empty;
	/// <summary>
	/// Written at the end of Assign; both click handlers ignore input while it is true.
	/// </summary>
	private bool isLocked;
	private bool isSelected;
	
	//---------------------------------------------
	// Unity component methods
	
	private void Awake()
	{
		// bind to events
		if(buttonSelect != null) {
			// Removing before adding leaves exactly one subscription even if the handler was
			// already attached; removing a handler that is not present does nothing.
			buttonSelect.onReleaseEvent -= OnSelect;
			buttonSelect.onReleaseEvent += OnSelect;
		}
		if(buttonPurchase != null) {
			buttonPurchase.onReleaseEvent -= OnSelectPurchase;
			buttonPurchase.onReleaseEvent += OnSelectPurchase;
		}
		// specific case where the bg needs hiding/disabling
		UIBorder background = Helper.FindInChildren<UIBorder>(gameObject, "Border:BG");
		if(background != null) {
			// The border starts hidden and inactive; Update shows it again only while the slot is
			// selected.
			background.Visibility = UIElement.VisibilityType.Hidden;
			background.gameObject.SetActive(false);
		}
	}
	
	private void Start()
	{
	}
	
	private void OnDestroy()
	{
		RemoveButtonEvents();
	}
	
	private void OnDisable()
	{
		// After a disable the icon is gone, so a re-enabled panel shows no model until Assign runs
		// again.
		Release();
	}
	
	private void Update()
	{
		// animate slot border
		UIBorder border = Helper.FindInChildren<UIBorder>(gameObject, "Border:BG");
		// The border is looked up by name each frame. With t = (sin(4.25·time) + 1) / 2, t stays
		// in 0..1, so alpha swings 0→255→0 about every 1.48 s (2π / 4.25); at time 0, t = 0.5
		// gives alpha ≈ 128.
		if(border != null) {
			if(isSelected == true) {
				border.Visibility = UIElement.VisibilityType.Visible;
				border.gameObject.SetActive(true);
				// update vertex color
				float t = (Mathf.Sin(Time.realtimeSinceStartup * 4.25f) + 1.0f) * 0.5f;
				Color lerpColor = Color.Lerp(selectionColorA, selectionColorB, t);
				border.Colour = lerpColor;
			} else {
				border.Visibility = UIElement.VisibilityType.Hidden;
				border.gameObject.SetActive(false);
			}
		}
	}
	
	//---------------------------------------------
	// UI methods
	
	private void RemoveButtonEvents()
	{
		if(buttonSelect != null) {
			buttonSelect.onReleaseEvent -= OnSelect;
		}
		if(buttonPurchase != null) {
			buttonPurchase.onReleaseEvent -= OnSelectPurchase;
		}
	}	
	
	//---------------------------------------------
	// external methods
	
	public void Assign(string FID, float scale, Vector3 offset, Vector3 rotation, bool rotate = true, bool locked = false, int layer = -1)
	{
		attributeFID = FID;
		
		// The old icon is released before anything else so a reassigned slot never keeps the
		// previous model.
		if(this.buildingIcon != null) {
			this.buildingIcon.Release();
			this.buildingIcon = null;
		}
		// The costs of an earlier assignment go with its icon.
		if(commodityPanel != null) {
			// Cleared on every call, so the empty and locked paths end with no cost widgets.
			commodityPanel.DestroyChildElements();
		}
		// Any FID other than the dialog's empty marker is looked up as an attribute card; the else
		// branch covers the empty slot.
		if(FID != ModalBuildingDefenceDialogBase.attributeEmpty) {
			// create building icon
			AttributeCardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(attributeFID);
			string PrefabKey = definition.ModelAssetKey();
			
			float ModelSize = 200;

			int iLayer = (layer == -1) ? this.gameObject.layer : layer;
			// The resolved layer is passed here, so -1 falls back to this panel's layer.
			this.buildingIcon = new UIBuildingIcon(PrefabKey, this.iconRoot.gameObject, scale, ModelSize, offset, rotate, iLayer);
			if(textState != null) {
				textState.Text = string.Empty;			
			}
			if(textState2 != null) {
				textState2.Text = string.Empty;			
			}
			
			// The Euler angles are in degrees and are applied after the icon exists, overriding
			// whatever orientation it was created with.
			this.buildingIcon.SetRotation(Quaternion.Euler(rotation));
			
			// create purchase icons
			if(locked == false) {
				if(commodityPanel != null) {
					string[] ammoCost = definition.GetAmmoCosts();
					if(ammoCost != null) {
						foreach(string ammoCostType in ammoCost) {
							// One currency prefab is created per string from GetAmmoCosts, each
							// given that string and moved onto the panel's layer so it matches the
							// rest of the slot.
							GameObject goCommodity = Instantiate(MonoSingleton<UIGame>.Instance.prefabCurrencyAmount);
							UICommodityAmount commodityElem = goCommodity.GetComponent<UICommodityAmount>();
							UIElement commodityUIElement = goCommodity.GetComponent<UIElement>();
							commodityElem.Set(ammoCostType);
							commodityPanel.AddChild(commodityUIElement);
							
							Helper.SetLayer(goCommodity,this.gameObject.layer);
						}
					}
				}
			}
			
			// display building information
			if(textName != null) {
				textName.Text = definition.CardTitle();
				// Mathf.Max shows a level-0 definition as level 1.
				textSubName.Text = string.Format(TextManager.Msg("CONTEXTPANEL_Level"),Mathf.Max(definition.level,1));
				if(textMessage != null) {
					if(locked == true) {
						// The alert text depends on whether the editor island's cards include at
						// least one card with this definition's friendlyID.
						bool isContained = MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true).CountCardsByID(definition.friendlyID) > 0;
						textMessage.Text = definition.UpgradeAlertText("buildingWarFactory_", isContained);
						textMessage.Visibility = UIElement.VisibilityType.Visible;
					} else {
						textMessage.Visibility = UIElement.VisibilityType.Collapsed;
					}
				}
			}
		}
		else {
			if(textState != null) {
				// On the empty path no icon is created and textName, textSubName and textMessage
				// are left untouched.
				textState.Text = TextManager.Msg("HQ_Defences_Empty");
			}
		}
		
		this.isLocked = locked;
	}
	
	public bool Locked()
	{
		return this.isLocked;
	}
	
	/// <summary>
	/// The localized message is split on newlines: line one goes into textState and line two, if
	/// present, into textState2. With no newline, textState2 keeps its previous text and
	/// visibility.
	/// </summary>
	public void ShowLocked()
	{
		textState.Visibility = UIElement.VisibilityType.Visible;
		string[] textSplit = TextManager.Msg("HQ_Defences_Locked").Split('\n');
		textState.Text = textSplit[0];
		if(textSplit.Length > 1 && textSplit[1] != null) {
			textState2.Visibility = UIElement.VisibilityType.Visible;
			textState2.Text = textSplit[1];
		}
	}
	
	public void ShowEmpty()
	{
		textState.Visibility = UIElement.VisibilityType.Visible;
		// Unlike ShowLocked, this collapses textState2 so no second line remains.
		textState2.Visibility = UIElement.VisibilityType.Collapsed;
		textState.Text = TextManager.Msg("HQ_Defences_Empty");
	}
	
	//---------------------------------------------
	// delegates
	
	private void OnSelect(UIControl ctrl)
	{
		// Both buttons lead to the same OnPanelClick call, so select and purchase act identically
		// here. Locked slots swallow the click.
		if(!this.isLocked) {
			// tell parent object instance we have been clicked
			ModalBuildingDefenceDialogBase instance = ModalBuildingDefenceDialogBase.ActiveDialog();
			instance.OnPanelClick(this);
		}
	}

	private void OnSelectPurchase(UIControl ctrl)
	{
		if(!this.isLocked) {
			// tell parent object instance we have been clicked
			ModalBuildingDefenceDialogBase instance = ModalBuildingDefenceDialogBase.ActiveDialog();
			instance.OnPanelClick(this);
		}
	}
	
	public void Release()
	{
		// Calling this again after the icon is gone does nothing, because the field is nulled
		// after the first call.
		if(this.buildingIcon != null) {
			this.buildingIcon.Release();
		}
		this.buildingIcon = null;
	}
	
	public void SetSelected(bool state)
	{
		this.isSelected = state;
	}
	
	public string AttributeFID()
	{
		return this.attributeFID;
	}
	
	public void ShowIcon(bool state)
	{
		if(this.buildingIcon != null) {
			// Does nothing when no icon has been assigned, such as for an empty slot.
			this.buildingIcon.Show(state);
		}
	}
}
