using UnityEngine;

/*
 * BuildingInspector_DynamicPart
 * Script component added to collider objects that make up a part of a destructible building
*/
public class BuildingDynamicPart : MonoBehaviour
{
}
