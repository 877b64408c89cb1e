/*
 * Shows five attribute values (armour, attack, business, health, recovery) on a menu screen,
 * taking them from the public static fields. Awake finds the scene root and binds each
 * AttributeItem to the "TextBlock: Value" under its named grid. Begin then switches to this
 * scene's camera and writes the static values into those text blocks, so values must be set on the
 * static fields before the mode begins. Awake has to run before Begin, because SetCurrent writes
 * to the text block that Bind stored. Begin shows the top-strip back button and disables the
 * bottom strip, and End reverses both.
 */
using System;
using UnityEngine;
using Fabric;

public sealed class MenuMode_AttributesExternal : MenuMode
{
	/// <summary>
	/// These are read only in InitMenuScene, so a change made after Begin does not show until the
	/// next Begin.
	/// </summary>
	public static int attributeValueArmour;
	public static int attributeValueAttack;
	public static int attributeValueBusiness;
	public static int attributeValueHealth;
	public static int attributeValueRecovery;

	private sealed class AttributeItem
	{
		/// <summary>
		/// This is null until Bind runs, and SetCurrent dereferences it.
		/// </summary>
		private UITextBlock uiTextBlockValue;

		public void Bind( GameObject goParent )
		{
			this.uiTextBlockValue = Helper.FindInChildren<UITextBlock>( goParent, "TextBlock: Value" );
		}

		public void SetCurrent( int value )
		{
			// Writes the plain integer, so 12 becomes "12".
			this.uiTextBlockValue.Text = String.Format( "{0}", value );
		}
	}

	public static readonly string modeScene = "MenuScene_AttributesExternal";

	#region Overrides

	public override void Awake( MenuController menuController )
	{
		base.Awake( menuController );
		{
			// Each grid below is looked up by name under the root of the scene named by modeScene.
			GameObject goRoot = MenuController.GetSceneRootNode( MenuMode_AttributesExternal.modeScene );
			{
				this.attributeArmour.Bind( Helper.FindInChildren( goRoot, "Grid: Armour" ) );
				this.attributeAttack.Bind( Helper.FindInChildren( goRoot, "Grid: Attack" ) );
				this.attributeBusiness.Bind( Helper.FindInChildren( goRoot, "Grid: Business" ) );
				this.attributeHealth.Bind( Helper.FindInChildren( goRoot, "Grid: Health" ) );
				this.attributeRecovery.Bind( Helper.FindInChildren( goRoot, "Grid: Recovery" ) );
			}
		}
	}

	public override void Begin( MenuController menuController, int prevMode )
	{
		base.Begin( menuController, prevMode );
		this.RegisterEventListeners();
		this.InitMenuScene( menuController );
		this.AddButtonHandlers();
		{
			ModalTopStripDialog.ShowBackButton();
		}
		{
			ModalBottomStripDialog.Disable();
		}
		{
			MenuController.EnableSkyboxCamera( true );
		}
		{
			MenuController.ForceUIRootUpdate( modeScene );
		}
	}

	public override void Update( MenuController menuController )
	{
		base.Update( menuController );
	}

	public override void End( MenuController menuController, int nextMode )
	{
		{
			ModalTopStripDialog.HideBackButton();
		}
		{
			ModalBottomStripDialog.Enable();
		}
		this.RemoveButtonHandlers();
		this.RemoveEventListeners();
	}

	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu( MenuController.MenuModes.mainMenu );
	}

	#endregion

	#region Setup menu scene.

	private void InitMenuScene(MenuController menuController)
	{
		// Cameras are turned off first and this scene's camera is enabled after, so the scene
		// camera ends up on.
		MenuController.DisableAllCameras();
		{
			Camera camera = MenuController.GetSceneCamera( modeScene );
			camera.GetComponent<Camera>().enabled = true;
		}
		MenuController.SetUIRootCamera( modeScene );
		this.attributeArmour.SetCurrent( attributeValueArmour );
		this.attributeAttack.SetCurrent( attributeValueAttack );
		this.attributeBusiness.SetCurrent( attributeValueBusiness );
		this.attributeHealth.SetCurrent( attributeValueHealth );
		this.attributeRecovery.SetCurrent( attributeValueRecovery );
	}

	#endregion

	#region Setup menu controls.

	private void AddButtonHandlers()
	{
	}

	private void RemoveButtonHandlers()
	{
	}

	#endregion Setup menu Controls.

	#region Attention!

	private void RegisterEventListeners()
	{
	}

	private void RemoveEventListeners()
	{
	}

	#endregion

	#region Flow manage(one time scene setups)

	/// <summary>
	/// The mode reports exactly one scene, the one named by modeScene.
	/// </summary>
	protected override string[] DoEnumerateScenes()
	{
		return new string[] { modeScene };
	}

	#endregion

	#region Ui widgets.

	/// <summary>
	/// These are created when the field is initialised, so Awake can call Bind on them directly.
	/// </summary>
	private AttributeItem attributeArmour = new AttributeItem();
	private AttributeItem attributeAttack = new AttributeItem();
	private AttributeItem attributeBusiness = new AttributeItem();
	private AttributeItem attributeHealth = new AttributeItem();
	private AttributeItem attributeRecovery = new AttributeItem();

	#endregion
}
