/*
 * Resolves each name in staticPartIDs to a matching transform under this object, in list order,
 * and silently skips names with no match.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingStaticPart : MonoBehaviour
{
	public List<string> staticPartIDs = new List<string>();

	public List<Transform> StaticPartTransforms()
	{
		List<Transform> partTransforms = new List<Transform>();
		foreach (string partID in staticPartIDs)
		{
			Transform partTransform = Helper.FindInChildren<Transform>(this.gameObject, partID);
			if (partTransform != null)
			{
				partTransforms.Add(partTransform);
			}
		}
		return partTransforms;
	}
}
