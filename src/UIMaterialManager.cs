using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shares materials between UI elements of the same batching group: elements asking for the same
/// source (material or shader), group, colour and root get one material, kept while any of them
/// holds it. Group 0 means no batching.
/// </summary>
public sealed class UIMaterialManager : MonoSingletonAuto<UIMaterialManager>
{
	sealed class Entry
	{
		public Object source;
		public int group;
		public Color colour;
		public UIRoot root;
		public Material material;
		public int references;
	}

	List<Entry> entries = new List<Entry>();

	public static bool ShouldBatch(int batchingGroup)
	{
		return batchingGroup > 0;
	}

	public static Material RetainSharedMaterial(Shader shader, int batchingGroup, Color colour, UIRoot root)
	{
		return Instance.Retain(shader, batchingGroup, colour, root);
	}

	public static Material RetainSharedMaterial(Material material, int batchingGroup, Color colour, UIRoot root)
	{
		return Instance.Retain(material, batchingGroup, colour, root);
	}

	Material Retain(Object source, int batchingGroup, Color colour, UIRoot root)
	{
		if (source == null)
		{
			return null;
		}
		Entry entry = entries.Find(x => x.source == source && x.group == batchingGroup && x.colour == colour && x.root == root && x.material != null);
		if (entry == null)
		{
			entry = new Entry();
			entry.source = source;
			entry.group = batchingGroup;
			entry.colour = colour;
			entry.root = root;
			Shader shader = source as Shader;
			entry.material = shader != null ? new Material(shader) : new Material((Material)source);
			entry.material.color = colour;
			entries.Add(entry);
		}
		entry.references++;
		return entry.material;
	}

	/// <summary>
	/// Gives back one hold on material; when none is left and destroyIfUnused, it is destroyed,
	/// else it is kept for the next element asking for it.
	/// </summary>
	public void ReleaseSharedMaterial(Material material, bool destroyIfUnused)
	{
		Entry entry = entries.Find(x => x.material == material);
		if (entry == null)
		{
			return;
		}
		entry.references = Mathf.Max(0, entry.references - 1);
		if (entry.references == 0 && destroyIfUnused)
		{
			entries.Remove(entry);
			Destroy(entry.material);
		}
	}

	/// <summary>
	/// Swaps one hold on material for a hold on the shared material of the same source with the
	/// new group, colour and root.
	/// </summary>
	public Material ModifySharedMaterial(Material material, int batchingGroup, Color colour, UIRoot root)
	{
		Entry entry = entries.Find(x => x.material == material);
		if (entry == null)
		{
			return material;
		}
		Object source = entry.source;
		ReleaseSharedMaterial(material, true);
		return Retain(source, batchingGroup, colour, root);
	}
}
