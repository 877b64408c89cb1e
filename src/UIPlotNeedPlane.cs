/*
 * Plot for a grid cell that needs a higher plane level. It shows the required level as text and
 * fades that text with the perspective scale, never above half opacity. Its click, release and
 * leave handlers are empty, so it ignores input and skips the base theme selection and press
 * scaling.
 */
using UnityEngine;

public sealed class UIPlotNeedPlane : UIPlotBase
{
	private UITextBlock textBlock;

	private ArchGridCell cell;

	public override void Bind(ArchGrid grid)
	{
		textBlock = Helper.FindInChildren<UITextBlock>(this, "TextBlock:Price");
		plotTypeString = string.Empty;
		buttonBaseHeight = 0.3f;
	}

	public void Bind(GameObject prefab, ArchGridCell cell, int radarLevel)
	{
		if (prefab != null)
		{
			prefabGO = prefab;
		}
		textBlock = Helper.FindInChildren<UITextBlock>(this, "TextBlock:Price");
		plotTypeString = string.Empty;
		buttonBaseHeight = 0.3f;
		this.cell = cell;
		// For example, a radarLevel of 3 gives "Plane level 3 needed".
		textBlock.Text = "Plane level " + radarLevel + " needed";
	}

	public override void OnClick()
	{
	}

	public override void OnRelease()
	{
	}

	public override void OnLeave()
	{
	}

	public override void UpdateRotationScale()
	{
		base.UpdateRotationScale();
		Color color = textBlock.FontColour;
		// Capped at 0.5. For example, a product of perspective scale and definition scalar of 0.01
		// gives 1 − 0.6 = 0.4, and the text disappears at about 0.0167 or more.
		color.a = Mathf.Clamp(1f - buttonPerspectiveScale * UIManager.DefinitionScalar * 60f, 0f, 0.5f);
		textBlock.FontColour = color;
	}
}
