/*
 * Shows one shared confirmation dialog for equipping a defence attribute. It builds the dialog
 * from a prefab on the first Show and destroys it on Hide. Show copies the icon placement into the
 * component and then calls Initialise. Initialise binds the cancel and purchase buttons and fills
 * the price, prompt, description, icon panel and HP/ATK stat rows from the attribute's card
 * definition. Cancel, the back button and confirm all go through Exit, which reports the choice to
 * the caller's delegate and then destroys the dialog.
 */
using UnityEngine;
using System;

public sealed class UIDefenceConfirmDialog : MonoBehaviour {
	
	/// <summary>
	/// Static handle, so Show reuses one live dialog instead of stacking new ones.
	/// </summary>
	private static GameObject goDialog = null;
	
	public static void Show(string attributeFID, bool isLocked, Vector3 iconOffset, Vector3 iconRot, float scale, Action<bool> del)
	{
		// Unity's bool conversion treats a destroyed object as false, so a dialog destroyed
		// elsewhere is re-instantiated here.
		if(!goDialog) {
			goDialog = Instantiate(MonoSingleton<MenuControllerAssets>.Instance.uiPrefabs.prefabDefenceConfirm);
		}
		
		if(goDialog) {
            UIDefenceConfirmDialog uif = goDialog.GetComponent<UIDefenceConfirmDialog>();
            // These must be set before Initialise, because Initialise hands them to
            // itemPanel.Assign.
            uif.iconOffset = iconOffset;
            uif.iconRotation = iconRot;
            uif.iconScale = scale;
			uif.Initialise(attributeFID, isLocked, del);
			goDialog.SetActive(true);
		}
	}
	
	public static void Hide()
	{
		if(goDialog) {
            goDialog.SetActive(false);
            // Destroy runs at the end of the frame and triggers OnDestroy, which unhooks the
            // handlers. Clearing the handle lets the next Show build a fresh dialog.
            Destroy(goDialog);
			goDialog = null;
		}
	}
	
	public UITextBlock textBlockPrompt;
	public UITextBlock textBlockAlert;
	
	public UITextBlock textBlockDescription;
	public UIButton uiButtonCancel;
	public UIButton uiButtonConfirm;
    public UIHQDefencePanel itemPanel;
    public UIBorder upgradeBorder;
    public UIVariableDecorator decoratorATK;
    public UIVariableDecorator decoratorHP;
   
	private XUIButton buttonCancel = new XUIButton();
	private XUIPurchaseButton buttonConfirm = new XUIPurchaseButton();
	
	private string attributeConfirm;
	private Action<bool> exitAction = null;
	private bool backButtonPushed = false;
    private Vector3 iconOffset;
    private Vector3 iconRotation;
    private float iconScale;

    void Initialise(string attributeFID, bool isLocked, Action<bool> del)
	{
        AttributeCardDefinition attributeDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(attributeFID);
    
		this.attributeConfirm = attributeFID;
		this.exitAction = del;
        
        // Bind
        this.buttonCancel.Bind(this.uiButtonCancel, OnCancel);
		// While the purchase step is pending the panel icon is hidden, and it is shown again if
		// that step is cancelled.
		this.buttonConfirm.Bind(this.uiButtonConfirm, OnConfirm, OnPreConfirm, OnPreConfirm, OnCancelConfirm);
		
		this.buttonCancel.InstallEventHandlers();
		this.buttonConfirm.AddButtonHandlers();
      
        // Set price
		string[] costs = attributeDef.GetAmmoCosts();
        // Only the first ammo cost is used as the equip price, so the definition must return at
        // least one entry.
        this.buttonConfirm.PopulateForCommodity(costs[0], TextManager.Msg("DEFENCES_Equip"));
       
		this.textBlockPrompt.Text = TextManager.Msg("DEFENCES_Confirm_Prompt").Replace("<NAME>", attributeDef.CardTitle());
        this.textBlockDescription.Text = attributeDef.CardDesc();
        this.itemPanel.Assign(attributeFID, iconScale, iconOffset, iconRotation);
        
        // A locked attribute shows the upgrade border and disables confirm, leaving cancel as the
        // only exit.
        this.upgradeBorder.Visibility = isLocked ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Gone;

        this.buttonConfirm.EnableButton(!isLocked);

        int baseHP = attributeDef.GetHitPoints();
        float baseATK = attributeDef.GetDamagePerSecond();
        // The strings are formatted once and captured by the lambdas, so Refresh shows the values
        // fixed at this call.
        string hp = MenuMode_Helpers.FormatNumber(baseHP);
        string atk = MenuMode_Helpers.FormatNumber(baseATK);

        decoratorHP.Initialise(TextManager.Msg("INFODIALOG_HitPoints"), "Icon_HP", () => { return hp; }, null);
        decoratorATK.Initialise(TextManager.Msg("TROOPS_Info_Stat_Attack"), "Icon_ATK", () => { return atk; }, null);
        decoratorHP.SetDescriptionWidth(150);
        decoratorATK.SetDescriptionWidth(150);
        decoratorHP.Refresh();
        decoratorATK.Refresh();

        // The back-button delegate is pushed here once per instance and popped in OnDestroy, keeping
        // the stack balanced.
        if(!backButtonPushed) {
            MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton);
            backButtonPushed = true;
        }
	}
	
	void OnDestroy()
	{
        MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);
		buttonCancel.RemoveEventHandlers();
		buttonConfirm.RemoveButtonHandlers();
	}

	void OnCancel(UIControl control)
	{
		Exit(false);
	}
    /// <summary>
    /// The back button routes through OnCancel, so the caller's delegate receives false.
    /// </summary>
    void OnAndroidBackButton()
    {
        OnCancel(buttonCancel.GetUIButton());
    }
	void OnConfirm(UIControl control)
	{	
		Exit(true);
	}

	void OnPreConfirm(UIControl control)
	{
		itemPanel.ShowIcon(false);
	}

	void OnCancelConfirm(UIControl control)
	{
		itemPanel.ShowIcon(true);
	}
	
	/// <summary>
	/// The delegate is called before Hide, so it runs while the dialog still exists. It must be
	/// non-null, since Show passes it straight through.
	/// </summary>
	void Exit(bool state)
	{
		this.exitAction(state);
		Hide();
	}
}
