/*
 * Component holding a serialized, public list of prefab GameObjects.
 */
using System.Collections.Generic;

using UnityEngine;

public class UIDataHolder : MonoBehaviour {
  public List<GameObject> prefabs;
}
