/*
 * Component holding one surface modifier value, defaulting to None.
 */
using UnityEngine;

public class AISurfaceBehaviour : MonoBehaviour 
{
	public enum SurfaceBehaviourModifier
	{
		None = 0,
 		Glue,
		Smoke,
	}
	
	public SurfaceBehaviourModifier surfaceBehaviourModifier = SurfaceBehaviourModifier.None;
}
