using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// A bitmap font for UITextBlock: per definition (SD, HD), the material holding the glyph texture
/// and the glyph metrics. Init loads the set for a definition. Text may hold colour markup such as
/// "&lt;#9BDF12&gt;", which colours what follows and takes no space.
/// </summary>
public sealed class UIFont : ScriptableObject
{
	/// <summary>
	/// One character: its place in the texture (uv, top-left origin) and its metrics in pixels of
	/// the font's own size.
	/// </summary>
	[Serializable]
	public sealed class Glyph
	{
		public int id;
		public Rect uv;
		public float width;
		public float height;
		public float xOffset;
		public float yOffset;
		public float xAdvance;
	}

	/// <summary>
	/// The glyph set of one definition.
	/// </summary>
	[Serializable]
	public sealed class Info
	{
		public float size = 32f;
		public float lineHeight = 32f;
		public List<Glyph> glyphs = new List<Glyph>();

		[NonSerialized] Dictionary<int, Glyph> lookup;

		public Glyph Find(char c)
		{
			if (lookup == null || lookup.Count != glyphs.Count)
			{
				lookup = new Dictionary<int, Glyph>();
				foreach (Glyph g in glyphs)
				{
					lookup[g.id] = g;
				}
			}
			Glyph glyph;
			return lookup.TryGetValue(c, out glyph) ? glyph : null;
		}
	}

	[Serializable]
	sealed class LOD
	{
		public string materialResourcePath = string.Empty;
		public Info info = new Info();
	}

	[SerializeField] LOD lodSD = new LOD();
	[SerializeField] LOD lodHD = new LOD();

	[NonSerialized] Material fontMaterial;
	[NonSerialized] Info fontInfo;

	public Material FontMaterial
	{
		get { return fontMaterial; }
	}

	/// <summary>
	/// The glyphs of the definition Init loaded, or null when it has none.
	/// </summary>
	public Info FontInfo
	{
		get { return fontInfo; }
	}

	public void Init(UIDefinition definition)
	{
		LOD lod = definition == UIDefinition.SD ? lodSD : lodHD;
		fontMaterial = string.IsNullOrEmpty(lod.materialResourcePath) ? null : Resources.Load(lod.materialResourcePath, typeof(Material)) as Material;
		fontInfo = lod.info != null && lod.info.glyphs.Count > 0 ? lod.info : null;
	}

	/// <summary>
	/// Makes text fit to show: null becomes empty and line ends become "\n".
	/// </summary>
	public static void ValidateString(ref string text)
	{
		if (text == null)
		{
			text = string.Empty;
			return;
		}
		if (text.IndexOf('\r') >= 0)
		{
			text = text.Replace("\r\n", "\n").Replace('\r', '\n');
		}
	}

	/// <summary>
	/// The length of a colour tag starting at index ("&lt;#RGB&gt;", "&lt;#RRGGBB&gt;" or
	/// "&lt;#RRGGBBAA&gt;"), or 0 when none starts there; colour is what it sets.
	/// </summary>
	public static int ParseColourTag(string text, int index, out Color colour)
	{
		colour = Color.white;
		if (index + 1 >= text.Length || text[index] != '<' || text[index + 1] != '#')
		{
			return 0;
		}
		int end = text.IndexOf('>', index);
		if (end < 0)
		{
			return 0;
		}
		string hex = text.Substring(index + 2, end - index - 2);
		if (hex.Length == 3)
		{
			hex = new string(new char[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] });
		}
		if (hex.Length != 6 && hex.Length != 8)
		{
			return 0;
		}
		uint value;
		if (!uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out value))
		{
			return 0;
		}
		if (hex.Length == 6)
		{
			value = (value << 8) | 0xff;
		}
		colour = new Color(((value >> 24) & 0xff) / 255f, ((value >> 16) & 0xff) / 255f, ((value >> 8) & 0xff) / 255f, (value & 0xff) / 255f);
		return end - index + 1;
	}

	/// <summary>
	/// text without its colour tags.
	/// </summary>
	public static string StripMarkup(string text)
	{
		StringBuilder sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; i++)
		{
			Color colour;
			int tag = ParseColourTag(text, i, out colour);
			if (tag > 0)
			{
				i += tag - 1;
			}
			else
			{
				sb.Append(text[i]);
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// How far character c moves the pen at pixelSize; with no glyph data every character is half
	/// as wide as it is high.
	/// </summary>
	public float Advance(char c, float pixelSize)
	{
		Glyph glyph = fontInfo != null ? fontInfo.Find(c) : null;
		return glyph != null ? glyph.xAdvance * pixelSize / fontInfo.size : pixelSize * 0.5f;
	}

	public float LineHeight(float pixelSize)
	{
		return fontInfo != null ? fontInfo.lineHeight * pixelSize / fontInfo.size : pixelSize;
	}

	/// <summary>
	/// The size of text at pixelSize: its widest line by its number of lines. A null font measures
	/// as a font with no glyph data.
	/// </summary>
	public static Size MeasureString(UIFont font, string text, float pixelSize)
	{
		string plain = StripMarkup(text ?? string.Empty);
		if (plain.Length == 0)
		{
			return new Size();
		}
		string[] lines = plain.Split('\n');
		float width = 0f;
		foreach (string line in lines)
		{
			float lineWidth = 0f;
			foreach (char c in line)
			{
				lineWidth += font != null ? font.Advance(c, pixelSize) : pixelSize * 0.5f;
			}
			width = Mathf.Max(width, lineWidth);
		}
		float lineHeight = font != null ? font.LineHeight(pixelSize) : pixelSize;
		return new Size(width, lineHeight * lines.Length);
	}
}
