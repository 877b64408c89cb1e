using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The device's own text renderer, which draws UISystemText strings into textures: a text is
/// queued under the id of the texture that will show it, measured, and drawn into the texture when
/// the mesh is built. Nothing is drawn here (the device renderer does not exist); the queue keeps
/// each text's layout, so the sizes read back are those of the text: lines split at "\n" and, when
/// wrapping, at word breaks within the width; each character half as wide as the font size and
/// each line as high. The texture is the text's size rounded up to powers of two.
/// </summary>
public static class UISystemFont
{
	sealed class QueuedText
	{
		public int textWidth;
		public int textHeight;
		public int textureWidth;
		public int textureHeight;
	}

	static Dictionary<int, QueuedText> queue = new Dictionary<int, QueuedText>();
	static List<string> loadedFonts = new List<string>();

	/// <summary>
	/// Registers the font asset name texts are drawn with.
	/// </summary>
	public static void LoadFontAsset(string fontName)
	{
		if (!string.IsNullOrEmpty(fontName) && !loadedFonts.Contains(fontName))
		{
			loadedFonts.Add(fontName);
		}
	}

	/// <summary>
	/// Queues text for the texture textureID and lays it out within maxWidth by maxHeight pixels.
	/// </summary>
	public static void QueueTexture(string text, string fontName, int fontSize, bool mask, bool bold, bool italic, bool outline, bool multiLine, bool dropShadow,
		UISystemText.TextHorizontalAlignmentType alignment, bool wordWrap, int maxWidth, int maxHeight, int textureID)
	{
		text = text ?? string.Empty;
		float charWidth = fontSize * 0.5f;
		List<string> lines = new List<string>();
		foreach (string paragraph in text.Split('\n'))
		{
			if (!wordWrap || charWidth <= 0f)
			{
				lines.Add(paragraph);
				continue;
			}
			int perLine = Mathf.Max(1, (int)(maxWidth / charWidth));
			string rest = paragraph;
			while (rest.Length > perLine)
			{
				int cut = rest.LastIndexOf(' ', perLine);
				if (cut <= 0)
				{
					cut = perLine;
				}
				lines.Add(rest.Substring(0, cut));
				rest = rest.Substring(cut).TrimStart(' ');
			}
			lines.Add(rest);
		}
		int longest = 0;
		foreach (string line in lines)
		{
			longest = Mathf.Max(longest, line.Length);
		}

		QueuedText queued = new QueuedText();
		queued.textWidth = text.Length == 0 ? 0 : Mathf.CeilToInt(longest * charWidth);
		queued.textHeight = text.Length == 0 ? 0 : lines.Count * fontSize;
		queued.textureWidth = Mathf.Max(1, NextPowerOfTwo(queued.textWidth));
		queued.textureHeight = Mathf.Max(1, NextPowerOfTwo(queued.textHeight));
		queue[textureID] = queued;
	}

	static int NextPowerOfTwo(int value)
	{
		int power = 1;
		while (power < value)
		{
			power <<= 1;
		}
		return power;
	}

	public static int GetTextWidth(int textureID)
	{
		QueuedText queued;
		return queue.TryGetValue(textureID, out queued) ? queued.textWidth : 0;
	}

	public static int GetTextHeight(int textureID)
	{
		QueuedText queued;
		return queue.TryGetValue(textureID, out queued) ? queued.textHeight : 0;
	}

	public static int GetTextureWidth(int textureID)
	{
		QueuedText queued;
		return queue.TryGetValue(textureID, out queued) ? queued.textureWidth : 0;
	}

	public static int GetTextureHeight(int textureID)
	{
		QueuedText queued;
		return queue.TryGetValue(textureID, out queued) ? queued.textureHeight : 0;
	}

	/// <summary>
	/// Draws the queued text into its texture: the device renderer's part, so nothing happens here.
	/// </summary>
	public static void UpdateQueuedTexture(int textureID)
	{
	}

	public static void DequeueTexture(int textureID)
	{
		queue.Remove(textureID);
	}
}
