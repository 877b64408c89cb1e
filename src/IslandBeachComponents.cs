/*
 * Shows or hides an island's helicopter object and the instance behind its temple beach prefab
 * link. Missing objects are skipped, and SetActive is called only when the state actually changes.
 */
using UnityEngine;
using ZALVATIA;

public class IslandBeachComponents : MonoBehaviour {

	public GameObject helicopterObject;

	/// <summary>
	/// Hidden in the inspector, so it must be assigned from code.
	/// </summary>
	[HideInInspector]
	public PrefabLink templeBeachPrefabLink;

	public void SetHelicopterActive( bool active )
	{
		if ( helicopterObject != null )
		{
			if ( helicopterObject.activeSelf != active )
			{
				helicopterObject.SetActive( active );
			}
		}
	}

	public void SetTempleBeachActive( bool active )
	{
		if ( templeBeachPrefabLink == null )
			return;

		GameObject instance = templeBeachPrefabLink.PrefabInstance;

		if ( instance == null )
			return;

		if ( instance.activeSelf != active )
		{
			instance.SetActive( active );
		}
	}
}
