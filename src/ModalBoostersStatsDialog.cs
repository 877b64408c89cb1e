/*
 * Builds and shows a squad's boosted stats. InvokeAsync starts a coroutine on the menu controller
 * that loads the "Dialogs" scene group if needed, finds the dialog object and, once its camera is
 * set, calls InvokeDialog. InvokeDialog binds the named UI elements once, then rebuilds one prefab
 * row per member and adds each member's boosted values into the totals. The rows are kept in a
 * list so that ClearRows can clean up their mini cards and destroy them before each refill and on
 * dismissal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The stats of a barracks' squad with its boosts: one row per member (a buff card) with hit
/// points and attack, raised by the meta constants' gold square boosts for the members in the
/// barracks' gold squares, and the squad's totals.
/// </summary>
public sealed class ModalBoostersStatsDialog : ModalDialogBase
{
	/// <summary>
	/// Height from which every row's mini card is sized.
	/// </summary>
	private static readonly float miniCardHeight = 120f;

	/// <summary>
	/// Pairs a row's stack panel element with its mini card, so ClearRows can tear down both
	/// together.
	/// </summary>
	private sealed class MemberRow
	{
		public UIElement uiElement;

		public XUIMiniSquadCard miniCard = new XUIMiniSquadCard();
	}

	private UIStackPanel uiStackPanelMembers;

	private UITextBlock uiTextBlockTotalHP;

	private UITextBlock uiTextBlockTotalATK;

	private XUIButton buttonClose = new XUIButton();

	private List<MemberRow> rows = new List<MemberRow>();

	/// <summary>
	/// Set by the first InvokeDialog, so the element lookups and the close button binding run once
	/// per dialog object, while the handlers are installed on each show and removed on dismissal.
	/// </summary>
	private bool bound;

	public static void InvokeAsync(MetaCard[] squadMembers, MetaCard barrackCard)
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(InvokeAsyncI(squadMembers, barrackCard));
	}

	private static IEnumerator InvokeAsyncI(MetaCard[] squadMembers, MetaCard barrackCard)
	{
		if (!MonoSingleton<MenuControllerScenes>.Instance.IsGroupLoaded("Dialogs"))
		{
			UIHelper.ShowServerWaitDialog(1f / 15f);
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(MonoSingleton<MenuController>.Instance.LoadScenesAndModes("Dialogs"));
			UIHelper.DismissServerWaitDialog();
		}
		ModalBoostersStatsDialog dialog = ModalDialogBase.FindDialogObject<ModalBoostersStatsDialog>("UIRoot:BoostersStatsDialog");
		// If the dialog isn't found or its camera can't be set, nothing is shown and the coroutine
		// ends without notice.
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			dialog.InvokeDialog(squadMembers, barrackCard);
		}
	}

	private void InvokeDialog(MetaCard[] squadMembers, MetaCard barrackCard)
	{
		gameObject.SetActive(true);
		FindDialogRoot();
		if (!bound)
		{
			bound = true;
			uiStackPanelMembers = Helper.FindInChildren<UIStackPanel>(gameObject, "StackPanel: Members");
			uiTextBlockTotalHP = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Total HP");
			uiTextBlockTotalATK = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Total ATK");
			buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
		}
		// Rows from an earlier show are removed first, so reopening doesn't add duplicate rows.
		ClearRows();
		// The first goldSquares members sit in gold squares and get the gold boosts.
		int goldSquares = (barrackCard != null && barrackCard.Buffs != null && barrackCard.Buffs.Length > 0) ? barrackCard.Buffs[0] : 0;
		float totalHP = 0f;
		float totalATK = 0f;
		GameObject prefab = MonoSingleton<MenuController>.Instance.uiPrefabs.prefabMiniSquadBuffCard;
		for (int i = 0; i < squadMembers.Length; i++)
		{
			MetaCard member = squadMembers[i];
			bool gold = i < goldSquares;
			// Example: base HP 1000 with a goldSquadHPBoost of 1.5 gives 1500 for a gold member
			// and 1000 for any other.
			float hp = SquadCardDefinition.GetHP(member) * (gold ? MetaConstsManager.metaConsts.goldSquadHPBoost : 1f);
			float atk = SquadCardDefinition.GetATK(member) * (gold ? MetaConstsManager.metaConsts.goldSquadAttackBoost : 1f);
			totalHP += hp;
			totalATK += atk;
			// Without the prefab, the member still counts toward the totals; only its row is
			// skipped.
			if (prefab == null)
			{
				continue;
			}
			MemberRow row = new MemberRow();
			GameObject goRow = UnityEngine.Object.Instantiate(prefab);
			row.uiElement = goRow.GetComponent<UIElement>();
			uiStackPanelMembers.AddChild(row.uiElement);
			Helper.SetLayer(goRow, gameObject.layer, true);
			goRow.transform.localScale = Vector3.one;
			row.miniCard.Bind(Helper.FindInChildren(goRow, "UI Small Squad Card"), false);
			row.miniCard.SetSizeFromHeight(miniCardHeight);
			row.miniCard.Populate(member, true, true, true);
			Helper.FindInChildren<UITextBlock>(goRow, "TextBlock: HP").Text = MenuMode_Helpers.FormatNumber(hp);
			Helper.FindInChildren<UITextBlock>(goRow, "TextBlock: ATK").Text = MenuMode_Helpers.FormatNumber(atk);
			UIElement goldMark = Helper.FindInChildren<UIElement>(goRow, "Image: Gold");
			if (goldMark != null)
			{
				goldMark.Visibility = gold ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
			}
			rows.Add(row);
		}
		// The totals are set after the loop, so they include members whose rows were skipped.
		uiTextBlockTotalHP.Text = MenuMode_Helpers.FormatNumber(totalHP);
		uiTextBlockTotalATK.Text = MenuMode_Helpers.FormatNumber(totalATK);
		buttonClose.InstallEventHandlers();
		ShowDialog(true, true, true);
		uiDialogRoot.ForceUpdate();
	}

	private void ClearRows()
	{
		foreach (MemberRow row in rows)
		{
			row.miniCard.CleanUp();
			uiStackPanelMembers.DestroyChild(row.uiElement);
		}
		rows.Clear();
	}

	private void DismissDialog()
	{
		if (!IsDialogShown())
		{
			return;
		}
		// Rows are destroyed on dismissal, so a hidden dialog keeps no instantiated rows.
		ClearRows();
		buttonClose.RemoveEventHandlers();
		ShowDialog(false, true, true);
	}

	private void OnClickClose(UIControl uiControl)
	{
		DismissDialog();
	}

	public override void OnAndroidBackButton()
	{
		DismissDialog();
	}
}
