/*
 * Runs one touch-keyboard text-entry session at a time. BeginEdit stores the limits and four
 * callbacks and opens the keyboard. Update polls the keyboard every frame, and Finish or Hide end
 * the session. Update filters each change (splitting long words, capping length, keeping digits,
 * upper-casing), writes the result back to the keyboard and hands it to the display callback.
 * isActive, the filtered text and the callbacks are reset together whenever a session ends.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

public sealed class OSKHelper : MonoSingletonAuto<OSKHelper>
{
	public delegate void OSKDelegate(string text);

	private bool digitsOnly;

	private bool isActive;

	private OSKDelegate delDisplayText;

	private OSKDelegate delFinalise;

	private OSKDelegate delReject;

	private OSKDelegate delHide;

	private bool forceUpperCase = true;

	private int maxLength = 144;

	private int maxWordLength = 20;

	private TouchScreenKeyboard onScreenKeyboard;

	/// <summary>
	/// Last filtered text. A raw keyboard text that differs from it counts as new input; after the
	/// write-back both match until the player types again.
	/// </summary>
	private string text = string.Empty;

	public bool GetIsActive()
	{
		return isActive;
	}

	public void BeginEdit(string initialText, bool forceUpperCase, bool digitsOnly, int maxLength, int maxWordLength, OSKDelegate delDisplayText, OSKDelegate delFinalise, OSKDelegate delReject, OSKDelegate delHide)
	{
		// An open session is closed as accepted, with its callbacks getting the current text. The
		// same keyboard is then reused and cleared, with the new settings.
		if (isActive)
		{
			if (this.delDisplayText != null)
			{
				this.delDisplayText(text);
			}
			if (this.delFinalise != null)
			{
				this.delFinalise(text);
			}
			this.forceUpperCase = forceUpperCase;
			this.digitsOnly = digitsOnly;
			this.maxLength = maxLength;
			this.maxWordLength = maxWordLength;
			this.delDisplayText = delDisplayText;
			this.delFinalise = delFinalise;
			this.delReject = delReject;
			this.delHide = delHide;
			text = string.Empty;
			onScreenKeyboard.text = text;
		}
		else
		{
			this.forceUpperCase = forceUpperCase;
			this.digitsOnly = digitsOnly;
			this.maxLength = maxLength;
			this.maxWordLength = maxWordLength;
			this.delDisplayText = delDisplayText;
			this.delFinalise = delFinalise;
			this.delReject = delReject;
			this.delHide = delHide;
			isActive = true;
			text = string.Empty;
			onScreenKeyboard = TouchScreenKeyboard.Open(text, TouchScreenKeyboardType.Default, false, false, false, false, string.Empty);
		}
	}

	public void Update()
	{
		if (isActive)
		{
			if (onScreenKeyboard != null)
			{
				if (onScreenKeyboard.active && text != onScreenKeyboard.text)
				{
					// newText is filtered here; the field keeps the previous filtered text
					// until the end of this block.
					string newText = onScreenKeyboard.text;
					StringInfo stringInfo = new StringInfo(newText);
					StringInfo oldStringInfo = new StringInfo(this.text);
					int newLength = stringInfo.LengthInTextElements;
					int oldLength = oldStringInfo.LengthInTextElements;
					// Words are split only when the text grew, so deleting characters never adds a
					// space.
					if (newLength > oldLength)
					{
						int languageTextEntryMaxWordLength = MetaConstsManager.metaConsts.languageTextEntryMaxWordLength;
						int lastSpace = 0;
						// The index counts text elements, and each element is read by its
						// element index.
						for (int i = 0; i < newLength; i++)
						{
							string nextTextElement = stringInfo.SubstringByTextElements(i, 1);
							if (nextTextElement == " ")
							{
								lastSpace = i;
							}
						}
						// lastSpace stays 0 when there is no space or only a leading one, so the
						// first word is never split.
						if (lastSpace > 0)
						{
							int wordLength = newLength - lastSpace;
							if (wordLength > languageTextEntryMaxWordLength)
							{
								StringBuilder stringBuilder = new StringBuilder();
								// wordLength includes the space itself. With a limit of 20,
								// lastSpace 5 and newLength 27 give wordLength 22 and breakAt 26,
								// the last element, so a space is appended after it.
								int breakAt = lastSpace + languageTextEntryMaxWordLength + 1;
								for (int j = 0; j < newLength; j++)
								{
									string element = stringInfo.SubstringByTextElements(j, 1);
									stringBuilder.Append(element);
									if (j == breakAt)
									{
										stringBuilder.Append(" ");
									}
								}
								newText = stringBuilder.ToString();
								stringInfo = new StringInfo(newText);
								newLength = stringInfo.LengthInTextElements;
							}
						}
					}
					if (newLength > maxLength)
					{
						newText = stringInfo.SubstringByTextElements(0, maxLength);
					}
					if (digitsOnly)
					{
						PurgeNonDigits(ref newText);
					}
					if (forceUpperCase)
					{
						newText = newText.ToUpper();
					}
					this.text = newText;
					if (onScreenKeyboard.text != newText)
					{
						onScreenKeyboard.text = newText;
					}
				}
				// Checked after filtering, so Finish hands over the filtered text. A keyboard that
				// closes without done or cancel goes to Hide instead.
				if (onScreenKeyboard.done || onScreenKeyboard.wasCanceled)
				{
					Finish(!onScreenKeyboard.wasCanceled);
				}
				else if (!onScreenKeyboard.active)
				{
					Hide();
				}
			}
		}
		if (isActive)
		{
			string displayText = text;
			if (delDisplayText != null)
			{
				delDisplayText(displayText);
			}
		}
	}

	public void Finish(bool accept)
	{
		if (isActive)
		{
			if (accept)
			{
				if (delDisplayText != null)
				{
					delDisplayText(text);
				}
				if (delFinalise != null)
				{
					delFinalise(text);
				}
			}
			else if (delReject != null)
			{
				delReject(text);
			}
			isActive = false;
			text = string.Empty;
			delDisplayText = null;
			delFinalise = null;
			delHide = null;
			delReject = null;
			if (onScreenKeyboard != null && onScreenKeyboard.active)
			{
				onScreenKeyboard.active = false;
			}
		}
	}

	/// <summary>
	/// Used when the keyboard closes without done or cancel: the text goes to the display and hide
	/// callbacks instead of finalise or reject.
	/// </summary>
	private void Hide()
	{
		if (isActive)
		{
			if (delDisplayText != null)
			{
				delDisplayText(text);
			}
			if (delHide != null)
			{
				delHide(text);
			}
			isActive = false;
			text = string.Empty;
			delDisplayText = null;
			delFinalise = null;
			delHide = null;
			delReject = null;
			if (onScreenKeyboard != null && onScreenKeyboard.active)
			{
				onScreenKeyboard.active = false;
			}
		}
	}

	/// <summary>
	/// Converts UTF-16 to ASCII, where the encoding's default fallback turns each non-ASCII
	/// character into '?'. An exception, such as one from a null input, gives an empty string and
	/// false.
	/// </summary>
	private bool PurgeUnicodeCharacters(string unicodeText, out string asciiText)
	{
		try
		{
			System.Text.Encoding ascii = System.Text.Encoding.ASCII;
			System.Text.Encoding unicode = System.Text.Encoding.Unicode;
			byte[] bytes = unicode.GetBytes(unicodeText);
			byte[] asciiBytes = System.Text.Encoding.Convert(unicode, ascii, bytes);
			char[] chars = new char[ascii.GetCharCount(asciiBytes, 0, asciiBytes.Length)];
			ascii.GetChars(asciiBytes, 0, asciiBytes.Length, chars, 0);
			asciiText = new string(chars);
			return true;
		}
		catch (Exception)
		{
			asciiText = string.Empty;
			return false;
		}
	}

	private void PurgeNonDigits(ref string asciiText)
	{
		string digits = string.Empty;
		string source = asciiText;
		foreach (char c in source)
		{
			// char.IsDigit also accepts decimal digits of other scripts, not just 0-9. Input
			// without any digit becomes empty.
			if (char.IsDigit(c))
			{
				digits += c;
			}
		}
		asciiText = digits;
	}
}
