/*
 * Empty marker component that IslandCover.GetSegmentPivot finds under a cover segment.
 */
using UnityEngine;

public class IslandCoverPivot : MonoBehaviour {

}
