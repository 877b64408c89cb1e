using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One skill of a hero or base skill tree: its name, level out of its maximum, what it does now and
/// at the next level, and a button that unlocks it (once the skills it needs are at their levels)
/// or levels it up for its hero point cost; once the server takes it, the skill set counts its points
/// spent again. onClose runs when the dialog closes, so the tree can redraw.
/// </summary>
public sealed class ModalSkillDialog : ModalDialogBase
{
	private UITextBlock uiTextBlockTitle;

	private UITextBlock uiTextBlockLevel;

	private UITextBlock uiTextBlockDescription;

	private UITextBlock uiTextBlockNext;

	private UITextBlock uiTextBlockAlert;

	private XUIPurchaseButton buttonLearn = new XUIPurchaseButton();

	private XUIButton buttonClose = new XUIButton();

	private MenuMode_Attributes.SkillSet skillSet;

	private AttributeLayoutManager.Item item;

	private Action onClose;

	private bool bound;

	public static ModalSkillDialog FetchDialog()
	{
		ModalSkillDialog dialog = ModalDialogBase.FindDialogObject<ModalSkillDialog>("UIRoot:SkillDialog");
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			return dialog;
		}
		return null;
	}

	public void InvokeDialog(MenuMode_Attributes.SkillSet skillSet, AttributeLayoutManager.Item item, Action onClose)
	{
		this.skillSet = skillSet;
		this.item = item;
		this.onClose = onClose;
		gameObject.SetActive(true);
		FindDialogRoot();
		if (!bound)
		{
			bound = true;
			uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Title");
			uiTextBlockLevel = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Level");
			uiTextBlockDescription = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Description");
			uiTextBlockNext = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Next");
			uiTextBlockAlert = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Alert");
			buttonLearn.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Learn"), OnClickLearn);
			buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
		}
		Populate();
		buttonLearn.AddButtonHandlers();
		buttonClose.InstallEventHandlers();
		ShowDialog(true, true, true);
		uiDialogRoot.ForceUpdate();
	}

	/// <summary>
	/// The owned level of a skill: the number after '_' in its card's ID, -1 when not owned.
	/// </summary>
	private static int OwnedLevel(string skillID)
	{
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.cards.Find(x => x.FID.StartsWith(skillID));
		if (card == null)
		{
			return -1;
		}
		string[] parts = card.FID.Split('_');
		int level;
		return (parts.Length > 1 && int.TryParse(parts[1], out level)) ? level : 0;
	}

	/// <summary>
	/// Each create requirement "skill_level" needs that skill owned at that level or above.
	/// </summary>
	private static bool RequirementsMet(AttributeCardDefinition definition)
	{
		if (definition.createRequirement == null)
		{
			return true;
		}
		foreach (string requirement in definition.createRequirement)
		{
			int split = requirement.LastIndexOf('_');
			int level;
			if (split > 0 && int.TryParse(requirement.Substring(split + 1), out level) && OwnedLevel(requirement.Substring(0, split)) < level)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The level-up cost in hero points, as "commodityHero:N", or empty when it has none.
	/// </summary>
	private static string HeroPointCost(AttributeCardDefinition definition)
	{
		if (definition.levelUpCost != null)
		{
			foreach (string cost in definition.levelUpCost)
			{
				if (cost.StartsWith("commodityHero"))
				{
					return cost;
				}
			}
		}
		return string.Empty;
	}

	private void Populate()
	{
		AttributeCardDefinition definition = item.GetCardDef(true);
		MetaCard card = item.GetCard();
		int level = OwnedLevel(item.friendlyID);
		uiTextBlockTitle.Text = definition.CardTitle();
		uiTextBlockLevel.Text = string.Format("{0}/{1}", MenuMode_Helpers.FormatNumber(Mathf.Max(0, level)), MenuMode_Helpers.FormatNumber(item.maxLevel));
		uiTextBlockDescription.Text = definition.CardDesc();
		AttributeCardDefinition next = (card != null && !string.IsNullOrEmpty(definition.levelUpID)) ? MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(definition.levelUpID) : null;
		uiTextBlockNext.Text = (next != null) ? TextManager.Msg("SKILL_NextLevel").Replace("<VALUE>", next.CardDesc()) : string.Empty;
		string alert = string.Empty;
		if (card == null)
		{
			if (RequirementsMet(definition))
			{
				buttonLearn.PopulateForText(TextManager.Msg("SKILL_ButtonText_Unlock"), null);
			}
			else
			{
				alert = TextManager.Msg("SKILL_Alert_Requirements");
			}
		}
		else if (next != null)
		{
			string cost = HeroPointCost(definition);
			if (string.IsNullOrEmpty(cost) || !buttonLearn.PopulateForCommodity(cost, TextManager.Msg("SKILL_ButtonText_Upgrade")))
			{
				buttonLearn.PopulateForText(TextManager.Msg("SKILL_ButtonText_Upgrade"), null);
			}
		}
		else
		{
			alert = TextManager.Msg("SKILL_Alert_MaxLevel");
		}
		uiTextBlockAlert.Text = alert;
		uiTextBlockAlert.Visibility = string.IsNullOrEmpty(alert) ? UIElement.VisibilityType.Collapsed : UIElement.VisibilityType.Visible;
		buttonLearn.SetVisibility(string.IsNullOrEmpty(alert) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
	}

	/// <summary>
	/// An unowned skill is created at its first level; an owned one levels up by one.
	/// </summary>
	private void OnClickLearn(UIControl uiControl)
	{
		MetaCard card = item.GetCard();
		UIHelper.ShowServerWaitDialog();
		ServerDataManager.ServerResponseDel onResponse = delegate(bool error)
		{
			UIHelper.DismissServerWaitDialog();
			if (error)
			{
				ServerErrorHandler.ProcessServerError();
				return;
			}
			skillSet.UpdateForPointsSpent();
			Fabric.EventManager.Instance.PostEvent("Hud/Select");
			if (IsDialogShown())
			{
				Populate();
				uiDialogRoot.ForceUpdate();
			}
		};
		if (card == null)
		{
			MonoSingletonAuto<ProfileManager>.Instance.RequestStartBuilding(item.GetCardDef(true).friendlyID, 0, 0, 0, onResponse);
		}
		else
		{
			MonoSingletonAuto<ProfileManager>.Instance.RequestLevelUp(card.IID, 1, false, onResponse);
		}
	}

	private void DismissDialog()
	{
		if (!IsDialogShown())
		{
			return;
		}
		buttonLearn.RemoveButtonHandlers();
		buttonClose.RemoveEventHandlers();
		ShowDialog(false, true, true);
	}

	protected override void OnShutDown()
	{
		base.OnShutDown();
		Action close = onClose;
		onClose = null;
		if (close != null)
		{
			close();
		}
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
