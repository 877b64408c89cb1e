using UnityEngine;

/// <summary>
/// The HUD's level clock: while its countdown is active it shows the mission's time left in its
/// text block; otherwise the text block is hidden.
/// </summary>
public class HUD_LevelTimer : HUD_ElementBase
{
	private UITextBlock uiTextBlockTime = null;
	private bool countdownActive = true;

	public void SetCountdownActive(bool active)
	{
		countdownActive = active;
		UITextBlock textBlock = TextBlock();
		if (textBlock != null)
		{
			textBlock.Visibility = active ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
		}
	}

	private void Update()
	{
		UITextBlock textBlock = TextBlock();
		if (countdownActive && textBlock != null)
		{
			textBlock.Text = MissionManager.GetLevelTimeAsString();
		}
	}

	private UITextBlock TextBlock()
	{
		if (uiTextBlockTime == null)
		{
			uiTextBlockTime = GetComponentInChildren<UITextBlock>(true);
		}
		return uiTextBlockTime;
	}
}
