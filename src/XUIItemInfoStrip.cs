/*
 * Shows one card's stats strip in a menu. Bind must run first: it finds the child UI elements
 * under a parent object by name and wires the level-up, finish-now and max-level buttons. Populate
 * then fills the HP, ATK and level bars, skill texts, promotion countdown and level-up button from
 * the virtual GetStats and GetTexts. Update, run each frame, ticks the countdown and drops the
 * stat-change suffixes after their timers. Between Populate calls the strip keeps the last HP and
 * ATK as baselines for showing deltas, and keeps the card and pending medals so Refresh can repeat
 * the last Populate.
 */
using System;
using ZALVATIA;
using UnityEngine;

public class XUIItemInfoStrip
{
	static private readonly string progressTemplateValue = "<VALUE>";
	/// <summary>
	/// Populate replaces SUFFIX with the signed stat change, so the bar reads the value followed
	/// by, say, "+30" in the suffix colour.
	/// </summary>
	static private readonly string progressTemplateValueSuffix = "<VALUE> <#C0F13E><SUFFIX></>";

	/// <summary>
	/// Prepended to every skill description in Populate, so that text starts with its own colour
	/// tag.
	/// </summary>
	static private readonly string skillDescTextPrefix = "<#1E1E1E>";

	protected GameObject                goParent		= null;
	protected Action            onFinishedPromotion = null;
	protected MetaCard          card                = null;
	/// <summary>
	/// Subtracted from the profile's commodity count when the medal total is shown, and kept so
	/// Refresh can reuse it.
	/// </summary>
	protected int               pendingMedals       = 0;
	protected XUIMiniSquadCard  miniCard            = new XUIMiniSquadCard();
	protected XUIProgressBar    progressLevel       = null;
	protected XUIProgressBar    progressHP          = new XUIProgressBar();
	/// <summary>
	/// A value of -1 means no baseline, so the next Populate shows no HP delta.
	/// </summary>
	protected int               prevHP              = 0;
	/// <summary>
	/// Seconds left before the HP delta suffix is removed; Populate sets 3 or 0 and Update counts
	/// it down.
	/// </summary>
	protected float             flashHPTimer        = 0f;
	protected XUIProgressBar    progressATK         = new XUIProgressBar();
	protected float             prevATK             = 0f;
	protected float             flashATKTimer       = 0f;
	protected UIImage           uiImageHP           = null;
	protected UIImage           uiImageATK          = null;
	protected UITextBlock       uiTextBlockSkillHeader      = null;
	protected UITextBlock       uiTextBlockMedals      = null;
	protected UITextBlock       uiTextBlockSkillDesc		= null;
	protected UIImage           uiImageMedals       = null;
	protected UIElement			uiElementMedals		= null;
	protected UIElement         uiElementPromoting  = null;
	protected UITextBlock       uiTextBlockPromotingTime = null;
	protected bool				promoting			= false;
	protected UIElement			levelUpElement		= null;
	protected XUIPurchaseButton buttonLevelUp		= new XUIPurchaseButton();
	protected XUIPurchaseButton buttonFinishNow		= new XUIPurchaseButton();
	protected XUIButton			buttonMaxLevel		= new XUIButton();
	/// <summary>
	/// Cost string from GetStats: empty means no further rank, a "&lt;PROMOTE&gt;" prefix selects
	/// the promotion layout, anything else is a normal level-up price.
	/// </summary>
	protected string            levelUpCost         = null;
	protected bool              showHP              = true;

	public int maxLevel = 0;

	/// <summary>
	/// Calls Awake on every PrefabLink, including inactive ones, before any lookup by name. The
	/// level bar is optional: if its link or bar is missing, progressLevel stays null and Populate
	/// skips it.
	/// </summary>
	public void Bind(GameObject goParent, Action<UIControl> onClickLevelUp, Action<UIControl> onClickFinishNow, Action onFinishedPromotion, Action<UIControl> onMaxLevel, bool showHP = true)
	{
		this.goParent           = goParent;
		this.onFinishedPromotion= onFinishedPromotion;
		this.showHP             = showHP;

		PrefabLink[] links = goParent.GetComponentsInChildren<PrefabLink>(true);
		foreach (PrefabLink link in links)
			link.Awake();

		miniCard.Bind(Helper.FindInChildren(goParent, "UI Small Squad Card"), true);

		progressHP.Bind(Helper.FindInChildren<UIElement>(Helper.FindInChildren(goParent, "Link: Progress: HP"), "UI Progress Bar"), progressTemplateValue);
		progressATK.Bind(Helper.FindInChildren<UIElement>(Helper.FindInChildren(goParent, "Link: Progress: ATK"), "UI Progress Bar"), progressTemplateValue);
		GameObject linkProgressLevel = Helper.FindInChildren(goParent, "Link: Progress: Level");
		if (linkProgressLevel != null)
		{
			UIElement progressLevelElement = Helper.FindInChildren<UIElement>(linkProgressLevel, "UI Progress Bar");
			if (progressLevelElement != null)
			{
				progressLevel = new XUIProgressBar();
				progressLevel.Bind(progressLevelElement, TextManager.Msg("ITEMINFOSTRIP_LevelProgress_Text"));
			}
		}

		uiImageHP	= Helper.FindInChildren<UIImage>(goParent, "Image: HP");
		uiImageATK	= Helper.FindInChildren<UIImage>(goParent, "Image: ATK");

		uiTextBlockSkillHeader		= Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Skill Header");
		uiTextBlockSkillDesc		= Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Skill Description");
		uiTextBlockSkillDesc.FontColour = Color.white;

		uiTextBlockMedals			= Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Medals");
		uiImageMedals		= Helper.FindInChildren<UIImage>(goParent, "Image: Medals");
		uiElementMedals		= Helper.FindInChildren<UIElement>(goParent, "Border: Medals");

		buttonLevelUp.Bind(Helper.FindInChildren<UIButton>(Helper.FindInChildren(goParent, "Link: Button: Level Up"), "UI Purchase Button"), onClickLevelUp);
		uiElementPromoting		= Helper.FindInChildren<UIElement>(goParent, "Border: Promoting");
		uiTextBlockPromotingTime= Helper.FindInChildren<UITextBlock>(uiElementPromoting, "TextBlock: Time");
		buttonFinishNow.Bind(Helper.FindInChildren<UIButton>(Helper.FindInChildren<UIElement>(uiElementPromoting, "Link: Button: Finish Now"), "UI Purchase Button"), onClickFinishNow);

		// Same object as the level-up button link; ShowMaxLevel and ShowMedals move it between
		// grid rows.
		levelUpElement = Helper.FindInChildren<UIElement>(goParent, "Link: Button: Level Up");

		buttonMaxLevel.Bind(Helper.FindInChildren<UIButton>(goParent, "UIButton: MaxLevel"), onMaxLevel);
	}

	/// <summary>
	/// Unless the previous mode is 16, both baselines are cleared, so the first Populate after
	/// entering shows no deltas.
	/// </summary>
	public void OnBegin(MenuController menuController, int prevMode)
	{
		if (prevMode != 16)
		{
			prevATK = -1f;
			prevHP = -1;
		}
	}

	/// <summary>
	/// Clears both baselines on demand, so the next Populate shows plain values with no delta
	/// suffix.
	/// </summary>
	public void ClearDifferenceFlash()
	{
		prevATK = -1f;
		prevHP = -1;
	}

	public void CleanUp()
	{
		miniCard.CleanUp();
		buttonLevelUp.GetButton().RestoreToOriginal();
		buttonFinishNow.GetButton().RestoreToOriginal();
	}

	public void AddButtonHandlers()
	{
		buttonLevelUp.AddButtonHandlers();
		buttonFinishNow.AddButtonHandlers();
	}

	public void RemoveButtonHandlers()
	{
		buttonLevelUp.RemoveButtonHandlers();
		buttonFinishNow.RemoveButtonHandlers();
	}

	public UIButton GetButtonLevelUp()
	{
		return buttonLevelUp.GetButton().GetUIButton();
	}

	public XUIPurchaseButton GetPurchaseButtonLevelUp()
	{
		return buttonLevelUp;
	}

	public UIButton GetButtonFinish()
	{
		return buttonFinishNow.GetButton().GetUIButton();
	}

	/// <summary>
	/// Also reprices the finish-now button from the remaining time as "commodityGem:N", so each
	/// countdown refresh updates the gem cost.
	/// </summary>
	protected string FormatTimeSpan(TimeSpan ts)
	{
		string timsString = string.Format("commodityGem:{0}", MetaConstsManager.TimeToHard(ts));
		buttonFinishNow.PopulateForCommodity(timsString, TextManager.Msg("ITEMINFOSTRIP_Promoting_FinishNow"));

		return MenuMode_Helpers.FormatTime(ts);
	}

	/// <summary>
	/// The base returns empty texts; derived classes can supply a header and description based on
	/// the current ATK.
	/// </summary>
	public virtual void GetTexts(float currentATK, out string textHeader, out string textDescription)
	{
		textHeader = string.Empty;
		textDescription = string.Empty;
	}

	/// <summary>
	/// The base returns zeros, Undefined and an empty cost; with an empty cost Populate shows the
	/// max-rank state.
	/// </summary>
	public virtual void GetStats(out int currentHP, out int maxHP, out float currentATK, out float maxATK, out int currentLevel, out int maxLevel, out DamageHandlerBase.DamageElement attackType, out string levelUpCost)
	{
		currentHP = 0;
		maxHP = 0;
		currentATK = 0f;
		maxATK = 0f;
		currentLevel = 0;
		maxLevel = 0;
		attackType = DamageHandlerBase.DamageElement.Undefined;
		levelUpCost = string.Empty;
	}

	/// <summary>
	/// Repeats the last Populate with deltas on. It needs an earlier Populate, because card.FID is
	/// read before any null check.
	/// </summary>
	public void Refresh()
	{
		Populate(card, pendingMedals, true);
	}

	/// <summary>
	/// Returns early when FID is null and leaves all state unchanged. The force values can only
	/// raise a bar's maximum: maxhp 500 with forceMaxHP 800 gives 800, and the default -1 loses to
	/// any maximum of zero or more.
	/// </summary>
	public void Populate(MetaCard card, int pendingMedals = 0, bool showDeltas = true, int forceMaxHP = -1, float forceMaxATK = -1f)
	{
		string fID = card.FID;
		if (fID == null)
			return;

		this.card = card;
		this.pendingMedals = pendingMedals;

		GetStats(out int hp, out int maxhp, out float atk, out float maxatk, out int currentLevel, out int maxLevel, out DamageHandlerBase.DamageElement attackType, out levelUpCost);

		maxatk = Mathf.Max(maxatk, forceMaxATK);
		maxhp = Mathf.Max(maxhp, forceMaxHP);

		GetTexts(atk, out string textHeader, out string textDescription);

		if (showHP)
		{
			// A delta needs a baseline, a changed value and showDeltas. For example, prevHP 120
			// and hp 150 gives "+30". Going from 150 to 120 passes -30 and adds no "+".
			if (prevHP >= 0 && hp != prevHP && showDeltas)
			{
				string suffix;
				if (hp > prevHP)
					suffix = "+" + MenuMode_Helpers.FormatNumber(hp - prevHP);
				else
					suffix = MenuMode_Helpers.FormatNumber(hp - prevHP);

				flashHPTimer = 3f;
				progressHP.SetTextTemplate(progressTemplateValueSuffix.Replace("<SUFFIX>", suffix));
			}
			else
			{
				flashHPTimer = 0f;
				progressHP.SetTextTemplate(progressTemplateValue);
			}
			// The baseline is updated even when no delta is shown, so the next call compares
			// against this value.
			prevHP = hp;

			uiImageHP.Visibility = UIElement.VisibilityType.Visible;
			progressHP.SetVisibility(UIElement.VisibilityType.Visible);
			progressHP.SetRange(0f, maxhp);
			progressHP.SetValue(hp);
			progressHP.Update();
		}
		else
		{
			// HP is hidden and prevHP is left as it was when showHP is false.
			uiImageHP.Visibility = UIElement.VisibilityType.Hidden;
			progressHP.SetVisibility(UIElement.VisibilityType.Hidden);
		}

		// Same rule as HP, but floats are compared exactly, so any tiny change counts as a delta.
		if (prevATK >= 0f && atk != prevATK && showDeltas)
		{
			string suffix;
			if (atk > prevATK)
				suffix = "+" + MenuMode_Helpers.FormatNumber(atk - prevATK);
			else
				suffix = MenuMode_Helpers.FormatNumber(atk - prevATK);
			flashATKTimer = 3f;
			progressATK.SetTextTemplate(progressTemplateValueSuffix.Replace("<SUFFIX>", suffix));
		}
		else
		{
			flashATKTimer = 0f;
			progressATK.SetTextTemplate(progressTemplateValue);
		}
		prevATK = atk;

		progressATK.SetRange(0f, maxatk);
		progressATK.SetValue(atk);
		progressATK.Update();

		// A nonzero time means a promotion is running; promoting lets Update keep the countdown
		// and detect when it ends.
		TimeSpan ts = this.card.TimeTillUpgrade();
		if (ts != TimeSpan.Zero)
		{
			uiElementPromoting.Visibility = UIElement.VisibilityType.Visible;
			uiElementPromoting.gameObject.SetActive(true);
			uiTextBlockPromotingTime.Text = FormatTimeSpan(ts);
			this.promoting = true;
		}
		else
		{
			// Only the Visibility is set here; the object is not deactivated, so the visible
			// branch reactivates it.
			uiElementPromoting.Visibility = UIElement.VisibilityType.Hidden;
			this.promoting = false;
		}

		if (progressLevel != null)
		{
			progressLevel.SetRange(0f, maxLevel);
			progressLevel.SetValue(currentLevel);
			progressLevel.Update();
			// At max level the bar's text is replaced by the max-level message after Update.
			if (maxLevel == currentLevel)
				progressLevel.SetText(TextManager.Msg("ITEMINFOSTRIP_MaxLevel"));
		}

		miniCard.Populate(this.card, true);

		MenuMode_Helpers.GetDamageSpriteAndColour(attackType, out string damageSprite, out Color damageColour);

		uiImageATK.AtlasSprite = damageSprite;
		progressATK.SetValueBarColour(damageColour);

		uiTextBlockSkillHeader.Text = textHeader;
		uiTextBlockSkillDesc.Text = skillDescTextPrefix + textDescription;

		// Three layouts follow: a normal priced level-up, a promotion with or without a cost, and
		// an empty cost for max rank.
		if (levelUpCost.Length > 0)
		{
			if (!levelUpCost.StartsWith("<PROMOTE>"))
			{
				buttonLevelUp.PopulateForCommodity(levelUpCost, TextManager.Msg("ITEMINFOSTRIP_LevelUp_ButtonText"));
				buttonLevelUp.SetDisplayOnly(false);
			
				// The commodity id is read back from the button and used as both the medal sprite
				// and the profile lookup. For example, 40 held and 15 pending shows 25.
				string medalID = buttonLevelUp.GetCommodityText();
				uiImageMedals.AtlasSprite = medalID;
				int medals = MonoSingletonAuto<ProfileManager>.Instance.Commodity(medalID);
				if (pendingMedals != 0)
					medals -= pendingMedals;
				uiTextBlockMedals.Text = MenuMode_Helpers.FormatNumber(medals);
			}
			else
			{
				// The text after the prefix is either empty, giving a plain promote button, or a
				// commodity cost. In that case the button is display-only and the sprite and count
				// use the text before the first colon.
				string promo = levelUpCost.Substring("<PROMOTE>".Length);
				if (string.IsNullOrEmpty(promo))
				{
					buttonLevelUp.PopulateForText(TextManager.Msg("ITEMINFOSTRIP_LevelPromote_ButtonText"), null);
					uiTextBlockMedals.Text = string.Empty;
					uiImageMedals.AtlasSprite = string.Empty;
				}
				else
				{
					buttonLevelUp.PopulateForCommodity(promo, TextManager.Msg("ITEMINFOSTRIP_LevelPromote_ButtonText"));
					buttonLevelUp.SetDisplayOnly(true);

					string[] split = promo.Split(':');
					uiImageMedals.AtlasSprite = split[0];
					int medals = MonoSingletonAuto<ProfileManager>.Instance.Commodity(split[0]);
					uiTextBlockMedals.Text = MenuMode_Helpers.FormatNumber(medals);
				}
			}

			// The button is enabled in both priced layouts, including the display-only promotion.
			buttonLevelUp.EnableButton(true);
		}
		else
		{
			// An empty cost disables the button, shows the max-rank text and clears the medal
			// count and sprite.
			buttonLevelUp.EnableButton(false);
			buttonLevelUp.PopulateForText(TextManager.Msg("ITEMINFOSTRIP_MaxRank"), null);
			uiTextBlockMedals.Text = string.Empty;
			uiImageMedals.AtlasSprite = null;
		}
	}

	public string GetLevelUpCost()
	{
		return levelUpCost;
	}

	/// <summary>
	/// ShowMedals also sets levelUpElement.Row, so whichever of the two runs last decides the row.
	/// </summary>
	public void ShowMaxLevel(bool maxLevel)
	{
		if (maxLevel)
		{
			buttonMaxLevel.SetVisibility(UIElement.VisibilityType.Visible);
			levelUpElement.Row = 0;
		}
		else
		{
			buttonMaxLevel.SetVisibility(UIElement.VisibilityType.Hidden);
			levelUpElement.Row = 1;
		}
	}

	/// <summary>
	/// When hidden, the medals border is collapsed and the level-up button spans both rows from row
	/// 0.
	/// </summary>
	public void ShowMedals(bool show = true)
	{
		if (show)
		{
			levelUpElement.Row = 1;
			levelUpElement.RowSpan = 1;
			uiElementMedals.Visibility = UIElement.VisibilityType.Visible;
		}
		else
		{
			levelUpElement.Row = 0;
			levelUpElement.RowSpan = 2;
			uiElementMedals.Visibility = UIElement.VisibilityType.Collapsed;
		}
	}

	/// <summary>
	/// Does nothing before the first Populate. When the countdown reaches zero, promoting is
	/// cleared first, so onFinishedPromotion fires once.
	/// </summary>
	public void Update()
	{
		if (card == null)
			return;

		if (promoting)
		{
			TimeSpan ts = card.TimeTillUpgrade();
			if (ts != TimeSpan.Zero)
			{
				uiTextBlockPromotingTime.Text = FormatTimeSpan(ts);
			}
			else
			{
				promoting = false;

				if (onFinishedPromotion != null)
					onFinishedPromotion();
			}
		}

		// A timer of 0 still takes one pass: it goes negative and resets the template once, after
		// which the check fails until Populate sets it again.
		if (flashHPTimer >= 0f)
		{
			flashHPTimer -= Time.deltaTime;
			if (flashHPTimer < 0f)
			{
				progressHP.SetTextTemplate(progressTemplateValue);
				progressHP.Update();
			}
		}
		if (flashATKTimer >= 0f)
		{
			flashATKTimer -= Time.deltaTime;
			if (flashATKTimer < 0f)
			{
				progressATK.SetTextTemplate(progressTemplateValue);
				progressATK.Update();
			}
		}
	}
}
