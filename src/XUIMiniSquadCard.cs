using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The small card shown in squads, rewards and lists: the card's icon, its level, rank and attack
/// type for a squad card or its amount for a commodity card, an optional health bar and a text over
/// the picture. As a button it calls the click handler on release and the hold handler on press;
/// it can also show a magnified preview of itself, toggled by a click (when it has no click
/// handler) or held after a long or firm press (a press held pressureHoldTime).
/// </summary>
public sealed class XUIMiniSquadCard
{
	private static readonly float defaultAspect = 0.75f;
	private static readonly float previewScale = 1.5f;
	private static readonly int previewZIndex = 100;
	private static readonly float pressureHoldTime = 0.5f;
	private static readonly Color colourGreyedOut = new Color32(90, 90, 90, 255);

	private GameObject goRoot;
	private UIElement uiRoot;
	private UIButton uiButton;
	private UIImage uiImageCard;
	private UIImage uiImageAttack;
	private UIImage uiImageRank;
	private UITextBlock uiTextBlockRank;
	private UITextBlock uiTextBlockLevel;
	private UITextBlock uiTextBlockValue;
	private UIElement uiElementHP;
	private UIImage uiImageHPBar;
	private UITextBlock uiTextBlockImage;
	private UIElement uiElementOverlay;

	private DamageHandlerBase.DamageElement attackColour = DamageHandlerBase.DamageElement.Undefined;
	private bool greyedOut;
	private float cardImageAlpha = 1f;

	private Action<UIControl> onClick;
	private Action<UIControl> onHold;
	private bool previewOnClick;
	private float previewHoldTime = -1f;
	private bool previewShown;
	private bool previewFromHold;
	private Vector2 restScale = Vector2.one;
	private int restZIndex;

	/// <summary>
	/// Makes a new card from the mini card prefab and binds to it; null when there is no prefab.
	/// </summary>
	public GameObject CreateAndBind(bool isButton = true)
	{
		UIPrefabContainer prefabs = MonoSingleton<MenuController>.Instance.uiPrefabs;
		if (prefabs == null || prefabs.prefabMiniSquadCard == null)
		{
			return null;
		}
		GameObject go = UnityEngine.Object.Instantiate(prefabs.prefabMiniSquadCard);
		Bind(go, isButton);
		return go;
	}

	/// <summary>
	/// Binds to the card below goParent (or goParent itself); as a button its press, release and
	/// leave come here.
	/// </summary>
	public void Bind(GameObject goParent, bool isButton)
	{
		goRoot = goParent;
		if (goRoot == null)
		{
			return;
		}
		uiRoot = goRoot.GetComponent<UIElement>() ?? goRoot.GetComponentInChildren<UIElement>(true);
		uiButton = goRoot.GetComponentInChildren<UIButton>(true);
		uiImageCard = Helper.FindInChildren<UIImage>(goRoot, "Image: Card");
		uiImageAttack = Helper.FindInChildren<UIImage>(goRoot, "Image: Attack");
		uiImageRank = Helper.FindInChildren<UIImage>(goRoot, "Image: Rank");
		uiTextBlockRank = Helper.FindInChildren<UITextBlock>(goRoot, "TextBlock: Rank");
		uiTextBlockLevel = Helper.FindInChildren<UITextBlock>(goRoot, "TextBlock: Level");
		uiTextBlockValue = Helper.FindInChildren<UITextBlock>(goRoot, "TextBlock: Value");
		uiElementHP = Helper.FindInChildren<UIElement>(goRoot, "Grid: HP");
		uiImageHPBar = Helper.FindInChildren<UIImage>(goRoot, "Image: HP Bar");
		uiTextBlockImage = Helper.FindInChildren<UITextBlock>(goRoot, "TextBlock: Image");
		uiElementOverlay = Helper.FindInChildren<UIElement>(goRoot, "Grid: Overlay");
		if (uiRoot != null)
		{
			restScale = uiRoot.Scale;
			restZIndex = uiRoot.ZIndex;
		}
		if (uiButton != null && isButton)
		{
			uiButton.ResetAllEvents();
			uiButton.onClickEvent += OnPress;
			uiButton.onReleaseEvent += OnRelease;
			uiButton.onLeaveEvent += OnLeave;
		}
	}

	/// <summary>
	/// Empties the card and drops its handlers and preview; the objects stay.
	/// </summary>
	public void CleanUp()
	{
		DisableClick();
		onHold = null;
		attackColour = DamageHandlerBase.DamageElement.Undefined;
		ShowStats(false, false, false, false);
		HideImageText();
		SetGreyedOut(false);
		SetCardImageAlpha(1f);
	}

	public UIButton GetButton()
	{
		return uiButton;
	}

	public UIElement GetUIElement()
	{
		return uiRoot;
	}

	public DamageHandlerBase.DamageElement GetAttackColour()
	{
		return attackColour;
	}

	public void SetActive(bool isActive)
	{
		if (goRoot != null)
		{
			goRoot.SetActive(isActive);
		}
	}

	public void SetVisibility(UIElement.VisibilityType visibility)
	{
		if (uiRoot != null)
		{
			uiRoot.Visibility = visibility;
		}
	}

	/// <summary>
	/// Sets the card's height in layout units and its width from its own proportions.
	/// </summary>
	public void SetSizeFromHeight(float height)
	{
		if (uiRoot == null)
		{
			return;
		}
		float aspect = !float.IsNaN(uiRoot.Width) && !float.IsNaN(uiRoot.Height) && uiRoot.Height > 0f ? uiRoot.Width / uiRoot.Height : defaultAspect;
		uiRoot.Height = height;
		uiRoot.Width = height * aspect;
	}

	public void PopulateFromMetaID(MetaID cardIID)
	{
		MetaCard found = MonoSingletonAuto<ProfileManager>.Instance.FindCard(cardIID);
		if (found != null)
		{
			Populate(found, true, true, true);
		}
		else
		{
			PopulateAsMystery();
		}
	}

	/// <summary>
	/// A card by its friendly id ("id" or "id:amount"), as a throwaway card.
	/// </summary>
	public void Populate(string friendlyID, bool showLevel = true, bool showRank = true)
	{
		MetaCard dummy = string.IsNullOrEmpty(friendlyID) ? null : MonoSingletonAuto<CardDefinitionManager>.Instance.DummyCardFromFriendlyID(friendlyID);
		if (dummy != null)
		{
			Populate(dummy, showLevel, showRank, true);
		}
		else
		{
			PopulateAsMystery();
		}
	}

	/// <summary>
	/// A card by its friendly id, showing level and rank in place of the definition's own where
	/// they are above 0.
	/// </summary>
	public void Populate(string friendlyID, int level, int rank)
	{
		Populate(friendlyID, true, true);
		if (level > 0 && uiTextBlockLevel != null)
		{
			uiTextBlockLevel.Text = MenuMode_Helpers.FormatNumber(level);
		}
		if (rank > 0)
		{
			ShowRank(rank);
		}
	}

	public void Populate(MetaCard card, bool showLevel = true, bool showRank = true, bool showAttack = true)
	{
		attackColour = DamageHandlerBase.DamageElement.Undefined;
		HideImageText();
		if (card == null)
		{
			PopulateAsMystery();
			return;
		}
		CardDefinitionManager definitions = MonoSingletonAuto<CardDefinitionManager>.Instance;
		SquadCardDefinition squadDef = definitions.CardDefinition<SquadCardDefinition>(card.FID);
		if (squadDef != null)
		{
			string baseFID;
			string cardIcon;
			int rank;
			int level;
			int hp;
			float atk;
			DamageHandlerBase.DamageElement attackType;
			SquadCardDefinition.GetUIStats(card, out baseFID, out cardIcon, out rank, out level, out hp, out atk, out attackType);
			attackColour = attackType;
			SetCardImage(cardIcon);
			ShowStats(showLevel, showRank, showAttack, false);
			if (uiTextBlockLevel != null)
			{
				uiTextBlockLevel.Text = MenuMode_Helpers.FormatNumber(level);
			}
			if (showRank)
			{
				ShowRank(rank);
			}
			if (uiImageAttack != null)
			{
				string attackSprite;
				Color attackTint;
				MenuMode_Helpers.GetDamageSpriteAndColour(attackType, out attackSprite, out attackTint);
				uiImageAttack.AtlasSprite = attackSprite;
			}
			return;
		}

		// Any other card shows its icon (a commodity's own icon, else its id) and its amount.
		CommodityCardDefinition commodityDef = definitions.CardDefinition<CommodityCardDefinition>(card.FID);
		SetCardImage(commodityDef != null && !string.IsNullOrEmpty(commodityDef.cardIcon) ? commodityDef.cardIcon : card.FID);
		ShowStats(false, false, false, card.Value > 0);
		if (uiTextBlockValue != null)
		{
			uiTextBlockValue.Text = MenuMode_Helpers.FormatNumber(card.Value);
		}
	}

	/// <summary>
	/// An unknown card: no picture or stats, a "?" over the picture.
	/// </summary>
	public void PopulateAsMystery()
	{
		PopulateAsText("?", false);
	}

	/// <summary>
	/// No card: text over the picture, which is shown only when showImage.
	/// </summary>
	public void PopulateAsText(string text, bool showImage)
	{
		attackColour = DamageHandlerBase.DamageElement.Undefined;
		ShowStats(false, false, false, false);
		if (uiImageCard != null)
		{
			uiImageCard.Visibility = showImage ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
		}
		ShowImageText(text);
	}

	private void SetCardImage(string sprite)
	{
		if (uiImageCard != null)
		{
			uiImageCard.AtlasSprite = sprite;
			uiImageCard.Visibility = UIElement.VisibilityType.Visible;
		}
	}

	private void ShowRank(int rank)
	{
		// The top rank shows its badge; the others their number.
		if (uiImageRank != null)
		{
			uiImageRank.Visibility = rank == 6 ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
		}
		if (uiTextBlockRank != null)
		{
			uiTextBlockRank.Text = rank == 6 ? string.Empty : rank.ToString();
			uiTextBlockRank.Visibility = rank == 6 ? UIElement.VisibilityType.Hidden : UIElement.VisibilityType.Visible;
		}
	}

	private void ShowStats(bool level, bool rank, bool attack, bool value)
	{
		SetShown(uiTextBlockLevel, level);
		SetShown(uiTextBlockRank, rank);
		SetShown(uiImageRank, rank);
		SetShown(uiImageAttack, attack);
		SetShown(uiTextBlockValue, value);
		SetShown(uiElementHP, false);
	}

	private static void SetShown(UIElement element, bool shown)
	{
		if (element != null)
		{
			element.Visibility = shown ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
		}
	}

	/// <summary>
	/// Shows the health bar filled to health over healthMax.
	/// </summary>
	public void ShowHP(float health, float healthMax)
	{
		SetShown(uiElementHP, true);
		if (uiImageHPBar != null)
		{
			uiImageHPBar.FillAmount = healthMax > 0f ? health / healthMax : 0f;
		}
	}

	public void ShowImageText(string text)
	{
		if (uiTextBlockImage != null)
		{
			uiTextBlockImage.Text = text;
			uiTextBlockImage.Visibility = UIElement.VisibilityType.Visible;
		}
	}

	public void HideImageText()
	{
		if (uiTextBlockImage != null)
		{
			uiTextBlockImage.Visibility = UIElement.VisibilityType.Hidden;
		}
	}

	public void HideOverlay()
	{
		SetShown(uiElementOverlay, false);
	}

	public void SetGreyedOut(bool greyed)
	{
		greyedOut = greyed;
		ApplyImageColour();
	}

	public void SetCardImageAlpha(float alpha)
	{
		cardImageAlpha = alpha;
		ApplyImageColour();
	}

	private void ApplyImageColour()
	{
		if (uiImageCard != null)
		{
			Color colour = greyedOut ? colourGreyedOut : Color.white;
			colour.a = cardImageAlpha;
			uiImageCard.VertexColour = colour;
		}
	}

	/// <summary>
	/// Release over the card calls onClick.
	/// </summary>
	public void EnableClick(Action<UIControl> onClick, bool cancelPreviewOnClick)
	{
		this.onClick = onClick;
		if (cancelPreviewOnClick)
		{
			previewOnClick = false;
		}
	}

	/// <summary>
	/// The card no longer reacts: no click, hold or preview.
	/// </summary>
	public void DisableClick()
	{
		onClick = null;
		previewOnClick = false;
		previewHoldTime = -1f;
		ShowPreview(false);
	}

	/// <summary>
	/// A press on the card calls onHold.
	/// </summary>
	public void EnableHold(Action<UIControl> onHold)
	{
		this.onHold = onHold;
	}

	public void EnabledPreviewOnClick()
	{
		previewOnClick = true;
	}

	/// <summary>
	/// A press held seconds shows the preview until released.
	/// </summary>
	public void EnabledPreviewOnLongClick(float seconds)
	{
		previewHoldTime = previewHoldTime < 0f ? seconds : Mathf.Min(previewHoldTime, seconds);
	}

	/// <summary>
	/// A firm press shows the preview until released; a press held pressureHoldTime counts as firm.
	/// </summary>
	public void EnabledPreviewOnPressureTouch()
	{
		previewHoldTime = previewHoldTime < 0f ? pressureHoldTime : Mathf.Min(previewHoldTime, pressureHoldTime);
	}

	private void OnPress(UIControl uiControl)
	{
		if (previewHoldTime >= 0f && uiButton.isActiveAndEnabled)
		{
			uiButton.StartCoroutine(HoldForPreview(previewHoldTime));
		}
		if (onHold != null)
		{
			onHold(uiControl);
		}
	}

	private IEnumerator HoldForPreview(float seconds)
	{
		float held = 0f;
		while (uiButton != null && uiButton.IsPressed)
		{
			held += Time.deltaTime;
			if (held >= seconds)
			{
				previewFromHold = true;
				ShowPreview(true);
				yield break;
			}
			yield return null;
		}
	}

	private void OnRelease(UIControl uiControl)
	{
		// A release that ends a held preview only closes it.
		if (previewFromHold)
		{
			ShowPreview(false);
			return;
		}
		if (onClick != null)
		{
			onClick(uiControl);
		}
		else if (previewOnClick)
		{
			ShowPreview(!previewShown);
		}
	}

	private void OnLeave(UIControl uiControl)
	{
		if (previewFromHold)
		{
			ShowPreview(false);
		}
	}

	private void ShowPreview(bool show)
	{
		if (!show)
		{
			previewFromHold = false;
		}
		if (uiRoot == null || previewShown == show)
		{
			return;
		}
		if (show)
		{
			restScale = uiRoot.Scale;
			restZIndex = uiRoot.ZIndex;
			uiRoot.Scale = restScale * previewScale;
			uiRoot.ZIndex = restZIndex + previewZIndex;
		}
		else
		{
			uiRoot.Scale = restScale;
			uiRoot.ZIndex = restZIndex;
		}
		previewShown = show;
	}
}
