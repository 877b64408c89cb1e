using UnityEngine;
using Xunit;

// A tap on a screen's button: UIManager reads the touch, finds the control under it in the active
// UIRoots and hands it the press and release; the button's XUIButton binding calls the screen's
// handler. The screen is 1280x720 pixels (SD, one pixel a layout unit), y up for touches.
public class UIInputTests
{
	int clicks;

	public UIInputTests()
	{
		PlayerLoop.Reset();
		MonoSingletonAuto<UIManager>.Create();
	}

	static T Add<T>(string name, Component parent) where T : UIElement
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			go.transform.SetParent(parent.transform, false);
		}
		return go.AddComponent<T>();
	}

	// A 200x80 button whose top-left corner is at (100, 100) of its parent, bound as screens bind
	// theirs.
	void Button(Component parent)
	{
		UIButton button = Add<UIButton>("Button: OK", parent);
		button.Width = 200;
		button.Height = 80;
		button.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
		button.VerticalAlignment = UIElement.VerticalAlignmentType.Top;
		button.Margin = new RectOffset(100, 0, 100, 0);
		XUIButton binding = new XUIButton();
		binding.Bind(button, control => clicks++);
		binding.InstallEventHandlers();
	}

	static void Frame()
	{
		PlayerLoop.RunFrame(0.02f);
	}

	// Touches the screen at from, slides to each of path, and lifts, one frame a step.
	static void Touch(Vector2 from, params Vector2[] path)
	{
		Input.BeginTouch(0, from);
		Frame();
		foreach (Vector2 to in path)
		{
			Input.MoveTouch(0, to);
			Frame();
		}
		Input.EndTouch(0);
		Frame();
	}

	[Fact]
	public void ATapOnAButtonCallsItsHandler()
	{
		Button(Add<UIRoot>("UIRoot:Screen", null));
		Frame();
		// The button covers x 100..300 and y 100..180 from the top: its centre is (200, 720 - 140).
		Touch(new Vector2(200, 580));
		Assert.Equal(1, clicks);
		// Near its far corner: the pressed look shrinks the button, but the tap still counts.
		Touch(new Vector2(295, 545));
		Assert.Equal(2, clicks);
		Touch(new Vector2(600, 580));
		Assert.Equal(2, clicks);
	}

	[Fact]
	public void APressSlidOffTheButtonDoesNotClick()
	{
		Button(Add<UIRoot>("UIRoot:Screen", null));
		Frame();
		Touch(new Vector2(200, 580), new Vector2(500, 580));
		Assert.Equal(0, clicks);
	}

	[Fact]
	public void AModalRootTakesTheInputFromTheOthers()
	{
		Button(Add<UIRoot>("UIRoot:Screen", null));
		UIRoot dialog = Add<UIRoot>("UIRoot:Dialog", null);
		dialog.Modal = true;
		Frame();
		Touch(new Vector2(200, 580));
		Assert.Equal(0, clicks);
		dialog.Deactivate(true, false);
		Frame();
		Touch(new Vector2(200, 580));
		Assert.Equal(1, clicks);
	}

	[Fact]
	public void ADragInsideAScrollViewerScrollsInsteadOfClicking()
	{
		UIRoot root = Add<UIRoot>("UIRoot:Screen", null);
		UIScrollViewer scroller = Add<UIScrollViewer>("ScrollViewer", root);
		scroller.Height = 300;
		scroller.VerticalAlignment = UIElement.VerticalAlignmentType.Top;
		UIElement content = Add<UIElement>("Content", scroller);
		content.Height = 1000;
		Button(content);
		Frame();
		// A move within the threshold still clicks.
		Touch(new Vector2(200, 580), new Vector2(204, 583));
		Assert.Equal(1, clicks);
		// Sliding the finger 60 pixels up moves the content up with it: the view scrolls down.
		Touch(new Vector2(200, 580), new Vector2(200, 600), new Vector2(200, 640));
		Assert.Equal(1, clicks);
		Assert.Equal(-60f, scroller.ScrollPosition.y, 3);
		// The button went up with the content: a tap reaches it where it is now.
		Touch(new Vector2(200, 640));
		Assert.Equal(2, clicks);
	}
}
