using System;
using UnityEngine;

/// <summary>
/// Base of the pop-up dialogs. A dialog is a UIRoot object of a menu scene, found by its node name
/// (FindDialogObject) and drawn by the camera of the scene it is shown over (SetDialogCamera).
/// ShowDialog shows it, with a fader behind it and the Android back button routed to
/// OnAndroidBackButton when asked, and hides it again, running OnShutDown once it is hidden.
/// </summary>
public abstract class ModalDialogBase : MonoBehaviour
{
	protected UIRoot uiDialogRoot;

	private bool useDarkFader;

	private int faderSlot = -1;

	private bool backButtonPushed;

	private bool dialogShown;

	protected ModalDialogBase()
		: this(false)
	{
	}

	protected ModalDialogBase(bool useDarkFader)
	{
		this.useDarkFader = useDarkFader;
	}

	/// <summary>
	/// The component T on the node of that name in any loaded menu scene, or null when the scene
	/// holding it is not loaded.
	/// </summary>
	public static T FindDialogObject<T>(string dialogName) where T : Component
	{
		if (!MonoSingleton<MenuController>.ValidInstance(false) || !MonoSingleton<MenuControllerScenes>.ValidInstance(false))
		{
			return null;
		}
		UIElement element = MenuController.FindUIElement(dialogName);
		return (element != null) ? element.GetComponent<T>() : null;
	}

	protected void Start()
	{
		FindDialogRoot();
	}

	public void FindDialogRoot()
	{
		if (uiDialogRoot == null)
		{
			uiDialogRoot = GetComponent<UIRoot>();
		}
	}

	/// <summary>
	/// Gives the dialog the camera of the named menu scene; false when that scene has none.
	/// </summary>
	public bool SetDialogCamera(string sceneName)
	{
		FindDialogRoot();
		Camera camera = MenuController.GetSceneCamera(sceneName);
		if (uiDialogRoot == null || camera == null)
		{
			return false;
		}
		uiDialogRoot.CameraUI = camera;
		return true;
	}

	public bool IsDialogShown()
	{
		return dialogShown && gameObject.activeInHierarchy;
	}

	/// <summary>
	/// show true activates the dialog, with a fader just below it when useFader is set and the back
	/// button handled by OnAndroidBackButton when handleBackButton is set; show false takes those
	/// away again, deactivates it and runs OnShutDown.
	/// </summary>
	protected void ShowDialog(bool show, bool useFader, bool handleBackButton)
	{
		FindDialogRoot();
		if (show)
		{
			gameObject.SetActive(true);
			if (useFader && faderSlot < 0)
			{
				int zIndex = (uiDialogRoot != null && uiDialogRoot.Child != null) ? uiDialogRoot.Child.ZIndex - 1 : 0;
				faderSlot = MonoSingleton<MenuController>.Instance.UIHelper.ShowFader((Layers)gameObject.layer, zIndex, GetUseDarkFader());
			}
			if (handleBackButton && !backButtonPushed)
			{
				MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton, true);
				backButtonPushed = true;
			}
			if (uiDialogRoot != null)
			{
				uiDialogRoot.Activate(true);
			}
			dialogShown = true;
		}
		else
		{
			if (faderSlot >= 0)
			{
				MonoSingleton<MenuController>.Instance.UIHelper.HideFader(faderSlot);
				faderSlot = -1;
			}
			if (backButtonPushed)
			{
				MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);
				backButtonPushed = false;
			}
			bool wasShown = dialogShown;
			dialogShown = false;
			gameObject.SetActive(false);
			if (wasShown)
			{
				OnShutDown();
			}
		}
	}

	protected virtual bool GetUseDarkFader()
	{
		return useDarkFader;
	}

	protected virtual void OnShutDown()
	{
	}

	public virtual void OnAndroidBackButton()
	{
	}
}
