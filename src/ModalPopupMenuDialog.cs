using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A small menu of actions about a player, opened at a point of the screen: a title, one button
/// per option and a footer line. Choosing an option closes the menu and runs it; a tap elsewhere
/// closes it, as a tip closes.
/// </summary>
public sealed class ModalPopupMenuDialog : ModalToolTipDialog
{
	private static readonly int maxOptions = 6;

	private UITextBlock uiTextBlockTitle;

	private UITextBlock uiTextBlockFooter;

	private XUIButton[] buttonOptions = new XUIButton[maxOptions];

	private List<KeyValuePair<string, Action<UIControl>>> options = new List<KeyValuePair<string, Action<UIControl>>>();

	public static ModalPopupMenuDialog FetchDialog()
	{
		return FetchTip<ModalPopupMenuDialog>("UIRoot:PopupMenu");
	}

	protected override void BindTip()
	{
		base.BindTip();
		if (uiTextBlockTitle == null)
		{
			uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Title");
			uiTextBlockFooter = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Footer");
			for (int i = 0; i < maxOptions; i++)
			{
				UIButton uiButton = Helper.FindInChildren<UIButton>(gameObject, "Button: Option_" + i.ToString());
				if (uiButton != null)
				{
					buttonOptions[i] = new XUIButton();
					buttonOptions[i].Bind(uiButton, OnClickOption);
					uiButton.UserData = i;
				}
			}
		}
	}

	/// <summary>
	/// position is the point the menu opens at, in the screen's render space; options beyond the
	/// menu's buttons are left out.
	/// </summary>
	public void InvokeDialog(Vector2 position, string title, List<KeyValuePair<string, Action<UIControl>>> options, string footer)
	{
		this.options = new List<KeyValuePair<string, Action<UIControl>>>(options);
		uiTextBlockTitle.Text = title ?? string.Empty;
		uiTextBlockFooter.Text = footer ?? string.Empty;
		uiTextBlockFooter.Visibility = string.IsNullOrEmpty(footer) ? UIElement.VisibilityType.Collapsed : UIElement.VisibilityType.Visible;
		for (int i = 0; i < maxOptions; i++)
		{
			if (buttonOptions[i] == null)
			{
				continue;
			}
			bool shown = i < this.options.Count;
			buttonOptions[i].SetVisibility(shown ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
			if (shown)
			{
				buttonOptions[i].SetText(this.options[i].Key);
				buttonOptions[i].InstallEventHandlers();
			}
			else
			{
				buttonOptions[i].RemoveEventHandlers();
			}
		}
		Show(null, null, null);
		PlaceAt(new Rect(position.x, position.y, 0f, 0f), Vector2.zero, HorizontalLayout.Auto, VerticalLayout.Auto);
	}

	private void OnClickOption(UIControl uiControl)
	{
		int index = ((UIButton)uiControl).UserData;
		if (index < 0 || index >= options.Count)
		{
			return;
		}
		Action<UIControl> action = options[index].Value;
		Close();
		if (action != null)
		{
			action(uiControl);
		}
	}

	protected override void OnShutDown()
	{
		foreach (XUIButton button in buttonOptions)
		{
			if (button != null)
			{
				button.RemoveEventHandlers();
			}
		}
		base.OnShutDown();
	}
}
