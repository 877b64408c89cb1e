/*
 * Plot for a grid cell that can be uncovered. It shows the reveal cost as its price text and fades
 * that text out as the perspective scale grows. On release it asks the archipelago manager to
 * uncover the cell, but only when the cell's flags are 1.
 */
using UnityEngine;

public sealed class UIPlotAvailable : UIPlotBase
{
	private UIButton iconButton;

	private UITextBlock textBlock;

	private ArchGridCell cell;

	public override void Bind(ArchGrid grid)
	{
		iconButton = Helper.FindInChildren<UIButton>(this, "IconButton");
		textBlock = Helper.FindInChildren<UITextBlock>(this, "TextBlock:Price");
		plotTypeString = string.Empty;
		buttonBaseHeight = 0.2f;
		iconButton.enabled = true;
	}

	public void Bind(GameObject prefab, ArchGridCell cell, int radarLevel, int revealCost)
	{
		if (prefab != null)
		{
			prefabGO = prefab;
		}
		iconButton = Helper.FindInChildren<UIButton>(this, "IconButton");
		textBlock = Helper.FindInChildren<UITextBlock>(this, "TextBlock:Price");
		plotTypeString = string.Empty;
		buttonBaseHeight = 0.2f;
		this.cell = cell;
		iconButton.enabled = true;
		// The N0 format adds group separators and no decimals, so 12500 appears as "12,500" in an
		// English culture.
		textBlock.Text = string.Format("{0:N0}", revealCost);
	}

	public override void UpdateRotationScale()
	{
		base.UpdateRotationScale();
		Color color = textBlock.FontColour;
		// The product of perspective scale and definition scalar sets the opacity. At a product of
		// 0.00625 or less the text is fully opaque. At 0.0125 it is 1.5 − 1.0 = 0.5. At 0.01875 or
		// more it is hidden.
		color.a = Mathf.Clamp(1.5f - buttonPerspectiveScale * UIManager.DefinitionScalar * 80f, 0f, 1f);
		textBlock.FontColour = color;
	}

	public override void OnRelease()
	{
		base.OnRelease();
		// Flags 3 returns early and flags 1 sends the uncover request; any other value does
		// nothing.
		if (cell.Flags == 3)
		{
			return;
		}
		if (cell.Flags == 1)
		{
			MonoSingletonAuto<ArchipelagoManager>.Instance.RequestUncoverArch(cell.Column, cell.Row);
		}
	}
}
