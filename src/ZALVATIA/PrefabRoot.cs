using System.Collections.Generic;
using UnityEngine;

namespace ZALVATIA {
//This class provides access to the baked and cook file ids for a prefab root on the fly at runtime.
//When the cook() prefab step happens, and this component is added - we wire up the information needed.
//The reason we do this is to properly link with Unity's Asset Serializer, which can't handle the directive to go from instance to asset reference without it.

[ExecuteInEditMode]
public sealed class PrefabRoot : MonoBehaviour {
	/// <summary>
	/// fileIDs and fileComponents are parallel arrays: fileIDs[i] belongs to fileComponents[i], so
	/// both must keep the same length and order.
	/// </summary>
	[SerializeField]
	private int[] fileIDs = null;
	
	[SerializeField]
	private Component[] fileComponents = null;

	[SerializeField]
	private int prefabGuid = 0;

	private Dictionary<int, int> componentToFileIDDictionary = null;
	
	public int PrefabGuid { 
		get { 
			return prefabGuid;
		}
	}

	//Find a component given the specified file id
	public Component FindComponent (int fileID) {
		// Linear scan; the first match wins when file IDs repeat. Throws if the arrays were
		// released by OnDestroy.
		for (int i = 0, l = fileIDs.Length; i < l; i++) {
			if (fileIDs[i] == fileID) {
				return fileComponents[i];
			}
		}
	
		return null;
	}
	
	//Find a file id given the specified component
	public int FindFileID (Component comp) {
		int compcount = fileComponents.Length;
		if (compcount > 0) {
			int tstCompID = comp.GetInstanceID();
			
			//Once this has been initialized ever, the performance of this operation is O(1)
			if (componentToFileIDDictionary == null) {
				// The first call builds the cache and takes its answer from the build pass, so a
				// component not found gives 0 without the fallback loop.
				return BuildComponentToFileIDDictionary(tstCompID);
			}
			
			// A miss in the cache falls through to the linear scan below, which also covers
			// components added after the cache was built.
			if (componentToFileIDDictionary.TryGetValue(tstCompID, out tstCompID)) {
				return tstCompID;
			}
		}
		
		//If we had issues above, or the length is 0, do it the simple way
		for (int i = 0; i < compcount; i++) {
			if (fileComponents[i] == comp) {
				return fileIDs[i];
			}
		}
		
		return 0;
	}

	//Once called for the first time, a fast dictionary will be built based on component IDs.
	//This then gets used for the rest of the life of the application.
	private int BuildComponentToFileIDDictionary (int tstCompID) {
		int compcount = fileComponents.Length;
		
		componentToFileIDDictionary = new Dictionary<int, int>(compcount);

		int rval = 0;
		for (int i = 0; i < compcount; i++) {
			Component c = fileComponents[i];
			// Destroyed or missing entries are skipped, so they never enter the cache.
			if (c) {
				int fileID = fileIDs[i];
				int idcomp = fileComponents[i].GetInstanceID();
				if (idcomp == tstCompID) {
					rval = fileID;
				}
				// With duplicate components the last index wins in the cache, while rval keeps the
				// last match too.
				componentToFileIDDictionary[idcomp] = fileID;
			}
		}
		
		return rval;
	}

	public void OnDestroy () {
		ReleaseObjectReferences();
	}

	/// <summary>
	/// Clearing the arrays drops references to the components; calls to FindComponent or FindFileID
	/// after this throw.
	/// </summary>
	internal void ReleaseObjectReferences () {
		fileIDs = null;
		fileComponents = null;
	}
}

} //namespace ZALVATIA
