/*
 * Shows one labelled value row: a description, a value string built from one or two string
 * callbacks, and an icon sprite. Data comes from either Initialise overload, and Start calls
 * Refresh once, so data set or changed later appears only after another Refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIVariableDecorator : MonoBehaviour
{
	private string description = string.Empty;

	private string icon = string.Empty;

	private Func<string> value1;

	private Func<string> value2;

	private UIGrid grid;

	private UITextBlock textBlockDescription;

	private UITextBlock textBlockValue;

	private UIImage imageIcon;

	private void Awake()
	{
		UIElement uiElement = GetComponent<UIElement>();
		// Without a UIElement no children are looked up, and Refresh then skips every part.
		if (uiElement)
		{
			grid = GetComponent<UIGrid>();
			textBlockDescription = Helper.FindInChildren<UITextBlock>(uiElement, "TextBlock:Description");
			textBlockValue = Helper.FindInChildren<UITextBlock>(uiElement, "TextBlock:Value");
			imageIcon = Helper.FindInChildren<UIImage>(uiElement, "Image:Icon");
		}
	}

	private void Start()
	{
		Refresh();
	}

	public void Initialise(VariableDecorator variable)
	{
		description = variable.Description;
		icon = variable.Icon;
		value1 = variable.Value1;
		value2 = variable.Value2;
	}

	public void Initialise(string description, string icon, Func<string> value1, Func<string> value2 = null)
	{
		this.description = description;
		this.icon = icon;
		this.value1 = value1;
		this.value2 = value2;
	}

	public void SetDescriptionWidth(int pixels)
	{
		if (grid != null)
		{
			// Copies the column list, replaces the first column with one of fixed pixel width, and
			// assigns the list back; the grid needs at least one column.
			List<UIGridColumn> columns = new List<UIGridColumn>(grid.ColumnDefinitions);
			columns[0] = new UIGridColumn();
			columns[0].Width = new UIGridLength(pixels);
			grid.ColumnDefinitions = columns;
		}
	}

	public void Refresh()
	{
		if ((bool)textBlockDescription)
		{
			textBlockDescription.Text = description;
		}
		if ((bool)textBlockValue)
		{
			string valueText = string.Empty;
			if (value1 != null)
			{
				valueText = value1();
			}
			// For example, value1 returning "10" and value2 returning "5" give "10
			// <#9BDF12>+5<#ffffff>"; with no value1 the separating space is dropped.
			if (value2 != null)
			{
				string separator = ((valueText.Length > 0) ? " " : string.Empty);
				valueText = $"{valueText}{separator}<#9BDF12>+{value2()}<#ffffff>";
			}
			textBlockValue.Text = valueText;
		}
		if ((bool)imageIcon)
		{
			imageIcon.AtlasSprite = icon;
		}
	}

	public bool ValueContains(string text)
	{
		if (!string.IsNullOrEmpty(textBlockValue.Text) && textBlockValue.Text.Contains(text))
		{
			return true;
		}
		return false;
	}
}
