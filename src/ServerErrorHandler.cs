using UnityEngine;
using System;

/// <summary>
/// Tells the player about the server errors that ServerDataManager reports and acts on them: a lost
/// connection is offered a retry of the request that failed; any other error is final for the
/// session (ServerDataManager sends nothing more until it is cleared), so its dialog restarts the
/// game, or quits it where a restart cannot help (forced update, blocked profile, unsupported device).
/// Dialog texts are the keys SRVERR_TITLE_, SRVERR_BODY_ and SRVERR_BTN_ followed by the error type.
/// </summary>
public static class ServerErrorHandler
{
	private const string dialogID = "serverError";

	// A server error dialog (final error or custom prompt) is showing.
	private static bool errorDialogOpen = false;
	// The lost connection dialog is showing.
	private static bool connectivityErrorOpen = false;
	// A request failed on the network and waits for the player to retry it.
	private static bool retryPending = false;
	// Connectivity as UpdateConnectivity last found it.
	private static bool wasConnected = true;

	/// <summary>
	/// Has ServerDataManager hand network failures here: the request that failed stays at the head
	/// of its queue until the player retries it.
	/// </summary>
	public static void RegisterServerRetryHandler()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RegisterNetworkErrorDel(OnNetworkError);
	}

	/// <summary>
	/// Shows what the error that ServerDataManager holds means and what follows from it.
	/// </summary>
	public static void ProcessServerError()
	{
		ServerDataManager.ServerErrorType type = ServerDataManager.ServerErrorType.None;
		string message = string.Empty;
		if (MonoSingletonAuto<ServerDataManager>.ValidInstance())
		{
			type = MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType();
			message = MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString();
		}

		// A graceful fail is handled by its callers; during a restart the new boot clears the error.
		if (type == ServerDataManager.ServerErrorType.GracefulFail || GameFlowController.ForceRestart)
		{
			return;
		}

		// One error often reaches several callers; the first dialog stands for all.
		if (errorDialogOpen)
		{
			return;
		}

		Debug.LogWarning("[SERVER ERROR] " + type + " " + message);

		// An error the server did not name reads as a refusal.
		string key = (type == ServerDataManager.ServerErrorType.None) ? ServerDataManager.ServerErrorType.ServerRefused.ToString() : type.ToString();
		Action onClose;
		switch (type)
		{
		case ServerDataManager.ServerErrorType.ForcedUpdate:
			onClose = OpenAppUpdate;
			break;
		case ServerDataManager.ServerErrorType.ProfileBlocked:
		case ServerDataManager.ServerErrorType.DeviceUnsupported:
			onClose = Application.Quit;
			break;
		default:
			onClose = Restart;
			break;
		}

		ShowErrorDialog("SRVERR_TITLE_" + key, "SRVERR_BODY_" + key, "SRVERR_BTN_" + key, onClose);
	}

	/// <summary>
	/// Shows a prompt of the given text keys; its button restarts the game.
	/// </summary>
	public static void ShowCustomPrompt(string titleKey, string bodyKey, string buttonKey)
	{
		if (errorDialogOpen)
		{
			return;
		}
		ShowErrorDialog(titleKey, bodyKey, buttonKey, Restart);
	}

	/// <summary>
	/// Restarts the game without a word: the front end exits, a level quits, and the boot flow
	/// begins again.
	/// </summary>
	public static void SilentRestart()
	{
		Restart();
	}

	/// <summary>
	/// True while a server error dialog of any kind is showing.
	/// </summary>
	public static bool DialogOpen()
	{
		return errorDialogOpen || connectivityErrorOpen;
	}

	/// <summary>
	/// True while the lost connection dialog is showing.
	/// </summary>
	public static bool ConnectivityErrorOpen()
	{
		return connectivityErrorOpen;
	}

	/// <summary>
	/// Called each frame by the front end: returns whether the device has a network and the game
	/// server answered its last connectivity test, and tells the player when the connection is lost.
	/// </summary>
	public static bool UpdateConnectivity()
	{
		bool connected = (Application.internetReachability != NetworkReachability.NotReachable);
		ServerDataManager.ServerErrorType lostType = ServerDataManager.ServerErrorType.NoConnection;
		if (connected && MonoSingletonAuto<ServerDataManager>.ValidInstance())
		{
			ServerDataManager.MetaConnectivity state = MonoSingletonAuto<ServerDataManager>.Instance.metaConnectivity;
			connected = (state != ServerDataManager.MetaConnectivity.Unreachable) && (state != ServerDataManager.MetaConnectivity.Wrong);
			if (state == ServerDataManager.MetaConnectivity.Wrong)
			{
				lostType = ServerDataManager.ServerErrorType.Portal;
			}
		}

		if (!connected && wasConnected && !DialogOpen())
		{
			ShowConnectivityError(lostType);
		}
		wasConnected = connected;
		return connected;
	}

	/// <summary>
	/// ServerDataManager's network error delegate: the failed request waits for the player's retry.
	/// </summary>
	private static void OnNetworkError(ServerDataManager.ServerErrorType errorType)
	{
		Debug.LogWarning("[SERVER ERROR] " + errorType);
		retryPending = true;
		if (connectivityErrorOpen)
		{
			return;
		}
		ShowConnectivityError(errorType);
	}

	private static void ShowConnectivityError(ServerDataManager.ServerErrorType errorType)
	{
		connectivityErrorOpen = true;
		string key = errorType.ToString();
		NativeDialog.MessageBox1(dialogID,
			TextManager.Msg("SRVERR_TITLE_" + key),
			TextManager.Msg("SRVERR_BODY_" + key),
			NativeDialog.IconType.Alert,
			TextManager.Msg("SRVERR_BTN_" + key),
			OnConnectivityDialogClosed);
	}

	/// <summary>
	/// Retries the request that failed; with none waiting, the connection is tested again.
	/// </summary>
	private static void OnConnectivityDialogClosed(string id)
	{
		connectivityErrorOpen = false;
		if (!MonoSingletonAuto<ServerDataManager>.ValidInstance())
		{
			retryPending = false;
			return;
		}
		if (retryPending)
		{
			retryPending = false;
			MonoSingletonAuto<ServerDataManager>.Instance.RetryLastRequest();
		}
		else
		{
			MonoSingletonAuto<ServerDataManager>.Instance.RetryConnectivity();
		}
	}

	private static void ShowErrorDialog(string titleKey, string bodyKey, string buttonKey, Action onClose)
	{
		// A final error replaces a lost connection dialog: the restart drops the waiting request.
		connectivityErrorOpen = false;
		retryPending = false;
		errorDialogOpen = true;
		GameFlowController.PendingRestart = true;

		if (MonoSingleton<MenuController>.ValidInstance(false))
		{
			UIHelper.DismissServerWaitDialog();
		}

		NativeDialog.MessageBox1(dialogID,
			TextManager.Msg(titleKey),
			TextManager.Msg(bodyKey),
			NativeDialog.IconType.Alert,
			TextManager.Msg(buttonKey),
			delegate(string id)
			{
				errorDialogOpen = false;
				onClose();
			});
	}

	private static void OpenAppUpdate()
	{
		if (MetaConstsManager.metaConsts != null && !string.IsNullOrEmpty(MetaConstsManager.metaConsts.appUpdateURL))
		{
			Application.OpenURL(MetaConstsManager.metaConsts.appUpdateURL);
		}
		Application.Quit();
	}

	/// <summary>
	/// A running front end exits to the shell, a running level quits, and in boot the flow that waits
	/// on ForceRestart goes on; GameShell then boots again, which makes ServerDataManager anew and
	/// clears the error. The requests still queued can no longer be sent, so they are failed: nothing
	/// waits on them (a level's exit waits on its end mission request).
	/// </summary>
	private static void Restart()
	{
		if (MonoSingleton<MenuController>.ValidInstance(false) && MenuController.MenuRunning)
		{
			MenuController.ForceRestart();
		}
		else
		{
			GameFlowController.ForceRestart = true;
			if (LevelController.LevelRunning)
			{
				GameFlowController.QuitGame();
			}
		}

		if (MonoSingletonAuto<ServerDataManager>.ValidInstance())
		{
			ServerDataManager sdm = MonoSingletonAuto<ServerDataManager>.Instance;
			for (int queued = sdm.DebugQueueSize(); queued > 0 && sdm.FailLastRequest(); --queued)
			{
			}
		}
	}
}
