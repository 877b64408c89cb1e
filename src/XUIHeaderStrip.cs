using UnityEngine;

/// <summary>
/// The strip across the top of a detail screen: a name (in the bitmap font, or in the system font
/// for names players typed), a number, a type line, an image and a prestige badge. The details
/// (type, image, number) can be faded out at once and faded back in over detailFadeDuration.
/// </summary>
public sealed class XUIHeaderStrip
{
	private static readonly float detailFadeDuration = 0.25f;

	private UIElement uiRoot;
	private UITextBlock uiTextBlockName;
	private UISystemText uiSystemTextName;
	private UITextBlock uiTextBlockNumber;
	private UITextBlock uiTextBlockType;
	private UIImage uiImage1;
	private UIImage uiImagePrestige;
	private UITextBlock uiTextBlockPrestige;

	private bool fadingIn;
	private float detailAlpha = 1f;

	public void Bind(UIElement uiRoot)
	{
		this.uiRoot = uiRoot;
		if (this.uiRoot == null)
		{
			return;
		}
		uiTextBlockName = Helper.FindInChildren<UITextBlock>(uiRoot, "TextBlock: Name");
		uiSystemTextName = Helper.FindInChildren<UISystemText>(uiRoot, "SystemText: Name");
		uiTextBlockNumber = Helper.FindInChildren<UITextBlock>(uiRoot, "TextBlock: Number");
		uiTextBlockType = Helper.FindInChildren<UITextBlock>(uiRoot, "TextBlock: Type");
		uiImage1 = Helper.FindInChildren<UIImage>(uiRoot, "Image: 1");
		uiImagePrestige = Helper.FindInChildren<UIImage>(uiRoot, "Image: Prestige");
		uiTextBlockPrestige = Helper.FindInChildren<UITextBlock>(uiRoot, "TextBlock: Prestige");
	}

	/// <summary>
	/// Shows name in the system font when useSystemFont (any characters), else in the bitmap font;
	/// the other name element is collapsed.
	/// </summary>
	public void SetName(string name, bool useSystemFont)
	{
		if (uiTextBlockName != null)
		{
			uiTextBlockName.Text = useSystemFont ? string.Empty : name;
			uiTextBlockName.Visibility = useSystemFont && uiSystemTextName != null ? UIElement.VisibilityType.Collapsed : UIElement.VisibilityType.Visible;
			if (useSystemFont && uiSystemTextName == null)
			{
				uiTextBlockName.Text = name;
			}
		}
		if (uiSystemTextName != null)
		{
			uiSystemTextName.Text = useSystemFont ? name : string.Empty;
			uiSystemTextName.Visibility = useSystemFont ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
		}
	}

	public void ShowNumber(string number)
	{
		if (uiTextBlockNumber != null)
		{
			uiTextBlockNumber.Text = number;
			uiTextBlockNumber.Visibility = UIElement.VisibilityType.Visible;
		}
	}

	public void HideNumber()
	{
		if (uiTextBlockNumber != null)
		{
			uiTextBlockNumber.Visibility = UIElement.VisibilityType.Collapsed;
		}
	}

	public void ShowType(string type)
	{
		if (uiTextBlockType != null)
		{
			uiTextBlockType.Text = type;
			uiTextBlockType.Visibility = UIElement.VisibilityType.Visible;
		}
	}

	public void ShowImage1(UIAtlas atlas, string sprite)
	{
		if (uiImage1 != null)
		{
			uiImage1.Atlas = atlas;
			uiImage1.AtlasSprite = sprite;
			uiImage1.Visibility = UIElement.VisibilityType.Visible;
		}
	}

	public void HideImage1()
	{
		if (uiImage1 != null)
		{
			uiImage1.Visibility = UIElement.VisibilityType.Collapsed;
		}
	}

	/// <summary>
	/// Shows the prestige badge with its level, or hides it for level 0.
	/// </summary>
	public void ShowPrestigeImage(int prestigeLevel)
	{
		UIElement.VisibilityType visibility = prestigeLevel > 0 ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
		if (uiImagePrestige != null)
		{
			uiImagePrestige.Visibility = visibility;
		}
		if (uiTextBlockPrestige != null)
		{
			uiTextBlockPrestige.Text = prestigeLevel > 0 ? prestigeLevel.ToString() : string.Empty;
			uiTextBlockPrestige.Visibility = visibility;
		}
	}

	/// <summary>
	/// Makes the details transparent at once.
	/// </summary>
	public void AlphaOutDetails()
	{
		fadingIn = false;
		SetDetailAlpha(0f);
	}

	/// <summary>
	/// Starts fading the details in (from where they are), or stops the fade.
	/// </summary>
	public void FadeInDetails(bool fadeIn)
	{
		fadingIn = fadeIn;
	}

	/// <summary>
	/// Advances the fade; called each frame by the screen that owns the strip.
	/// </summary>
	public void Update()
	{
		if (fadingIn && detailAlpha < 1f)
		{
			SetDetailAlpha(Mathf.Min(1f, detailAlpha + Time.deltaTime / detailFadeDuration));
		}
	}

	private void SetDetailAlpha(float alpha)
	{
		detailAlpha = alpha;
		if (uiTextBlockType != null)
		{
			uiTextBlockType.FontColour = WithAlpha(uiTextBlockType.FontColour, alpha);
		}
		if (uiTextBlockNumber != null)
		{
			uiTextBlockNumber.FontColour = WithAlpha(uiTextBlockNumber.FontColour, alpha);
		}
		if (uiSystemTextName != null)
		{
			uiSystemTextName.FontColour = WithAlpha(uiSystemTextName.FontColour, alpha);
		}
		if (uiTextBlockName != null)
		{
			uiTextBlockName.FontColour = WithAlpha(uiTextBlockName.FontColour, alpha);
		}
		if (uiImage1 != null)
		{
			uiImage1.VertexColour = WithAlpha(uiImage1.VertexColour, alpha);
		}
	}

	private static Color WithAlpha(Color colour, float alpha)
	{
		return new Color(colour.r, colour.g, colour.b, alpha);
	}
}
