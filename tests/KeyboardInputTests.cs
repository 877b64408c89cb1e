/*
 * Drives the on-screen keyboard helper through the test keyboard's TypeText, Submit and Cancel,
 * and drives the back key through Input.PressKey. It checks what reaches the callbacks and which
 * handler takes the key. The constructor resets the player loop and sets the limits: a name may
 * have twelve characters and a word twenty. BeginEdit hands the helper the Add methods of the
 * three lists, with finalised used for two callbacks, so a finished edit lands in finalised by
 * either route. Each input step runs a frame before anything is checked.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Keys: a name typed on the on-screen keyboard through OSKHelper, and the Android back key routed
// by MenuController to the dialog or screen on top.
public class KeyboardInputTests
{
	/// <summary>
	/// Collects every text the helper reports while editing; the tests read its last entry.
	/// </summary>
	List<string> shown = new List<string>();
	List<string> finalised = new List<string>();
	List<string> rejected = new List<string>();

	public KeyboardInputTests()
	{
		PlayerLoop.Reset();
		MetaConstsManager.metaConsts = new MetaConsts { languageTextEntryMaxWordLength = 20, playerMaxNameLength = 12 };
	}

	static void Frame()
	{
		PlayerLoop.RunFrame(0.02f);
	}

	// Opens the keyboard as the name entry does, reporting into the lists.
	void BeginEdit(bool upperCase, bool digitsOnly)
	{
		// The arguments are the initial text, the upper-case flag, the digits-only flag, the name
		// limit of 12, the word limit of 20, then the four callbacks.
		MonoSingletonAuto<OSKHelper>.Instance.BeginEdit(string.Empty, upperCase, digitsOnly, MetaConstsManager.metaConsts.playerMaxNameLength,
			MetaConstsManager.metaConsts.languageTextEntryMaxWordLength, shown.Add, finalised.Add, rejected.Add, finalised.Add);
	}

	static void Type(string text)
	{
		Assert.True(TouchScreenKeyboard.TypeText(text));
		Frame();
	}

	[Fact]
	public void ANameTypedOnTheKeyboardIsShownAsTypedAndFinalisedOnSubmit()
	{
		BeginEdit(false, false);
		Type("Rex");
		Assert.Equal("Rex", shown[shown.Count - 1]);
		// The name is cut to the longest a name may be.
		Type("Rex the Great Destroyer");
		// The typed text has 23 characters, and its first 12 are "Rex the Grea".
		Assert.Equal("Rex the Grea", shown[shown.Count - 1]);
		TouchScreenKeyboard.Submit();
		Frame();
		Assert.Equal(new[] { "Rex the Grea" }, finalised);
		Assert.Empty(rejected);
		// After the submit the helper is inactive, and one further frame must report no new text.
		Assert.False(MonoSingletonAuto<OSKHelper>.Instance.GetIsActive());
		int count = shown.Count;
		Frame();
		Assert.Equal(count, shown.Count);
	}

	[Fact]
	public void CancellingTheKeyboardRejectsTheText()
	{
		BeginEdit(false, false);
		Type("Rex");
		TouchScreenKeyboard.Cancel();
		Frame();
		Assert.Equal(new[] { "Rex" }, rejected);
		Assert.Empty(finalised);
	}

	[Theory]
	[InlineData(true, false, "rex 7", "REX 7")]
	[InlineData(false, true, "r3x 7", "37")]
	public void UpperCaseAndDigitsOnlyFilterTheTypedText(bool upperCase, bool digitsOnly, string typed, string expected)
	{
		BeginEdit(upperCase, digitsOnly);
		Type(typed);
		TouchScreenKeyboard.Submit();
		Frame();
		Assert.Equal(new[] { expected }, finalised);
	}

	[Fact]
	public void EditingAnotherFieldFinalisesTheFirstAndStartsEmpty()
	{
		BeginEdit(false, false);
		Type("Motto");
		// A second BeginEdit while the first edit is open finalises "Motto" at once, before any
		// frame runs.
		BeginEdit(false, false);
		Assert.Equal(new[] { "Motto" }, finalised);
		Frame();
		// The new field starts from the empty text passed to BeginEdit.
		Assert.Equal(string.Empty, shown[shown.Count - 1]);
		Type("Name");
		TouchScreenKeyboard.Submit();
		Frame();
		Assert.Equal(new[] { "Motto", "Name" }, finalised);
	}

	static void PressBack()
	{
		// The press and the release each get their own frame, like a real tap.
		Input.PressKey(KeyCode.Escape);
		Frame();
		Input.ReleaseKey(KeyCode.Escape);
		Frame();
	}

	static UIButton Button(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go.AddComponent<UIButton>();
	}

	[Fact]
	public void TheBackKeyClosesTheDialogOnTopThenGoesToTheScreen()
	{
		// (Its Start enters the boot screen, which needs the boot flow: that failure is only logged.)
		MenuController menu = new GameObject("MenuController").AddComponent<MenuController>();
		int screenBacks = 0;
		// Counts back presses that reach the screen rather than a dialog.
		menu.PushBackButtonDelegate(() => screenBacks++);

		// The common message box, with the parts it binds.
		GameObject root = new GameObject("UIRoot:GenericDialog");
		root.AddComponent<UIRoot>();
		ModalGenericDialog dialog = root.AddComponent<ModalGenericDialog>();
		foreach (string name in new[] { "TextBlock: Title", "TextBlock: Message" })
		{
			GameObject text = new GameObject(name);
			text.transform.SetParent(root.transform, false);
			text.AddComponent<UITextBlock>();
		}
		Button("Button: Action", root.transform);
		Button("Button: Action2", root.transform);
		Button("Button: Close", root.transform);
		// One frame runs with all of the dialog's parts in place before the dialog is used.
		Frame();

		int closes = 0;
		dialog.SetCloseHandler(control => closes++, true);
		dialog.InvokeDialog("Title", "Message", "OK");
		Assert.True(dialog.IsDialogShown());
		// The first back press goes to the dialog's close handler and hides the dialog without
		// reaching the screen.
		PressBack();
		Assert.Equal(1, closes);
		Assert.False(dialog.IsDialogShown());
		Assert.Equal(0, screenBacks);
		// With no dialog shown, the second press reaches the screen's delegate, and the close
		// handler is not called again.
		PressBack();
		Assert.Equal(1, closes);
		Assert.Equal(1, screenBacks);
	}
}
