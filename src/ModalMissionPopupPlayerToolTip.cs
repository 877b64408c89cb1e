/*
 * Fills a ladder player's tip from their MemberStats and places it beside the anchor control's
 * render rect. The tip object is fetched by its node name, and nothing is shown when it is not
 * found or when there is no anchor or no stats. Visit closes the tip and any mission pop-up that
 * is showing, then opens the island inspector for that player. The stats and the visit handler are
 * kept only while the tip is open.
 */
using System;
using UnityEngine;

/// <summary>
/// The tip of a player's badge on a ladder mission: the player's name, level, league, cartel, the
/// stage they reached and how often they played it, with a button to visit their island.
/// </summary>
public sealed class ModalMissionPopupPlayerToolTip : ModalToolTipDialog
{
	private UISystemText uiSystemTextName;

	private UITextBlock uiTextBlockLevel;

	private UISystemText uiSystemTextCartel;

	private UITextBlock uiTextBlockStage;

	private UIImage uiImageLeagueMajor;

	private UIImage uiImageLeagueMinor;

	private XUIButton buttonVisit = new XUIButton();

	private ModalMissionPopupDialogLadder.MissionStats.MemberStats playerStats;

	public static void ShowTip(UIControl anchor, ModalMissionPopupDialogLadder.MissionStats.MemberStats playerStats, string missionUID, Vector2 offset, HorizontalLayout horizontal, VerticalLayout vertical)
	{
		ModalMissionPopupPlayerToolTip dialog = FetchTip<ModalMissionPopupPlayerToolTip>("UIRoot:MissionPopupPlayerToolTip");
		if (dialog == null || anchor == null || playerStats == null)
		{
			return;
		}
		dialog.Populate(playerStats, missionUID);
		dialog.Show(null, null, null);
		// The tip is placed at the anchor's render rect plus offset and aligned by the horizontal
		// and vertical layout.
		dialog.PlaceAt(UIUtility.CalculateRenderRect(anchor), offset, horizontal, vertical);
	}

	protected override void BindTip()
	{
		base.BindTip();
		// A null name field marks a tip whose children have not been looked up yet, so all the
		// lookups run once.
		if (uiSystemTextName == null)
		{
			uiSystemTextName = Helper.FindInChildren<UISystemText>(gameObject, "SystemText: Name");
			uiTextBlockLevel = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Level");
			uiSystemTextCartel = Helper.FindInChildren<UISystemText>(gameObject, "SystemText: Cartel");
			uiTextBlockStage = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Stage");
			uiImageLeagueMajor = Helper.FindInChildren<UIImage>(gameObject, "Image: LeagueMajor");
			uiImageLeagueMinor = Helper.FindInChildren<UIImage>(gameObject, "Image: LeagueMinor");
			buttonVisit.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Visit"), OnClickVisit);
		}
	}

	private void Populate(ModalMissionPopupDialogLadder.MissionStats.MemberStats playerStats, string missionUID)
	{
		this.playerStats = playerStats;
		uiSystemTextName.Text = playerStats.name;
		// The level shown is worked out from the player's xp.
		uiTextBlockLevel.Text = MenuMode_Helpers.FormatNumber(MenuMode_Helpers.GetXPProgressAsLevel(playerStats.xp));
		string spriteMajor;
		string spriteMinor;
		// A single league index gives both sprites, the major and the minor.
		MenuMode_Helpers.GetLeagueIconsFromIndex(playerStats.league, out spriteMajor, out spriteMinor);
		uiImageLeagueMajor.AtlasSprite = spriteMajor;
		uiImageLeagueMinor.AtlasSprite = spriteMinor;
		// A player with no cartel gets empty text.
		uiSystemTextCartel.Text = ((string)playerStats.cartelName) ?? string.Empty;
		// The stage is shown counted from 1, as the ladder's levels are.
		uiTextBlockStage.Text = TextManager.Msg("MISSIONPOPUP_PlayerTip_Stage").Replace("<VALUE>", MenuMode_Helpers.FormatNumber(playerStats.stage + 1)).Replace("<PLAYS>", MenuMode_Helpers.FormatNumber(playerStats.playCount));
		// The visit handler is installed on each showing and removed in OnShutDown.
		buttonVisit.InstallEventHandlers();
	}

	private void OnClickVisit(UIControl uiControl)
	{
		// The stats are kept in a local first, because OnShutDown clears playerStats and closing
		// may run it.
		ModalMissionPopupDialogLadder.MissionStats.MemberStats visited = playerStats;
		Close();
		// FetchDialog returns the pop-up only while it is shown.
		ModalMissionPopupDialog popup = ModalMissionPopupDialog.FetchDialog();
		if (popup != null)
		{
			popup.DismissDialog();
		}
		if (visited != null)
		{
			MenuMode_IslandInspector.ShowIslandForPlayer(visited.profileID, visited.league, visited.trophies);
		}
	}

	protected override void OnShutDown()
	{
		buttonVisit.RemoveEventHandlers();
		playerStats = null;
		base.OnShutDown();
	}
}
