/*
 * Binds the child "Button:Attack" so that a press switches the menu to archipelago mode; its
 * handlers exist only while the component is enabled.
 */
using UnityEngine;

public class UIAttackButton : MonoBehaviour
{
	public UIAttackButton()
	{
	}

	private XUIButton button = new XUIButton();

	private void Awake()
	{
		this.button.Bind(Helper.FindInChildren<UIButton>(base.gameObject, "Button:Attack"), delegate(UIControl control)
		{
			this.OnAttack(control);
		}, XUIButton.StateType.AnimateImageBrightness);
	}

	private void OnEnable()
	{
		this.button.InstallEventHandlers();
	}

	private void OnDisable()
	{
		this.button.RemoveEventHandlers();
	}

	private void OnAttack(UIControl control)
	{
		MenuController.TransitionToMode(MenuController.MenuModes.archipelago);
	}
}
