/*
 * Runs the front-end boot sequence as a coroutine on the MenuController singleton. Begin fires
 * offer trigger events and then starts Load: the boot-to-UI event only when the FrontEnd flow
 * stage count is 1, and the return-to-UI event on every Begin. Load broadcasts OnLevelLoadBegin,
 * requests cartel data, loads the FrontEndScenes group and the "Main" UI group, and then waits for
 * the cartel callback. On success it binds and activates the UI, enables the UI cameras, creates
 * the FrontEnd HUD group and broadcasts OnSceneReady. On error it broadcasts OnSceneReady and then
 * calls the server error handler.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public sealed class MenuMode_Boot : MenuMode
{
	/// <summary>
	/// Lets Load run nested coroutines on the MenuController singleton and wait on them.
	/// </summary>
	private static Coroutine StartCoroutine( IEnumerator routine )
	{
		return MonoSingleton<MenuController>.Instance.StartCoroutine( routine );
	}

	#region Overrides

	public override void Begin( MenuController menuController, int prevMode )
	{
		if( MonoSingleton<GameFlowController>.Instance.FlowStageCount( "FrontEnd" ) == 1 )
		{
			MonoSingletonAuto<OfferManager>.Instance.OnTriggerPointEvent( OfferManager.triggerPointEventID_BootToUI );
		}
		MonoSingletonAuto<OfferManager>.Instance.OnTriggerPointEvent( OfferManager.triggerPointEventID_ReturnToUI );
		MonoSingleton<MenuController>.Instance.StartCoroutine( this.Load() );
	}

	#endregion

	private IEnumerator Load()
	{
		EventManager.BroadcastEvent("OnLevelLoadBegin", null);
		
		yield return Core.WaitForEndOfFrame;

		MonoSingletonAuto<CardMaterialManager>.Instance.Reset();
		
		Stopwatch timer = new Stopwatch();
		timer.Start();

		// The callback below captures these flags, and they are read only after scene loading.
		bool cartelResponseComplete = false;
		bool cartelResponseError = false;

		// After this yield the code still waits in a loop on cartelResponseComplete, which covers
		// the callback not having run yet when the request coroutine returns.
		yield return StartCoroutine( CartelHelpers.RequestCartelData_Async ( 
                                         new ServerDataManager.ServerResponseDel( delegate( bool error ) {
			cartelResponseComplete = true;
			cartelResponseError = error;
		}) ) );

		SceneGroup sceneGroup_FrontEndScenes = LevelData.Instance.GetSceneGroup ("FrontEndScenes");
		// Loading is skipped when the group is already loaded, and so are the four extra
		// end-of-frame waits.
		if (!sceneGroup_FrontEndScenes.Loaded) {
			sceneGroup_FrontEndScenes.LoadAsync ();
			while (!sceneGroup_FrontEndScenes.Loaded) {
										yield return null;
								}
			yield return Core.WaitForEndOfFrame;
			yield return Core.WaitForEndOfFrame;
			yield return Core.WaitForEndOfFrame;
			yield return Core.WaitForEndOfFrame;
		}
		
		yield return Core.WaitForEndOfFrame;

		// The list holds only "Main", and both loops below iterate over it.
		List<string> uiGroups = new List<string>();
		uiGroups.Add ("Main");

		foreach (string uiGroup in uiGroups) {
				yield return StartCoroutine (MonoSingleton<MenuController>.Instance.LoadScenesAndModes(uiGroup));
		}

		while ( !cartelResponseComplete ) {
			yield return null; // wait for the cartel response to come back
		}

		if ( !cartelResponseError )	{
			yield return Core.WaitForEndOfFrame;
			yield return Core.WaitForEndOfFrame;
			
			MonoSingleton<MenuController>.Instance.AwakeScenePrefabLinks();
			MenuController.BindCommonUIElements();
			MenuController.HideCommonUIElements();
			
			foreach (string uiGroup in uiGroups) {
				MonoSingleton<MenuControllerScenes>.Instance.AttachedSceneGroup (uiGroup).ActivateRootNodes(true, true);
			}

			// Sets the mode to noMode.
			MenuController.MenuModes nextMode = MenuController.MenuModes.noMode;
			MenuController.SetMode(nextMode);
	
			MenuController.MainUICamera().gameObject.SetActive(true);
			MenuController.UIBluescreenCamera().gameObject.SetActive(true);
			MenuController.UIBluescreenCamera().enabled = true;
			
			yield return Core.WaitForEndOfFrame;
			yield return Core.WaitForEndOfFrame;
			
			HUDManager.instance.CreateHUDGroup( "FrontEnd" );
			
			EventManager.BroadcastEvent( "OnSceneReady", MonoSingleton<MenuController>.Instance );
			// Leaves the coroutine so the error-path broadcast below does not run a second time.
			yield break;
		}

		// On the error path OnSceneReady is still broadcast, without the UI binding and activation
		// done above, and ProcessServerError runs after it.
		EventManager.BroadcastEvent( "OnSceneReady", MonoSingleton<MenuController>.Instance );

		ServerErrorHandler.ProcessServerError();
	}
}//public sealed class MenuMode_Boot
