using System;
using System.Collections.Generic;
using ZALVATIA;
using UnityEngine;

/// <summary>
/// Gives a UIButton the look and behaviour of the game's buttons (see XUIButton): it skins the
/// button's image, text and borders as pressed, released, selected or disabled, the way its
/// StateType says, plays the click sound and calls the click handler on release and the hold
/// handler on press. The pressed look can start late and end late (the state delays). What the
/// button looked like when bound is kept, so RestoreToOriginal can put it back.
/// </summary>
public sealed class XUIButtonHelper : MonoBehaviour
{
	private static readonly Vector2 scaleWhenPressed = new Vector2(0.9f, 0.9f);
	private static readonly Vector2 borderScaleWhenPressed = new Vector2(0.95f, 0.95f);
	private static readonly float brightnessWhenPressed = 0.7f;
	private static readonly float brightnessWhenSelected = 1.2f;
	private static readonly Color colourDisabled = new Color32(90, 90, 90, 160);

	private UIButton uiButton;
	private XUIButton.StateType stateType = XUIButton.StateType.AnimateGraphics;
	private UIImage uiImage;
	private UITextBlock uiTextBlock;
	private UISystemText uiSystemText;
	private List<UIBorder> uiBorders = new List<UIBorder>();

	// The look when bound (or as last set through this helper), which each skin starts from.
	private Vector2 originalScale = Vector2.one;
	private Color originalImageColour = Color.white;
	private UIAtlas originalImageAtlas;
	private string originalImageSprite = string.Empty;
	private string originalText = string.Empty;
	private Color originalTextColour = Color.white;
	private List<Color> originalBorderColours = new List<Color>();
	private List<string> originalBorderSprites = new List<string>();
	private List<Vector2> originalBorderScales = new List<Vector2>();

	private Action<UIControl> onClick;
	private Action<UIControl> onHold;
	private XUIButton.SFX clickSFX = XUIButton.SFX.Select;
	private bool isEnabled = true;
	private bool isSelected;
	private bool isPressed;
	private float pressedStateDelay;
	private float releasedStateDelay;
	// Counts down to the pressed look (after a press) or back to the released look (after a release).
	private float pressedSkinTimer = -1f;
	private float releasedSkinTimer = -1f;
	private bool showingPressed;

	public void Bind(UIButton uiButton, XUIButton.StateType stateType, bool hasMultipleBorders)
	{
		this.uiButton = uiButton;
		this.stateType = stateType;
		uiImage = FindPart<UIImage>("Image");
		uiTextBlock = FindPart<UITextBlock>("TextBlock");
		uiSystemText = FindPart<UISystemText>("SystemText");
		uiBorders.Clear();
		foreach (UIBorder border in uiButton.GetComponentsInChildren<UIBorder>(true))
		{
			uiBorders.Add(border);
			if (!hasMultipleBorders)
			{
				break;
			}
		}
		CaptureOriginal();
	}

	/// <summary>
	/// The part of the button named name, or else the first of its type below the button.
	/// </summary>
	private T FindPart<T>(string name) where T : Component
	{
		T part = Helper.FindInChildren<T>(uiButton.gameObject, name);
		if (part == null)
		{
			part = uiButton.GetComponentInChildren<T>(true);
		}
		return part;
	}

	private void CaptureOriginal()
	{
		originalScale = uiButton.Scale;
		if (uiImage != null)
		{
			originalImageColour = uiImage.VertexColour;
			originalImageAtlas = uiImage.Atlas;
			originalImageSprite = uiImage.AtlasSprite;
		}
		if (uiTextBlock != null)
		{
			originalText = uiTextBlock.Text;
			originalTextColour = uiTextBlock.FontColour;
		}
		else if (uiSystemText != null)
		{
			originalText = uiSystemText.Text;
			originalTextColour = uiSystemText.FontColour;
		}
		originalBorderColours.Clear();
		originalBorderSprites.Clear();
		originalBorderScales.Clear();
		foreach (UIBorder border in uiBorders)
		{
			originalBorderColours.Add(border.VertexColour);
			originalBorderSprites.Add(border.AtlasSprite);
			originalBorderScales.Add(border.Scale);
		}
	}

	/// <summary>
	/// Puts back the look the button had when bound and drops its states; the handlers stay.
	/// </summary>
	public void RestoreToOriginal()
	{
		if (uiButton == null)
		{
			return;
		}
		isEnabled = true;
		isSelected = false;
		isPressed = false;
		pressedSkinTimer = -1f;
		releasedSkinTimer = -1f;
		if (uiImage != null)
		{
			uiImage.Atlas = originalImageAtlas;
			uiImage.AtlasSprite = originalImageSprite;
		}
		if (uiTextBlock != null)
		{
			uiTextBlock.Text = originalText;
		}
		else if (uiSystemText != null)
		{
			uiSystemText.Text = originalText;
		}
		for (int i = 0; i < uiBorders.Count; i++)
		{
			uiBorders[i].AtlasSprite = originalBorderSprites[i];
		}
		Skin(false);
	}

	public void SetEventHandler(Action<UIControl> onClick)
	{
		this.onClick = onClick;
	}

	public void SetHoldEventHandler(Action<UIControl> onHold)
	{
		this.onHold = onHold;
	}

	/// <summary>
	/// Hooks this helper to the button's press, release and leave, in place of every handler the
	/// button had.
	/// </summary>
	public void InstallEventHandlers()
	{
		if (uiButton == null)
		{
			return;
		}
		uiButton.ResetAllEvents();
		uiButton.onClickEvent += OnPress;
		uiButton.onReleaseEvent += OnRelease;
		uiButton.onLeaveEvent += OnLeave;
	}

	public void SetPressedStateDelay(float delayInSeconds)
	{
		pressedStateDelay = Mathf.Max(0f, delayInSeconds);
	}

	public void SetReleasedStateDelay(float delayInSeconds)
	{
		releasedStateDelay = Mathf.Max(0f, delayInSeconds);
	}

	public void SetClickSFX(XUIButton.SFX sfx)
	{
		clickSFX = sfx;
	}

	public void SetText(string text)
	{
		if (uiTextBlock != null)
		{
			uiTextBlock.Text = text;
		}
		else if (uiSystemText != null)
		{
			uiSystemText.Text = text;
		}
	}

	public void SetManagedText(string managedText)
	{
		if (uiTextBlock != null)
		{
			uiTextBlock.TextManagerMessage = managedText;
		}
		else if (uiSystemText != null)
		{
			uiSystemText.TextManagerMessage = managedText;
		}
	}

	public void SetTextHorizontalAlignment(UIElement.HorizontalAlignmentType type)
	{
		UIElement text = TextElement();
		if (text != null)
		{
			text.HorizontalAlignment = type;
		}
	}

	public void SetTextVerticalAlignment(UIElement.VerticalAlignmentType type)
	{
		UIElement text = TextElement();
		if (text != null)
		{
			text.VerticalAlignment = type;
		}
	}

	private UIElement TextElement()
	{
		if (uiTextBlock != null)
		{
			return uiTextBlock;
		}
		return uiSystemText;
	}

	public void SetTextColour(Color colour)
	{
		originalTextColour = colour;
		Skin(showingPressed);
	}

	public void SetImageColour(Color colour)
	{
		originalImageColour = colour;
		Skin(showingPressed);
	}

	/// <summary>
	/// Takes the image's present colour as its own, after it was changed on the image directly.
	/// </summary>
	public void RefreshImageColour()
	{
		if (uiImage != null)
		{
			originalImageColour = uiImage.VertexColour;
			Skin(showingPressed);
		}
	}

	public void SetImageAtlasSprite(string sprite)
	{
		if (uiImage != null)
		{
			uiImage.AtlasSprite = sprite;
		}
	}

	public void SetImageAtlasSprite(UIAtlas atlas, string sprite)
	{
		if (uiImage != null)
		{
			uiImage.Atlas = atlas;
			uiImage.AtlasSprite = sprite;
		}
	}

	public void SetBorderColour(Color colour)
	{
		for (int i = 0; i < uiBorders.Count; i++)
		{
			originalBorderColours[i] = colour;
		}
		Skin(showingPressed);
	}

	public void SetBorderSprite(string atlasSprite)
	{
		foreach (UIBorder border in uiBorders)
		{
			border.AtlasSprite = atlasSprite;
		}
	}

	public void EnableButton(bool enableButton)
	{
		if (enableButton)
		{
			EnableButton();
		}
		else
		{
			DisableButton();
		}
	}

	public void EnableButton()
	{
		if (!isEnabled)
		{
			isEnabled = true;
			Skin(false);
		}
	}

	/// <summary>
	/// A disabled button shows greyed and ignores presses; it still catches them, so nothing
	/// behind it gets them.
	/// </summary>
	public void DisableButton()
	{
		if (isEnabled)
		{
			isEnabled = false;
			isPressed = false;
			pressedSkinTimer = -1f;
			releasedSkinTimer = -1f;
			Skin(false);
		}
	}

	public bool IsEnabled()
	{
		return isEnabled;
	}

	public void SelectButton(bool selected)
	{
		if (isSelected != selected)
		{
			isSelected = selected;
			Skin(showingPressed);
		}
	}

	public UIImage GetImage()
	{
		return uiImage;
	}

	public UITextBlock GetUITextBlock()
	{
		return uiTextBlock;
	}

	public UISystemText GetUISystemText()
	{
		return uiSystemText;
	}

	private void OnPress(UIControl uiControl)
	{
		if (!isEnabled)
		{
			return;
		}
		isPressed = true;
		releasedSkinTimer = -1f;
		if (pressedStateDelay > 0f)
		{
			pressedSkinTimer = pressedStateDelay;
		}
		else
		{
			Skin(true);
		}
		if (onHold != null)
		{
			onHold(uiControl);
		}
	}

	private void OnRelease(UIControl uiControl)
	{
		if (!isEnabled)
		{
			return;
		}
		bool wasPressed = isPressed;
		EndPress();
		if (!wasPressed)
		{
			return;
		}
		switch (clickSFX)
		{
			case XUIButton.SFX.Select:
				Fabric.EventManager.Instance.PostEvent("Hud/Select");
				break;
			case XUIButton.SFX.Spend:
				Fabric.EventManager.Instance.PostEvent("Hud/Spend_Gems");
				break;
			case XUIButton.SFX.InsufficientFunds:
				Fabric.EventManager.Instance.PostEvent("Hud/InsufficientFunds");
				break;
		}
		if (onClick != null)
		{
			onClick(uiControl);
		}
	}

	private void OnLeave(UIControl uiControl)
	{
		if (!isEnabled)
		{
			return;
		}
		EndPress();
	}

	/// <summary>
	/// The press is over: the released look comes back now, or after the released state delay.
	/// </summary>
	private void EndPress()
	{
		isPressed = false;
		pressedSkinTimer = -1f;
		if (releasedStateDelay > 0f && showingPressed)
		{
			releasedSkinTimer = releasedStateDelay;
		}
		else
		{
			Skin(false);
		}
	}

	private void Update()
	{
		if (pressedSkinTimer >= 0f)
		{
			pressedSkinTimer -= Time.deltaTime;
			if (pressedSkinTimer < 0f && isPressed)
			{
				Skin(true);
			}
		}
		if (releasedSkinTimer >= 0f)
		{
			releasedSkinTimer -= Time.deltaTime;
			if (releasedSkinTimer < 0f)
			{
				Skin(false);
			}
		}
	}

	private void OnDisable()
	{
		// A button hidden while held would otherwise keep its pressed look.
		if (uiButton != null && (isPressed || showingPressed))
		{
			isPressed = false;
			pressedSkinTimer = -1f;
			releasedSkinTimer = -1f;
			Skin(false);
		}
	}

	private static Color Brightness(Color colour, float factor)
	{
		return new Color(Mathf.Clamp01(colour.r * factor), Mathf.Clamp01(colour.g * factor), Mathf.Clamp01(colour.b * factor), colour.a);
	}

	/// <summary>
	/// Applies the look for the present state: disabled, else pressed or released, brightened
	/// when selected. Which parts change follows the StateType.
	/// </summary>
	private void Skin(bool pressed)
	{
		if (uiButton == null)
		{
			return;
		}
		showingPressed = pressed && isEnabled;
		float brightness = showingPressed ? brightnessWhenPressed : (isSelected ? brightnessWhenSelected : 1f);
		bool animateImage = stateType == XUIButton.StateType.AnimateGraphics || stateType == XUIButton.StateType.AnimateImageBrightness || stateType == XUIButton.StateType.AnimateImageBrightnessAndScale;
		bool animateBorders = stateType == XUIButton.StateType.AnimateBorderColours || stateType == XUIButton.StateType.AnimateBorderColoursNotSize;
		bool scaleButton = stateType == XUIButton.StateType.AnimateImageBrightnessAndScale || stateType == XUIButton.StateType.AnimateSize || stateType == XUIButton.StateType.AnimateGraphics;

		if (uiImage != null)
		{
			uiImage.VertexColour = !isEnabled ? colourDisabled * originalImageColour : (animateImage ? Brightness(originalImageColour, brightness) : originalImageColour);
		}
		Color textColour = !isEnabled ? colourDisabled * originalTextColour : originalTextColour;
		if (uiTextBlock != null)
		{
			uiTextBlock.FontColour = textColour;
		}
		else if (uiSystemText != null)
		{
			uiSystemText.FontColour = textColour;
		}
		for (int i = 0; i < uiBorders.Count; i++)
		{
			UIBorder border = uiBorders[i];
			border.VertexColour = !isEnabled ? colourDisabled * originalBorderColours[i] : (animateBorders ? Brightness(originalBorderColours[i], brightness) : originalBorderColours[i]);
			if (stateType == XUIButton.StateType.AnimateBorderColours)
			{
				Vector2 scale = originalBorderScales[i];
				border.Scale = showingPressed ? new Vector2(scale.x * borderScaleWhenPressed.x, scale.y * borderScaleWhenPressed.y) : scale;
			}
		}
		if (scaleButton)
		{
			uiButton.Scale = showingPressed ? new Vector2(originalScale.x * scaleWhenPressed.x, originalScale.y * scaleWhenPressed.y) : originalScale;
		}
	}
}
