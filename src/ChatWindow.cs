using UnityEngine;

/// <summary>
/// The chat window held by the menus' left strip, with a tab for the global chat and one for the
/// cartel chat. While it shows the cartel tab the cartel chat is polled for viewing and its messages
/// count as seen; otherwise the cartel chat is only monitored for new messages.
/// </summary>
public class ChatWindow : MonoBehaviour
{
	public enum ActiveTab
	{
		Global,
		Cartel,
	}

	private ActiveTab activeTab = ActiveTab.Global;

	public void SetActiveTab(ActiveTab tab)
	{
		activeTab = tab;
		ApplyChatModes();
	}

	private void OnEnable()
	{
		ApplyChatModes();
	}

	private void OnDisable()
	{
		if (MonoSingletonAuto<ChatCartelManager>.ValidInstance())
		{
			MonoSingletonAuto<ChatCartelManager>.Instance.SetMode(ChatCartelManager.Mode.Monitoring);
		}
	}

	private void ApplyChatModes()
	{
		bool viewingCartel = gameObject.activeInHierarchy && activeTab == ActiveTab.Cartel;
		ChatCartelManager cartelChat = MonoSingletonAuto<ChatCartelManager>.Instance;
		cartelChat.SetMode(viewingCartel ? ChatCartelManager.Mode.Viewing : ChatCartelManager.Mode.Monitoring);
		if (viewingCartel)
		{
			// The newest message shown is the last one seen.
			if (cartelChat.AllMessages.Count > 0 && ChatHelpers.GetIsValidMessage(cartelChat.AllMessages[0]))
			{
				cartelChat.Sync(cartelChat.AllMessages[0].TimeStamp);
			}
			cartelChat.RequestUpdate();
		}
	}
}
