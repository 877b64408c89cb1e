using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Runs in edit mode so assigning a replacement part in the inspector swaps it immediately.
/// </summary>
[ExecuteInEditMode]
public sealed class CharacterPartSwap : MonoBehaviour
{
	public GameObject replacementPart;

	private GameObject previousReplacementPart;

	public void Update()
	{
		if (previousReplacementPart != replacementPart)
		{
			ReplacePart();
			previousReplacementPart = replacementPart;
		}
	}

	/// <summary>
	/// Copies the mesh, materials, bones and extra components of the replacement part's first
	/// skinned mesh onto this object's first skinned mesh, then discards the temporary instance.
	/// </summary>
	public void ReplacePart()
	{
		if ((bool)replacementPart)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(replacementPart);
			if ((bool)gameObject)
			{
				SkinnedMeshRenderer componentInChildren = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
				SkinnedMeshRenderer componentInChildren2 = GetComponentInChildren<SkinnedMeshRenderer>();
				if ((bool)componentInChildren2 && (bool)componentInChildren)
				{
					Transform transform = componentInChildren2.transform;
					Transform transform2 = null;
					string name = componentInChildren2.name;
					// Walks up from the target mesh until an ancestor has a direct child named
					// "GameRoot"; bone lookup is limited to that rig.
					while ((bool)transform)
					{
						transform2 = transform.FindChild("GameRoot");
						if ((bool)transform2)
						{
							break;
						}
						transform = transform.parent;
					}
					if ((bool)transform2)
					{
						Transform[] bones = componentInChildren.bones;
						for (int i = 0; i < bones.Length; i++)
						{
							// Bones with no same-named transform under GameRoot keep the
							// replacement instance's bone, which is destroyed below.
							Transform transform3 = Helper.FindInChildren(transform2, bones[i].name);
							if ((bool)transform3)
							{
								bones[i] = transform3;
							}
						}
						componentInChildren2.bones = bones;
						componentInChildren2.rootBone = Helper.FindInChildren(transform2, componentInChildren.rootBone.name);
						componentInChildren2.sharedMesh = componentInChildren.sharedMesh;
						componentInChildren2.sharedMaterials = componentInChildren.sharedMaterials;
						Component[] components = componentInChildren2.GetComponents<Component>();
						Component[] components2 = componentInChildren.GetComponents<Component>();
						// Existing components are destroyed in reverse order so ones added later,
						// which may depend on earlier ones, go first.
						Array.Reverse(components);
						Component[] array = components;
						foreach (Component component in array)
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
						Component[] array2 = components2;
						foreach (Component from in array2)
						{
							if (!(from is Transform) && !(from is SkinnedMeshRenderer))
							{
								CopyComponent(from, componentInChildren2.gameObject);
							}
						}
						// The original name is restored after the copied components are applied.
						componentInChildren2.name = name;
					}
				}
				if (Application.isPlaying)
				{
					UnityEngine.Object.Destroy(gameObject);
				}
				else
				{
					UnityEngine.Object.DestroyImmediate(gameObject);
				}
			}
			// In play mode the swap happens once and this component removes itself; in edit mode
			// it stays to react to further changes.
			if (Application.isPlaying)
			{
				UnityEngine.Object.Destroy(this);
			}
		}
	}

	/// <summary>
	/// Copies public instance fields and writable public properties by reflection, adding the
	/// component type to the target if it is absent.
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
