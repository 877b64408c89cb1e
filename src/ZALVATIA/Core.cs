using System;
using System.Collections;
using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// The studio library's start-up and frame helpers: Init creates the game's managers once per run.
	/// </summary>
	public class Core
	{
		private static bool initialised = false;
		private static readonly WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

		protected Core()
		{
		}

		/// <summary>
		/// One shared yield instruction for coroutines that wait for the end of the frame.
		/// </summary>
		public static WaitForEndOfFrame WaitForEndOfFrame
		{
			get { return waitForEndOfFrame; }
		}

		/// <summary>
		/// Creates the project's managers; later calls do nothing.
		/// </summary>
		public static void Init()
		{
			if (initialised)
			{
				return;
			}
			initialised = true;
			ProjectGlobals.CreateManagers();
		}

		/// <summary>
		/// Unloads assets nothing references any more, then collects garbage.
		/// </summary>
		public static IEnumerator UnloadUnusedAssets()
		{
			yield return Resources.UnloadUnusedAssets();
			GC.Collect();
		}
	}
}
