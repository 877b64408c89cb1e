using UnityEngine;

/// <summary>
/// A HUD element that shows a line of text (prompts, the damage figures over hits): the first text
/// block among its children. Its colour can follow the damage element of an attack.
/// </summary>
public class HUD_3DTextBase : HUD_ElementBase
{
	private UITextBlock uiTextBlock = null;
	private Color defaultColour;

	private UITextBlock TextBlock()
	{
		if (uiTextBlock == null)
		{
			uiTextBlock = GetComponentInChildren<UITextBlock>(true);
			if (uiTextBlock != null)
			{
				defaultColour = uiTextBlock.FontColour;
			}
		}
		return uiTextBlock;
	}

	/// <summary>
	/// Shows the text; with layoutNow the text is laid out at once rather than at the end of the frame.
	/// </summary>
	public void SetText(string text, bool layoutNow)
	{
		UITextBlock textBlock = TextBlock();
		if (textBlock == null)
		{
			return;
		}
		textBlock.Text = text;
		if (layoutNow)
		{
			textBlock.ForceUpdate();
		}
	}

	/// <summary>
	/// Colours the text with the attacker's damage element; an attack with none gives the text its
	/// own colour back.
	/// </summary>
	public void SetOverrideColoursFromAttackElement(HitInfo hitinfo)
	{
		UITextBlock textBlock = TextBlock();
		if (textBlock == null)
		{
			return;
		}
		DamageHandlerBase.DamageElement element = (hitinfo != null && hitinfo.attackDamageHandler != null) ? hitinfo.attackDamageHandler.GetDamageElement() : DamageHandlerBase.DamageElement.Undefined;
		if (element == DamageHandlerBase.DamageElement.Undefined)
		{
			textBlock.FontColour = defaultColour;
			return;
		}
		string sprite;
		Color colour;
		MenuMode_Helpers.GetDamageSpriteAndColour(element, out sprite, out colour);
		textBlock.FontColour = colour;
	}
}
