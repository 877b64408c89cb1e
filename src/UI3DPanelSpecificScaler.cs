/*
 * Sets this object's local scale and position once, on Awake, according to the panel it sits
 * under. It walks up the parents to the first UIElement with a non-null Root and takes that root's
 * parent as the panel. Then it applies each PanelScale entry whose panel name matches, ignoring
 * case. Each match is applied against the values recorded on Awake, so entries do not stack and
 * the last match wins. For example, a recorded scale of (2,2,2) with scale 0.5 becomes (1,1,1).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UI3DPanelSpecificScaler : MonoBehaviour
{
	[Serializable]
	public class PanelScale
	{
		public string panel;

		public string subPanel;

		public float scale;

		public Vector3 offset;

		/// <summary>
		/// The defaults leave the transform as recorded: a scale of 1 and a zero offset.
		/// </summary>
		public PanelScale()
		{
			panel = string.Empty;
			subPanel = string.Empty;
			scale = 1f;
			offset = Vector3.zero;
		}
	}

	public UI3DPanelSpecificScaler()
	{
	}

	public List<PanelScale> panelScales = new List<PanelScale>();

	private Vector3 baseScale = Vector3.one;

	private Vector3 basePosition = Vector3.zero;

	private void Awake()
	{
		if (!MonoSingleton<MenuController>.ValidInstance(false))
		{
			// With no valid MenuController instance, the transform keeps its authored values.
			return;
		}
		baseScale = base.transform.localScale;
		basePosition = base.transform.localPosition;
		this.UpdateTransforms();
	}

	private void UpdateTransforms()
	{
		Transform parent = base.transform.parent;
		while (parent != null)
		{
			UIElement uiElement = parent.GetComponent<UIElement>();
			if (uiElement != null)
			{
				UIRoot root = uiElement.Root;
				if (root != null)
				{
					parent = root.transform.parent;
					break;
				}
			}
			parent = parent.parent;
		}
		// This is reached when no ancestor has a rooted UIElement, or when the root has no parent.
		if (parent == null)
		{
			return;
		}
		foreach (PanelScale panelScale in this.panelScales)
		{
			if (string.Compare(parent.name, panelScale.panel, true) == 0)
			{
				// An entry with a subPanel applies only if some ancestor, starting at the direct
				// parent, has that name.
				if (!string.IsNullOrEmpty(panelScale.subPanel))
				{
					bool inSubPanel = false;
					for (Transform ancestor = base.transform.parent; ancestor != null; ancestor = ancestor.parent)
					{
						if (string.Compare(ancestor.name, panelScale.subPanel, true) == 0)
						{
							inSubPanel = true;
							break;
						}
					}
					if (!inSubPanel)
					{
						continue;
					}
				}
				base.transform.localScale = new Vector3(panelScale.scale * this.baseScale.x, panelScale.scale * this.baseScale.y, panelScale.scale * this.baseScale.z);
				base.transform.localPosition = this.basePosition + panelScale.offset;
			}
		}
	}
}
