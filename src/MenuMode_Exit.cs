/*
 * Tears down the front end when the menu enters exit mode. Begin disables the generic transition
 * and the bottom strip, then starts ExitLevel unless the previous mode was sessionEnd. ExitLevel
 * dismisses any visible quit dialog and stops the menu, mission and island sounds. It then blocks
 * control events, waits for the busy resource count to drop, and fades out. After that it shuts
 * the controller down, unloads scenes and releases pools and assets. It waits for any open
 * connectivity error before broadcasting OnFrontEndExit and deactivating the controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;

public sealed class MenuMode_Exit : MenuMode
{
	#region Overrides

	private IEnumerator ExitLevel()
	{
		ModalQuitDialog qdialog = ModalQuitDialog.FetchDialog();
		// The dialog is dismissed only when it exists and is active in the hierarchy.
		if(qdialog!=null && qdialog.gameObject!=null && qdialog.gameObject.activeInHierarchy )
		{
			ModalQuitDialog.ForceDismissDialog();
		}
        Fabric.EventManager.Instance.PostEvent("Music/Menu", Fabric.EventAction.StopSound);
        Fabric.EventManager.Instance.PostEvent("Music/Mission_GetReady", Fabric.EventAction.StopSound);
        Fabric.EventManager.Instance.PostEvent("Music/Mission_Complete", Fabric.EventAction.StopSound);
        Fabric.EventManager.Instance.PostEvent("Music/Mission_Fail", Fabric.EventAction.StopSound);
        Fabric.EventManager.Instance.PostEvent("Amb/Island", Fabric.EventAction.StopSound);
        Fabric.EventManager.Instance.PostEvent("Music/AttackOpponent");
        UIManager.ProcessControlEvents = false;
		
		// The wait ends once at most one resource is busy, so the threshold is 1, not 0.
		while ( MonoSingleton<MenuController>.Instance.ResourceBusyCount() > 1 ) {
			yield return null;
		}
		
		TransitionManager.StartTransitionOutAndHold( TransitionManager.Type.fade );
		
		while ( !TransitionManager.TransitionComplete() ) {
			yield return Core.WaitForEndOfFrame;
		}

		// Control events are turned back on only after the fade has finished.
		UIManager.ProcessControlEvents = true;

		ZALVATIA.SceneManager.FlushPartitions();
		MonoSingleton<MenuController>.Instance.Shutdown();
		
		// Scenes are unloaded with dumpUI true if any of the three conditions below holds.
		bool dumpUI = false;
		dumpUI |= MonoSingletonAuto<DeviceSettings>.Instance.UseNonResidentUI;
		dumpUI |= MonoSingleton<MenuController>.Instance.IsPanicExit();
		dumpUI |= GameFlowController.ForceRestart;
		
		MonoSingleton<UIAssetManager>.Instance.SkinFactoryCache().Release();
		yield return MonoSingleton<MenuController>.Instance.StartCoroutine( MenuController.UnloadScenes( dumpUI ) );
		
		MonoSingleton<MenuController>.Instance.ReleaseResources();
		ZALVATIA.SceneManager.ObjectPools.ReleaseAllPools();
		MonoSingletonAuto<CardMaterialManager>.Instance.UnloadAllAssets();
		MonoSingletonAuto<GameAssetManager>.Instance.ReleaseAllMapEditorAssets();
		
		while( ServerErrorHandler.ConnectivityErrorOpen() ) {
			yield return null;
		}
		
		EventManager.BroadcastEvent( "OnFrontEndExit", MonoSingleton<MenuController>.Instance );
		MenuController.Activate( false );
		yield return Core.WaitForEndOfFrame;
	}

	public override void Begin(MenuController menuController, int prevMode)
	{
		MonoSingleton<MenuController>.Instance.DisableGenericTransition();
		ModalBottomStripDialog.Disable();

		// When coming from sessionEnd, no teardown is started here.
		if (prevMode != (int)MenuController.MenuModes.sessionEnd) {
						MonoSingleton<MenuController>.Instance.StartCoroutine (ExitLevel ());
				}
	}

	#endregion
}
