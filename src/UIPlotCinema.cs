/*
 * Plot that opens the cinema menu. Bind runs the base Bind with the cinema prefab and labels the
 * plot "Cinema". A click plays the select sound after the base theme and press handling, and
 * release switches the menu controller to cinema mode.
 */
using UnityEngine;

public sealed class UIPlotCinema : UIPlotBase
{
	private UIImage imageIconMain;

	private UIButton iconButton;

	private UITextBlock textBlockName;

	public override void Bind(ArchGrid grid)
	{
		Bind(grid, MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotCinema);
		plotTypeString = "Cinema";
		iconButton = Helper.FindInChildren<UIButton>(this, "IconButton");
		textBlockName = Helper.FindInChildren<UITextBlock>(this, "TextBlock:Name");
		textBlockName.Text = "Cinema";
		// Enables the component, so Update and LateUpdate run and the prefab instance gets
		// switched on.
		base.enabled = true;
	}

	public override void OnClick()
	{
		base.OnClick();
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
	}

	public override void OnRelease()
	{
		base.OnRelease();
		MenuController.TransitionToMode(MenuController.MenuModes.cinema);
	}

	public override void UpdateRotationScale()
	{
		base.UpdateRotationScale();
	}
}
