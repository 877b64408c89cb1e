using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The tutorial dialog shown inside a level, for the first-play tutorial. It runs the menu's
/// tutorial dialog with a state of its own (not the menu dialog's shared one), its coroutines on
/// itself, and the back button handled only while a menu controller exists.
/// </summary>
public class GameTutorialDialog : TutorialDialog
{
	private GMode gameMode = GMode.None;

	/// <summary>
	/// The in-game dialog, found even while inactive; null when the level has none.
	/// </summary>
	private static GameTutorialDialog FindGameDialog()
	{
		GameTutorialDialog[] dialogs = Resources.FindObjectsOfTypeAll(typeof(GameTutorialDialog)) as GameTutorialDialog[];
		return (dialogs != null && dialogs.Length > 0) ? dialogs[0] : null;
	}

	/// <summary>
	/// Opens the first-play conversation, which closes the dialog when it ends.
	/// </summary>
	public static GameTutorialDialog OpenFirstPlay()
	{
		GameTutorialDialog dialog = FindGameDialog();
		if (dialog != null)
		{
			dialog.gameObject.SetActive(true);
			dialog.Bind();
			dialog.OpenTutorialConversationI("TUTORIALDIALOG_FirstPlay", delegate
			{
				dialog.CloseTutorialDialogV(null);
			}, 0.5f);
		}
		return dialog;
	}

	public new static void CloseTutorialDialog(Action closedAction = null)
	{
		GameTutorialDialog dialog = FindGameDialog();
		if (dialog != null)
		{
			dialog.CloseTutorialDialogV(closedAction);
		}
		else if (closedAction != null)
		{
			closedAction();
		}
	}

	/// <summary>
	/// A tap: the dialog moves on as if it were tapped.
	/// </summary>
	public void DoOnClick()
	{
		OnClickDialog(null);
	}

	public override GMode GetGMode()
	{
		return gameMode;
	}

	public override void SetGModeV(GMode g)
	{
		gameMode = g;
	}

	public override bool IsActiveV()
	{
		return gameMode != GMode.None;
	}

	public override void StartCoroutine(IEnumerator e)
	{
		((MonoBehaviour)this).StartCoroutine(e);
	}

	public override void CloseTutorialDialogV(Action closedAction = null)
	{
		if (GetGMode() != GMode.None)
		{
			SetGMode(GMode.scrollOff);
			onScrollOff = closedAction;
		}
		else if (closedAction != null)
		{
			closedAction();
		}
	}

	public override void PushBackButtonDelegate(MenuController.BackButtonDelegate del)
	{
		if (MonoSingleton<MenuController>.ValidInstance(false))
		{
			base.PushBackButtonDelegate(del);
		}
	}

	public override void PopBackButtonDelegate(MenuController.BackButtonDelegate del)
	{
		if (MonoSingleton<MenuController>.ValidInstance(false))
		{
			base.PopBackButtonDelegate(del);
		}
	}

	public override bool MainMenuIsProcessingOverlay()
	{
		return false;
	}
}
