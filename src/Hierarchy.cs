using UnityEngine;

/// <summary>
/// Walks a hierarchy depth first, root included; a functor that returns false skips the children of
/// that object.
/// </summary>
public static class Hierarchy
{
	public delegate bool HierarchyDelegate(GameObject obj);

	public static void TraverseApplyFunctor(GameObject root, HierarchyDelegate functor)
	{
		if (root == null || !functor(root))
		{
			return;
		}
		foreach (GameObject child in Helper.FetchChildList(root.transform))
		{
			TraverseApplyFunctor(child, functor);
		}
	}
}
