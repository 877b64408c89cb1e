/*
 * Plot for the home base. Bind runs the base Bind with the home prefab and shows its main icon and
 * button. A click plays the select sound after the base handling. Release opens the attack dialog
 * for the mission UID stored in the meta constant missionUID_pvpBaseTest.
 */
using UnityEngine;

public sealed class UIPlotHome : UIPlotBase
{
	private UIImage imageIconMain;

	private UIButton iconButton;

	public override void Bind(ArchGrid grid)
	{
		Bind(grid, MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotHome);
		plotTypeString = "Home";
		imageIconMain = Helper.FindInChildren<UIImage>(this, "Image:IconMain");
		iconButton = Helper.FindInChildren<UIButton>(this, "IconButton");
		imageIconMain.Visibility = UIElement.VisibilityType.Visible;
		iconButton.enabled = true;
	}

	public override void OnClick()
	{
		base.OnClick();
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
	}

	public override void OnRelease()
	{
		base.OnRelease();
		// The mission UID is read on every release rather than kept from Bind.
		string missionUID_pvpBaseTest = MetaConstsManager.metaConsts.missionUID_pvpBaseTest;
		MonoSingleton<MenuController>.Instance.ShowAttackDialog(missionUID_pvpBaseTest);
	}
}
