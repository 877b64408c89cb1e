/*
 * Opens the build dialog from the build button after hiding the context panel. It refreshes a
 * notification badge every frame from UIBuildNotificationManager, and the button handlers exist
 * only while the component is enabled.
 */
using UnityEngine;

public class UIBuildButton : MonoBehaviour
{
	public UIBuildButton()
	{
	}

	private void Awake()
	{
		this.button.Bind(Helper.FindInChildren<UIButton>(base.gameObject, "Button:Build"), delegate(UIControl control)
		{
			this.OnBuild(control);
		}, XUIButton.StateType.AnimateImageBrightness);
		this.iconNotification = new NotificationIcon(Helper.FindInChildren<UIElement>(base.gameObject, "Grid:NotificationIcon"), null, null);
		if (this.iconNotification != null)
		{
			// The badge starts hidden until the first Update queries the manager.
			this.iconNotification.Update(false);
		}
	}

	private void OnEnable()
	{
		this.button.InstallEventHandlers();
	}

	private void OnDisable()
	{
		this.button.RemoveEventHandlers();
	}

	private void Update()
	{
		if (this.iconNotification != null)
		{
			this.iconNotification.Update(MonoSingletonAuto<UIBuildNotificationManager>.Instance.HasNotification());
		}
	}

	private void OnBuild(UIControl control)
	{
		MonoSingleton<UIContextPanel>.Instance.Hide(true, true);
		UIBuildDialog.Show();
		MenuMode_MainMenu.UpdateTutorialArrow();
	}

	/// <summary>
	/// Exposes the UIButton bound in Awake to other code.
	/// </summary>
	public UIButton GetUIButton()
	{
		if (this.button != null)
		{
			return this.button.GetUIButton();
		}
		return null;
	}

	private NotificationIcon iconNotification;

	private XUIButton button = new XUIButton();
}
