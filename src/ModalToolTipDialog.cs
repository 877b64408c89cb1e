using System;
using UnityEngine;

/// <summary>
/// A tip shown beside an element (or at a point of the screen) until the next tap: its panel is
/// placed left, right or centred on the anchor and above, below or level with it, kept on screen,
/// and an update delegate may refresh its text every frame. onClose runs when it closes.
/// </summary>
public class ModalToolTipDialog : ModalDialogBase
{
	public enum HorizontalLayout
	{
		Auto,
		Left,
		Right,
		Centre,
		DockCentre,
	}

	public enum VerticalLayout
	{
		Auto,
		Above,
		Below,
		At,
	}

	/// <summary>
	/// Returns the tip's text for this frame.
	/// </summary>
	public delegate string ToolTipUpdateDel();

	private static readonly float anchorGap = 8f;

	private UIElement uiElementPanel;

	private UITextBlock uiTextBlockText;

	private ToolTipUpdateDel onUpdate;

	private Action onClose;

	private bool showing;

	private int shownFrame;

	private bool closePending;

	private bool ignoreRelease;

	protected static T FetchTip<T>(string dialogName) where T : ModalToolTipDialog
	{
		T dialog = ModalDialogBase.FindDialogObject<T>(dialogName);
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			dialog.gameObject.SetActive(true);
			dialog.FindDialogRoot();
			dialog.BindTip();
			return dialog;
		}
		return null;
	}

	private static ModalToolTipDialog FetchDialog()
	{
		return FetchTip<ModalToolTipDialog>("UIRoot:ToolTip");
	}

	public static void ShowTip(UIElement anchor, string text, HorizontalLayout horizontal = HorizontalLayout.Auto, VerticalLayout vertical = VerticalLayout.Auto, ToolTipUpdateDel onUpdate = null, Action onClose = null)
	{
		ModalToolTipDialog dialog = FetchDialog();
		if (dialog != null && anchor != null)
		{
			dialog.Show(text, onUpdate, onClose);
			dialog.PlaceAt(UIUtility.CalculateRenderRect(anchor), Vector2.zero, horizontal, vertical);
		}
	}

	/// <summary>
	/// viewportPosition is a point of the screen, 0 to 1 across and down.
	/// </summary>
	public static void ShowTip(Vector2 viewportPosition, string text, HorizontalLayout horizontal, VerticalLayout vertical, ToolTipUpdateDel onUpdate, Action onClose)
	{
		ModalToolTipDialog dialog = FetchDialog();
		if (dialog != null)
		{
			dialog.Show(text, onUpdate, onClose);
			Rect screen = dialog.ScreenRect();
			Vector2 point = new Vector2(screen.x + viewportPosition.x * screen.width, screen.y + viewportPosition.y * screen.height);
			dialog.PlaceAt(new Rect(point.x, point.y, 0f, 0f), Vector2.zero, horizontal, vertical);
		}
	}

	protected virtual void BindTip()
	{
		if (uiElementPanel == null)
		{
			uiElementPanel = Helper.FindInChildren<UIElement>(gameObject, "Grid: Panel");
			uiTextBlockText = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Text");
		}
	}

	protected void Show(string text, ToolTipUpdateDel onUpdate, Action onClose)
	{
		if (showing)
		{
			Close();
		}
		this.onUpdate = onUpdate;
		this.onClose = onClose;
		if (uiTextBlockText != null)
		{
			uiTextBlockText.Text = text ?? string.Empty;
		}
		showing = true;
		closePending = false;
		// A tip opened while the finger is still down waits for that tap's release.
		ignoreRelease = Input.GetMouseButton(0);
		shownFrame = Time.frameCount;
		ShowDialog(true, false, true);
		uiDialogRoot.ForceUpdate();
	}

	public bool Showing()
	{
		return showing && gameObject.activeInHierarchy;
	}

	/// <summary>
	/// The screen's rectangle in the tip's space, with a positive height.
	/// </summary>
	private Rect ScreenRect()
	{
		Rect root = UIUtility.CalculateRenderRect(uiDialogRoot);
		return new Rect(root.x, root.y, Mathf.Abs(root.width), Mathf.Abs(root.height));
	}

	/// <summary>
	/// Puts the panel beside anchor (y down, any height sign) as the layouts ask, moved by offset,
	/// then keeps it on screen. Auto takes the side with more room.
	/// </summary>
	protected void PlaceAt(Rect anchor, Vector2 offset, HorizontalLayout horizontal, VerticalLayout vertical)
	{
		if (uiElementPanel == null)
		{
			return;
		}
		Rect screen = ScreenRect();
		Rect panelRect = UIUtility.CalculateRenderRect(uiElementPanel);
		float width = Mathf.Abs(panelRect.width);
		float height = Mathf.Abs(panelRect.height);
		float left = anchor.x;
		float top = anchor.y;
		float anchorWidth = Mathf.Abs(anchor.width);
		float anchorHeight = Mathf.Abs(anchor.height);
		if (horizontal == HorizontalLayout.Auto)
		{
			float roomRight = screen.xMax - (left + anchorWidth);
			float roomLeft = left - screen.x;
			horizontal = (roomRight >= roomLeft) ? HorizontalLayout.Right : HorizontalLayout.Left;
		}
		if (vertical == VerticalLayout.Auto)
		{
			float roomBelow = screen.yMax - (top + anchorHeight);
			float roomAbove = top - screen.y;
			vertical = (roomBelow >= roomAbove) ? VerticalLayout.Below : VerticalLayout.Above;
		}
		float x;
		switch (horizontal)
		{
		case HorizontalLayout.Left:
			x = left - width - anchorGap;
			break;
		case HorizontalLayout.Right:
			x = left + anchorWidth + anchorGap;
			break;
		case HorizontalLayout.DockCentre:
			x = screen.x + (screen.width - width) * 0.5f;
			break;
		default:
			x = left + (anchorWidth - width) * 0.5f;
			break;
		}
		float y;
		switch (vertical)
		{
		case VerticalLayout.Above:
			y = top - height - anchorGap;
			break;
		case VerticalLayout.Below:
			y = top + anchorHeight + anchorGap;
			break;
		default:
			y = top + (anchorHeight - height) * 0.5f;
			break;
		}
		x = Mathf.Clamp(x + offset.x, screen.x, Mathf.Max(screen.x, screen.xMax - width));
		y = Mathf.Clamp(y + offset.y, screen.y, Mathf.Max(screen.y, screen.yMax - height));
		// The panel's offset counts from the screen's top-left, y down, as the render rects do.
		uiElementPanel.Offset = new Vector2(x - screen.x, -(y - screen.y));
		uiDialogRoot.ForceUpdate();
	}

	protected virtual void Update()
	{
		if (!showing)
		{
			return;
		}
		if (onUpdate != null && uiTextBlockText != null)
		{
			uiTextBlockText.Text = onUpdate();
		}
		// The tap that opened the tip doesn't close it; the next one does, a frame after its
		// release, so a button on the tip gets the release first.
		if (closePending)
		{
			Close();
		}
		else if (Time.frameCount > shownFrame && Input.GetMouseButtonUp(0))
		{
			closePending = !ignoreRelease;
			ignoreRelease = false;
		}
	}

	public override void OnAndroidBackButton()
	{
		Close();
	}

	protected void Close()
	{
		if (!showing)
		{
			return;
		}
		showing = false;
		ShowDialog(false, false, true);
	}

	protected override void OnShutDown()
	{
		base.OnShutDown();
		showing = false;
		Action close = onClose;
		onClose = null;
		onUpdate = null;
		if (close != null)
		{
			close();
		}
	}
}
