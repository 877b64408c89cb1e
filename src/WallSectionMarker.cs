/*
 * Holds an integer neighbour value and an end-pillar flag, with no logic.
 */
using UnityEngine;


public class WallSectionMarker : MonoBehaviour 
{
	public int	neighbour;
	public bool	isEndPillar;
}
