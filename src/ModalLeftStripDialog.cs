using UnityEngine;

/// <summary>
/// The strip at the left of the menu screens (the common LeftStrip element of the overlays scene)
/// with the chat button, which opens and closes the chat window it holds.
/// </summary>
public sealed class ModalLeftStripDialog : MonoBehaviour
{
	private XUIButton buttonChat = new XUIButton();

	private ChatWindow chatWindow;

	private bool bound;

	private static UIRoot GetUIRoot()
	{
		if (MonoSingleton<MenuController>.ValidInstance(false) && MonoSingleton<MenuController>.Instance.uiCommonElements != null)
		{
			return MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_leftStrip as UIRoot;
		}
		return null;
	}

	private static ModalLeftStripDialog GetDialog()
	{
		UIRoot uiRoot = GetUIRoot();
		ModalLeftStripDialog dialog = (uiRoot != null) ? uiRoot.GetComponent<ModalLeftStripDialog>() : null;
		if (dialog != null)
		{
			dialog.Bind();
		}
		return dialog;
	}

	public static void Enable()
	{
		UIRoot uiRoot = GetUIRoot();
		if (uiRoot != null)
		{
			uiRoot.gameObject.SetActive(true);
			uiRoot.Activate(true);
		}
	}

	public static void ShowChatButton()
	{
		ModalLeftStripDialog dialog = GetDialog();
		if (dialog != null)
		{
			dialog.buttonChat.SetVisibility(UIElement.VisibilityType.Visible);
			dialog.buttonChat.InstallEventHandlers();
		}
	}

	/// <summary>
	/// Hides the chat button, closing the chat window if it is open.
	/// </summary>
	public static void HideChatButton()
	{
		ModalLeftStripDialog dialog = GetDialog();
		if (dialog != null)
		{
			dialog.buttonChat.RemoveEventHandlers();
			dialog.buttonChat.SetVisibility(UIElement.VisibilityType.Hidden);
			dialog.ShowChatWindow(false);
		}
	}

	public static bool IsChatWindowActive()
	{
		ModalLeftStripDialog dialog = GetDialog();
		return dialog != null && dialog.chatWindow != null && dialog.chatWindow.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Opens the chat window on a tab.
	/// </summary>
	public static void OpenChat(ChatWindow.ActiveTab tab)
	{
		ModalLeftStripDialog dialog = GetDialog();
		if (dialog != null && dialog.chatWindow != null)
		{
			dialog.ShowChatWindow(true);
			dialog.chatWindow.SetActiveTab(tab);
		}
	}

	/// <summary>
	/// On leaving the menus: the chat window closes and the strip hides.
	/// </summary>
	public static void Shutdown()
	{
		ModalLeftStripDialog dialog = GetDialog();
		if (dialog != null)
		{
			dialog.ShowChatWindow(false);
			dialog.buttonChat.RemoveEventHandlers();
		}
		UIRoot uiRoot = GetUIRoot();
		if (uiRoot != null)
		{
			uiRoot.gameObject.SetActive(false);
		}
	}

	private void Bind()
	{
		if (bound)
		{
			return;
		}
		bound = true;
		buttonChat.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Chat"), OnClickChat);
		chatWindow = GetComponentInChildren<ChatWindow>(true);
	}

	private void Start()
	{
		Bind();
	}

	private void ShowChatWindow(bool show)
	{
		if (chatWindow != null && chatWindow.gameObject.activeSelf != show)
		{
			chatWindow.gameObject.SetActive(show);
		}
	}

	private void OnClickChat(UIControl uiControl)
	{
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
		ShowChatWindow(chatWindow != null && !chatWindow.gameObject.activeSelf);
	}
}
