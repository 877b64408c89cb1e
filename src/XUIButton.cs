/*
 * Wraps a UIButton together with an XUIButtonHelper component on the same GameObject; the helper
 * handles state animation, text, images and click routing. Almost every method forwards to the
 * helper and does nothing, or returns false or null, when no helper is bound. Bind must run,
 * directly or through a constructor, before any other call. The click callback takes effect only
 * after InstallEventHandlers, and RemoveEventHandlers clears every event on the UIButton.
 */
using ZALVATIA;
using System;
using UnityEngine;

public sealed class XUIButton  {

	private UIButton uiButton;
	private XUIButtonHelper helper;

	/// <summary>
	/// Chosen at Bind time, but applied only when a new helper is added; a helper already on the
	/// GameObject keeps the style it was first bound with.
	/// </summary>
	public enum StateType
	{
		Unknown,
		AnimateGraphics,
		AnimateBorderColours,
		AnimateBorderColoursNotSize,
		AnimateImageBrightness,
		AnimateImageBrightnessAndScale, // When you uses scale animation, the pivot point of the button is important. If the pivot point is in the top-left, the button will shrink towards the top-left corner.
		AnimateSize,
	}

	public enum SFX
	{
		None,
		Select,
		Spend,
		InsufficientFunds
	}

	public XUIButton()
	{
	}

	public XUIButton(UIButton uiButton, Action<UIControl> onClick)
	{
		Bind(uiButton, onClick);
	}

	public XUIButton(UIButton uiButton, Action<UIControl> onClick, StateType stateType)
	{
		Bind(uiButton, onClick, stateType);
	}

	public XUIButton(UIButton uiButton, Action<UIControl> onClick, StateType stateType, bool hasMultipleBorders)
	{
		Bind(uiButton, onClick, stateType, hasMultipleBorders);
	}

	/// <summary>
	/// Defaults to AnimateGraphics with a single border.
	/// </summary>
	public void Bind(UIButton uiButton, Action<UIControl> onClick)
	{
		Bind(uiButton, onClick, StateType.AnimateGraphics, false);
	}

	public void Bind(UIButton uiButton, Action<UIControl> onClick, StateType stateType)
	{
		Bind(uiButton, onClick, stateType, false);
	}

	public void Bind(UIButton uiButton, Action<UIControl> onClick, StateType stateType, bool hasMultipleBorders)
	{
		this.uiButton = uiButton;

		// If the XUIButtonHelper has been already setup, but is currently skinned for another button, restore it to normal
		if (helper != null)
		{
			helper.RestoreToOriginal();
			if (helper.gameObject != this.uiButton.gameObject)
			{
				helper = null;
			}
		}
		// Reuses a helper component already on the button, resetting it, or adds and binds a new
		// one.
		if (helper == null)
		{
			XUIButtonHelper xhelper = this.uiButton.gameObject.GetComponent<XUIButtonHelper>();
			if (xhelper != null)
			{
				helper = xhelper;
				helper.RestoreToOriginal();
			}
			else
			{
				helper = this.uiButton.gameObject.AddComponent<XUIButtonHelper>();
				if (helper != null)
				{
					helper.Bind(this.uiButton, stateType, hasMultipleBorders);
				}
			}
		}

		// Runs on every Bind, so rebinding always replaces the click callback.
		SetEventHandler(onClick);
	}

	// Just try to set the xhelper back to a normal state
	public void RestoreToOriginal()
	{
		if (helper != null)
		{
			helper.RestoreToOriginal();
		}
	}

	public void SetEventHandler(Action<UIControl> onClick)
	{
		if (helper != null)
		{
			helper.SetEventHandler(onClick);
		}
	}
	
	public void SetHoldEventHandler(Action<UIControl> onHold)
	{
		if (helper != null)
		{
			helper.SetHoldEventHandler(onHold);
		}
	}

	public void InstallEventHandlers()
	{
		if (helper != null)
		{
			helper.InstallEventHandlers();
		}
	}

	/// <summary>
	/// Works without a helper; Unity's object truth test also skips a button whose object has been
	/// destroyed.
	/// </summary>
	public void RemoveEventHandlers()
	{
		if (uiButton)
		{
			uiButton.ResetAllEvents();
		}
	}

	public void SetPressedStateDelay(float delayInSeconds)
	{
		if (helper != null)
		{
			helper.SetPressedStateDelay(delayInSeconds);
		}
	}

	public void SetReleasedStateDelay(float delayInSeconds)
	{
		if (helper != null)
		{
			helper.SetReleasedStateDelay(delayInSeconds);
		}
	}

	public void SetText(string text)
	{
		if (helper != null)
		{
			helper.SetText(text);
		}
	}
	
	public void SetManagedText(string managedText)
	{
		if (helper != null)
		{
			helper.SetManagedText(managedText);
		}
	}

	public void SetTextHorizontalAlignment(UIElement.HorizontalAlignmentType type)
	{
		if (helper != null)
		{
			helper.SetTextHorizontalAlignment(type);
		}
	}

	public void SetTextVerticalAlignment(UIElement.VerticalAlignmentType type)
	{
		if (helper != null)
		{
			helper.SetTextVerticalAlignment(type);
		}
	}

	public void SetTextColour(Color colour)
	{
		if (helper != null)
		{
			helper.SetTextColour(colour);
		}
	}

	public void SetImageColour(Color c)
	{
		if (helper != null)
		{
			helper.SetImageColour(c);
		}
	}

	/// <summary>
	/// Refreshes the colour of the helper. This is useful if we want to modify the colour straight on the UIButton itself.
	/// </summary>
	public void RefreshImageColour()
	{
		if (helper != null)
		{
			helper.RefreshImageColour();
		}
	}

	public void SetImageAtlasSprite(string sprite)
	{
		if (helper != null)
		{
			helper.SetImageAtlasSprite(sprite);
		}
	}

	public void SetImageAtlasSprite(UIAtlas atlas, string sprite)
	{
		if (helper != null)
		{
			helper.SetImageAtlasSprite(atlas, sprite);
		}
	}

	public void SetClickSFX(SFX sfx)
	{
		if (helper != null)
		{
			helper.SetClickSFX(sfx);
		}
	}

	/// <summary>
	/// Reflects activeInHierarchy, so it returns false when a parent is inactive or the button is
	/// unbound.
	/// </summary>
	public bool GetIsActive()
	{
		if (uiButton != null && uiButton.gameObject != null)
		{
			return uiButton.gameObject.activeInHierarchy;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// SetActive, GetVisibility and SetVisibility use uiButton directly with no null check, so Bind
	/// must have run first.
	/// </summary>
	public void SetActive(bool isActive)
	{
		uiButton.gameObject.SetActive(isActive);
	}

	public UIElement.VisibilityType GetVisibility()
	{
		return uiButton.Visibility;

	}

	public void SetVisibility(UIElement.VisibilityType visibility)
	{
		uiButton.Visibility = visibility;
	}

	public void EnableButton(bool enableButton)
	{
		if (helper != null)
		{
			helper.EnableButton(enableButton);
		}
	}

	public void SelectButton(bool selected)
	{
		if (helper != null)
		{
			helper.SelectButton(selected);
		}
	}

	/// <summary>
	/// Returns false when no helper is bound.
	/// </summary>
	public bool IsEnabled()
	{
		if (helper != null)
		{
			return helper.IsEnabled();
		}
		return false;
	}

	public void EnableButton()
	{
		if (helper != null)
		{
			helper.EnableButton();
		}
	}

	public void DisableButton()
	{
		if (helper != null)
		{
			helper.DisableButton();
		}
	}

	public void SetBorderColour(Color border)
	{
		if (helper != null)
		{
			helper.SetBorderColour(border);
		}
	}

	public void SetBorderSprite(string atlasSprite)
	{
		if (helper != null)
		{
			helper.SetBorderSprite(atlasSprite);
		}
	}


	/// <summary>
	/// Null before Bind; the gacha panels use it to set UserData and to aim the tutorial arrow.
	/// </summary>
	public UIButton GetUIButton()
	{
		return uiButton;
	}

	public UIImage GetImage()
	{
		if (helper != null)
		{
			return helper.GetImage();
		}
		return null;
	}

	public UITextBlock GetUITextBlock()
	{
		if (helper != null)
		{
			return helper.GetUITextBlock();
		}
		return null;
	}

	public UISystemText GetUISystemText()
	{
		if (helper != null)
		{
			return helper.GetUISystemText();
		}
		return null;
	}
}
