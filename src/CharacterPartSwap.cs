/*
 * Replaces the mesh, bones, materials and extra components of the first skinned mesh under this
 * object with those of a template part. It runs in edit mode as well as at play time. Update
 * compares replacementPart with the last template it saw and calls ReplacePart once for each
 * change, so assigning a template in the inspector swaps the part. ReplacePart makes a temporary
 * copy of the template and maps its bones by name onto transforms under a GameRoot child, found by
 * walking up from the target mesh. It then copies the template's components through CopyComponent
 * and discards the copy.
 */
using System;
using System.Reflection;
using UnityEngine;

[ExecuteInEditMode]
public sealed class CharacterPartSwap : MonoBehaviour
{
	public GameObject replacementPart;

	/// <summary>
	/// Starts null, so a template assigned before the first Update is applied on that frame, while
	/// a null template triggers nothing.
	/// </summary>
	private GameObject previousReplacementPart;

	public void Update()
	{
		if (previousReplacementPart != replacementPart)
		{
			ReplacePart();
			previousReplacementPart = replacementPart;
		}
	}

	public void ReplacePart()
	{
		if ((bool)replacementPart)
		{
			// A scene copy is made so the template's renderer and components can be read; it is
			// destroyed below whether or not the swap happens.
			GameObject replacementInstance = UnityEngine.Object.Instantiate(replacementPart);
			if ((bool)replacementInstance)
			{
				SkinnedMeshRenderer replacementMesh = replacementInstance.GetComponentInChildren<SkinnedMeshRenderer>();
				SkinnedMeshRenderer targetMesh = GetComponentInChildren<SkinnedMeshRenderer>();
				if ((bool)targetMesh && (bool)replacementMesh)
				{
					Transform ancestor = targetMesh.transform;
					Transform gameRoot = null;
					string originalName = targetMesh.name;
					// Checks each ancestor, starting with the mesh's own transform, for a direct
					// child named GameRoot; if none exists up to the scene root, nothing is
					// swapped.
					while ((bool)ancestor)
					{
						gameRoot = ancestor.FindChild("GameRoot");
						if ((bool)gameRoot)
						{
							break;
						}
						ancestor = ancestor.parent;
					}
					if ((bool)gameRoot)
					{
						Transform[] bones = replacementMesh.bones;
						for (int i = 0; i < bones.Length; i++)
						{
							// Bones are matched by name; an entry with no match is left as it was.
							Transform matchingBone = Helper.FindInChildren(gameRoot, bones[i].name);
							if ((bool)matchingBone)
							{
								bones[i] = matchingBone;
							}
						}
						targetMesh.bones = bones;
						targetMesh.rootBone = Helper.FindInChildren(gameRoot, replacementMesh.rootBone.name);
						targetMesh.sharedMesh = replacementMesh.sharedMesh;
						targetMesh.sharedMaterials = replacementMesh.sharedMaterials;
						Component[] existingComponents = targetMesh.GetComponents<Component>();
						Component[] replacementComponents = replacementMesh.GetComponents<Component>();
						// Reversed so components added later, which may require earlier ones, are
						// removed first.
						Array.Reverse(existingComponents);
						foreach (Component component in existingComponents)
						{
							if (!(component is Transform) && !(component is SkinnedMeshRenderer) && !(component is CharacterPartSwap))
							{
								if (Application.isPlaying)
								{
									UnityEngine.Object.DestroyImmediate(component);
								}
								else
								{
									UnityEngine.Object.DestroyImmediate(component);
								}
							}
						}
						foreach (Component from in replacementComponents)
						{
							if (!(from is Transform) && !(from is SkinnedMeshRenderer))
							{
								CopyComponent(from, targetMesh.gameObject);
							}
						}
						// CopyComponent also copies writable properties such as Component.name, so
						// the name captured before the swap is restored here.
						targetMesh.name = originalName;
					}
				}
				if (Application.isPlaying)
				{
					UnityEngine.Object.Destroy(replacementInstance);
				}
				else
				{
					UnityEngine.Object.DestroyImmediate(replacementInstance);
				}
			}
			// At play time the swapper removes itself after any attempt with a template, so it
			// acts once per instance.
			if (Application.isPlaying)
			{
				UnityEngine.Object.Destroy(this);
			}
		}
	}

	/// <summary>
	/// Finds or adds a component of the same type on the target, then copies every public instance
	/// field and every writable public instance property from the source.
	/// </summary>
	private void CopyComponent(Component from, GameObject to)
	{
		Type type = from.GetType();
		FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
		PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
		Component component = to.GetComponent(type);
		if (!component)
		{
			component = to.AddComponent(type);
		}
		for (int i = 0; i < fields.Length; i++)
		{
			fields[i].SetValue(component, fields[i].GetValue(from));
		}
		for (int j = 0; j < properties.Length; j++)
		{
			if (properties[j].CanWrite)
			{
				properties[j].SetValue(component, properties[j].GetValue(from, null), null);
			}
		}
	}
}
