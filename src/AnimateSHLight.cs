using UnityEngine;

/// <summary>
/// Start is empty, so this component does nothing.
/// </summary>
public class AnimateSHLight : MonoBehaviour {

	
	// Use this for initialization
	void Start () {
	
	}
	
}
