using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hierarchy helpers: finding nodes and components by name below a root (inactive ones included),
/// adding components once, layers, parenting and instantiating. The GameObject forms are also
/// extension methods (go.FindInChildren&lt;T&gt;(name)).
/// </summary>
public static class Helper
{
	/// <summary>
	/// The first node named name at or below root, depth first; null if none.
	/// </summary>
	public static Transform FindInChildren(Transform root, string name)
	{
		if (root == null)
		{
			return null;
		}
		if (root.name == name)
		{
			return root;
		}
		for (int i = 0; i < root.childCount; i++)
		{
			Transform found = FindInChildren(root.GetChild(i), name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	public static GameObject FindInChildren(this GameObject root, string name)
	{
		Transform found = FindInChildren(root != null ? root.transform : null, name);
		return found != null ? found.gameObject : null;
	}

	/// <summary>
	/// The first component of the given type on a node named name at or below root.
	/// </summary>
	public static Component FindInChildren(GameObject root, string name, Type type)
	{
		if (root == null)
		{
			return null;
		}
		foreach (Component c in root.GetComponentsInChildren(type, true))
		{
			if (c.name == name)
			{
				return c;
			}
		}
		return null;
	}

	public static T FindInChildren<T>(this GameObject root, string name) where T : Component
	{
		return (T)FindInChildren(root, name, typeof(T));
	}

	public static T FindInChildren<T>(this Component root, string name) where T : Component
	{
		return root != null ? FindInChildren<T>(root.gameObject, name) : null;
	}

	/// <summary>
	/// The first component of type T at or below root, whatever its node's name.
	/// </summary>
	public static T FindInChildren<T>(this GameObject root) where T : Component
	{
		return root != null ? root.GetComponentInChildren<T>(true) : null;
	}

	public static T[] FindAllInChildren<T>(GameObject root) where T : Component
	{
		return root != null ? root.GetComponentsInChildren<T>(true) : new T[0];
	}

	/// <summary>
	/// Every component of type T on nodes named name at or below root.
	/// </summary>
	public static T[] FindAllInChildren<T>(this GameObject root, string name) where T : Component
	{
		List<T> found = new List<T>();
		foreach (T c in FindAllInChildren<T>(root))
		{
			if (c.name == name)
			{
				found.Add(c);
			}
		}
		return found.ToArray();
	}

	/// <summary>
	/// The direct children of parent, in order.
	/// </summary>
	public static List<GameObject> FetchChildList(Transform parent)
	{
		List<GameObject> children = new List<GameObject>();
		for (int i = 0; i < parent.childCount; i++)
		{
			children.Add(parent.GetChild(i).gameObject);
		}
		return children;
	}

	public static void SetChildrenActive(Transform parent, bool active)
	{
		foreach (GameObject child in FetchChildList(parent))
		{
			child.SetActive(active);
		}
	}

	public static void DestroyAllChildren(this GameObject parent)
	{
		if (parent == null)
		{
			return;
		}
		foreach (GameObject child in FetchChildList(parent.transform))
		{
			UnityEngine.Object.Destroy(child);
		}
	}

	public static T GetOrAddComponent<T>(this GameObject go) where T : Component
	{
		T c = go.GetComponent<T>();
		return c != null ? c : go.AddComponent<T>();
	}

	public static T GetOrAddComponent<T>(this Component owner) where T : Component
	{
		return GetOrAddComponent<T>(owner.gameObject);
	}

	public static Component GetOrAddComponent(GameObject go, Type type)
	{
		Component c = go.GetComponent(type);
		return c != null ? c : go.AddComponent(type);
	}

	/// <summary>
	/// Sets the layer of go and, when recursive, of everything below it.
	/// </summary>
	public static void SetLayer(this GameObject go, int layer, bool recursive = true)
	{
		if (go == null)
		{
			return;
		}
		go.layer = layer;
		if (recursive)
		{
			foreach (Transform child in go.transform)
			{
				SetLayer(child.gameObject, layer, true);
			}
		}
	}

	/// <summary>
	/// Puts go under parent keeping its local position, rotation and scale.
	/// </summary>
	public static void SetParentLocal(GameObject go, Transform parent)
	{
		go.transform.SetParent(parent, false);
	}

	/// <summary>
	/// A copy of prefab that starts inactive, so none of its components wake until it is activated.
	/// </summary>
	public static GameObject InstantiateDisabled(GameObject prefab, Transform parent = null)
	{
		bool wasActive = prefab.activeSelf;
		prefab.SetActive(false);
		GameObject copy = UnityEngine.Object.Instantiate(prefab, parent);
		prefab.SetActive(wasActive);
		return copy;
	}

	/// <summary>
	/// A copy of asset placed under parent; keepLocal keeps the asset's local placement.
	/// </summary>
	public static GameObject InstantiateGameObject(GameObject parent, UnityEngine.Object asset, bool keepLocal)
	{
		GameObject copy = (GameObject)UnityEngine.Object.Instantiate(asset);
		copy.transform.SetParent(parent.transform, !keepLocal);
		return copy;
	}

	/// <summary>
	/// Sets how element clips its content, and with recursive that of every element below it.
	/// </summary>
	public static void SetClipMethod(UIElement element, UIElement.ClipMethodType clipMethod, bool recursive = false)
	{
		if (element == null)
		{
			return;
		}
		if (!recursive)
		{
			element.ClipMethod = clipMethod;
			return;
		}
		foreach (UIElement e in element.GetComponentsInChildren<UIElement>(true))
		{
			e.ClipMethod = clipMethod;
		}
	}
}
