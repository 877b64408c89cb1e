/*
 * Binds this object's skinned mesh to another rig's bones by name at Start, so a prop deforms with
 * the target character. DoRemap indexes the target renderer's bones by GameObject name, where a
 * later duplicate name replaces an earlier one. It then builds a new bone array holding the target
 * transform for each of this mesh's bone names.
 */
using System.Collections.Generic;
using UnityEngine;

public class RemapPropToRig : MonoBehaviour
{
	public GameObject targetRigMesh;

	private void Start()
	{
		DoRemap();
	}

	public void DoRemap()
	{
		if (!targetRigMesh)
		{
			return;
		}
		SkinnedMeshRenderer skinnedMeshRenderer = targetRigMesh.GetComponent<SkinnedMeshRenderer>();
		if (!skinnedMeshRenderer)
		{
			return;
		}
		Dictionary<string, Transform> dictionary = new Dictionary<string, Transform>();
		Transform[] bones = skinnedMeshRenderer.bones;
		foreach (Transform transform in bones)
		{
			dictionary[transform.gameObject.name] = transform;
		}
		SkinnedMeshRenderer component = base.gameObject.GetComponent<SkinnedMeshRenderer>();
		if (!component)
		{
			return;
		}
		// The mesh keeps skinning while offscreen, so culling does not depend on bounds taken from
		// the old rig.
		component.updateWhenOffscreen = true;
		Transform[] array = new Transform[component.bones.Length];
		for (int j = 0; j < component.bones.Length; j++)
		{
			GameObject gameObject = component.bones[j].gameObject;
			// An unmatched bone is skipped, leaving its entry null in the
			// assigned array.
			if (!dictionary.TryGetValue(gameObject.name, out array[j]))
			{
				continue;
			}
		}
		component.bones = array;
	}
}
