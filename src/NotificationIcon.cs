using UnityEngine;

/// <summary>
/// A badge on a button: the badge object is shown while there is something to notify, and a count
/// is written into its text, "!" when above 9. The text and the object to show are those given, or
/// else the first text below the badge element and the element's own object.
/// </summary>
public sealed class NotificationIcon
{
	private UITextBlock uiTextBlockCount;
	private GameObject goBadge;

	public NotificationIcon(UIElement uiRoot, UITextBlock uiTextBlockCount = null, GameObject goBadge = null)
	{
		this.uiTextBlockCount = uiTextBlockCount;
		this.goBadge = goBadge;
		if (uiRoot != null)
		{
			if (this.uiTextBlockCount == null)
			{
				this.uiTextBlockCount = uiRoot.GetComponentInChildren<UITextBlock>(true);
			}
			if (this.goBadge == null)
			{
				this.goBadge = uiRoot.gameObject;
			}
		}
	}

	/// <summary>
	/// Shows or hides the badge.
	/// </summary>
	public void Update(bool hasNotification)
	{
		if (goBadge != null && goBadge.activeSelf != hasNotification)
		{
			goBadge.SetActive(hasNotification);
		}
	}

	/// <summary>
	/// Shows the badge with count, or hides it for a count of 0 or less.
	/// </summary>
	public void Update(int count)
	{
		if (uiTextBlockCount != null && count > 0)
		{
			uiTextBlockCount.Text = count > 9 ? "!" : count.ToString();
		}
		Update(count > 0);
	}
}
