/*
 * Measures its text through UIFont and builds a dynamic mesh with one quad per glyph, clipped
 * against the current clip polygon when the block is only partly clipped. The property setters
 * raise change notifications, and the handlers registered in Awake turn them into invalidation
 * flags, so measuring and mesh building happen later in the base class's update passes. The mesh
 * and a private copy of the font material are created on first use in BuildMesh and destroyed in
 * OnDestroy. On enable, the TextManager message is resolved before the base enable runs.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;

/// <summary>
/// Draws text in a bitmap font (the UIFont of its UIFontStyle), one line per "\n". The text is set
/// directly or comes from TextManager by TextManagerMessage. Its size is the style's size times
/// FontScale, in layout units; FontColour tints it and colour markup in the text overrides that.
/// </summary>
public class UITextBlock : UIElement
{
	public enum TextHorizontalAlignmentType
	{
		Left,
		Center,
		Right
	}

	[SerializeField] protected string text = string.Empty;
	[SerializeField] protected string textManagerMessage = string.Empty;
	[SerializeField] protected UIFontStyle fontStyle;
	[SerializeField] protected float fontScale = 1f;
	[SerializeField] protected Color fontColour = Color.white;
	[SerializeField] protected TextHorizontalAlignmentType textHorizontalAlignment = TextHorizontalAlignmentType.Left;

	/// <summary>
	/// Font size in layout units when there is no style.
	/// </summary>
	static readonly float defaultFontSize = 16f;

	private Mesh mesh;
	private Material material;
	/// <summary>
	/// The font material that the current copy was made from; BuildMesh compares it with the font's
	/// material so that a change of font makes a new copy.
	/// </summary>
	private Material materialSource;
	private MeshFilter meshFilter;
	private MeshRenderer meshRenderer;

	/// <summary>
	/// Setting the text validates it first, so a value that validates to the current text changes
	/// nothing.
	/// </summary>
	public string Text
	{
		get { return text; }
		set
		{
			UIFont.ValidateString(ref value);
			if (text != value)
			{
				text = value;
				NotifyPropertyChanged("Text");
			}
		}
	}

	/// <summary>
	/// A TextManager key; the text becomes its message whenever the key is set and whenever the
	/// element is enabled.
	/// </summary>
	public string TextManagerMessage
	{
		get { return textManagerMessage; }
		set
		{
			if (textManagerMessage != value)
			{
				textManagerMessage = value ?? string.Empty;
				NotifyPropertyChanged("TextManagerMessage");
			}
		}
	}

	public UIFontStyle FontStyle
	{
		get { return fontStyle; }
		set
		{
			if (fontStyle != value)
			{
				fontStyle = value;
				NotifyPropertyChanged("FontStyle");
			}
		}
	}

	public float FontScale
	{
		get { return fontScale; }
		set
		{
			if (fontScale != value)
			{
				fontScale = value;
				NotifyPropertyChanged("FontScale");
			}
		}
	}

	public Color FontColour
	{
		get { return fontColour; }
		set
		{
			if (fontColour != value)
			{
				fontColour = value;
				NotifyPropertyChanged("FontColour");
			}
		}
	}

	public TextHorizontalAlignmentType TextHorizontalAlignment
	{
		get { return textHorizontalAlignment; }
		set
		{
			if (textHorizontalAlignment != value)
			{
				textHorizontalAlignment = value;
				NotifyPropertyChanged("TextHorizontalAlignment");
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();

		if ((propertyChangedSubscriberFlags & PropertyChangedSubscriberFlags.UITextBlock) == 0)
		{
			// Each handler gets the changed element as x, so one registration under this flag bit
			// serves every text block.
			new PropertyChangedSubscriber<UITextBlock>("Text").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Mesh));
			new PropertyChangedSubscriber<UITextBlock>("TextManagerMessage").Do(x => x.UpdateTextFromManager());
			new PropertyChangedSubscriber<UITextBlock>("FontStyle").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Mesh));
			new PropertyChangedSubscriber<UITextBlock>("FontScale").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Mesh));
			new PropertyChangedSubscriber<UITextBlock>("FontColour").Do(x => x.Invalidate(InvalidateFlags.Colour));
			new PropertyChangedSubscriber<UITextBlock>("TextHorizontalAlignment").Do(x => x.Invalidate(InvalidateFlags.Mesh));
			propertyChangedSubscriberFlags |= PropertyChangedSubscriberFlags.UITextBlock;
		}
	}

	protected override void OnEnable()
	{
		// The text is resolved before base.OnEnable, so the text change and its invalidation come
		// before the base enable runs.
		UpdateTextFromManager();
		base.OnEnable();
	}

	protected override void OnDestroy()
	{
		if (mesh)
		{
			Destroy(mesh);
			mesh = null;
		}
		if (material)
		{
			Destroy(material);
			material = null;
		}
		base.OnDestroy();
	}

	/// <summary>
	/// An empty key, or a key whose message is empty, leaves the text as it is.
	/// </summary>
	void UpdateTextFromManager()
	{
		if (!string.IsNullOrEmpty(textManagerMessage))
		{
			string resolved = TextManager.Msg(textManagerMessage);
			if (!string.IsNullOrEmpty(resolved))
			{
				// The text is set through the Text property so that it is validated and the change
				// is notified like any other.
				Text = resolved;
			}
		}
	}

	/// <summary>
	/// The style's font, given the glyphs of the current definition on first use.
	/// </summary>
	UIFont Font()
	{
		UIFont font = fontStyle != null ? fontStyle.font : null;
		// Init runs only when the font has neither info nor material; a font that has just one of
		// them is left as it is, and BuildMesh then draws nothing.
		if (font != null && font.FontInfo == null && font.FontMaterial == null)
		{
			font.Init(UIManager.Definition);
		}
		return font;
	}

	/// <summary>
	/// The font size in pixels.
	/// </summary>
	float PixelSize()
	{
		// For example, a style size of 16, a FontScale of 1.5 and a DefinitionScalar of 2 give 48
		// pixels.
		return (fontStyle != null ? fontStyle.size : defaultFontSize) * fontScale * UIManager.DefinitionScalar;
	}

	protected override Size MeasureOverride(Size constraintSize)
	{
		// The constraint is not passed on, so the text is never wrapped to fit the space it is
		// given.
		return UIFont.MeasureString(Font(), text, PixelSize());
	}

	protected override void BuildMesh(UIClipper.ClipStatus clipStatus)
	{
		UIFont font = Font();
		if (mesh == null)
		{
			mesh = new Mesh();
			mesh.MarkDynamic();
		}
		if (meshFilter == null)
		{
			meshFilter = gameObject.GetOrAddComponent<MeshFilter>();
		}
		if (meshRenderer == null)
		{
			meshRenderer = gameObject.GetOrAddComponent<MeshRenderer>();
		}
		// The mesh is cleared and assigned before the early return, so a hidden, fully clipped or
		// fontless block shows nothing instead of its old glyphs.
		mesh.Clear();
		meshFilter.mesh = mesh;
		if (font == null || font.FontInfo == null || font.FontMaterial == null || clipStatus == UIClipper.ClipStatus.Total || !GetIsVisibleInHierarchy())
		{
			return;
		}
		// This element owns its copy of the font material; when the font's material changes, the
		// old copy is destroyed before a new one is made.
		if (material == null || materialSource != font.FontMaterial)
		{
			if (material != null)
			{
				Destroy(material);
			}
			materialSource = font.FontMaterial;
			material = new Material(materialSource);
		}
		meshRenderer.sharedMaterial = material;

		// Only a partly clipped block needs the polygon, which is converted into this element's
		// space; otherwise null is passed.
		Vector2[] clipPolygon = clipStatus == UIClipper.ClipStatus.Partial ? UIClipper.ConvertClipPolygonToClipSpace(this, UIManager.GetClipPolygon()) : null;
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<Color> colours = new List<Color>();
		List<int> triangles = new List<int>();

		float pixelSize = PixelSize();
		// Glyph metrics are stored at the font's own size; a font of size 32 drawn at 48 pixels
		// scales each glyph by 1.5.
		float glyphScale = pixelSize / font.FontInfo.size;
		float lineHeight = font.LineHeight(pixelSize);
		Vector2 pivot = PivotOffset();
		// Declared outside the line loop, so a colour tag stays in effect on the lines after it.
		Color colour = fontColour;
		string[] lines = text.Split('\n');
		for (int l = 0; l < lines.Length; l++)
		{
			string line = lines[l];
			float lineWidth = UIFont.MeasureString(font, line, pixelSize).width;
			float x = 0f;
			switch (textHorizontalAlignment)
			{
				case TextHorizontalAlignmentType.Center:
					// With a render width of 200 and a line width of 120, the line starts at x 40.
					x = (_renderSize.width - lineWidth) * 0.5f;
					break;
				case TextHorizontalAlignmentType.Right:
					x = _renderSize.width - lineWidth;
					break;
			}
			float y = l * lineHeight;
			for (int i = 0; i < line.Length; i++)
			{
				Color tagColour;
				int tag = UIFont.ParseColourTag(line, i, out tagColour);
				// A positive result is the length of the tag; adding tag minus 1 lets the loop's
				// own step land just past the tag, and the tag characters make no quad and take no
				// advance.
				if (tag > 0)
				{
					colour = tagColour;
					i += tag - 1;
					continue;
				}
				UIFont.Glyph glyph = font.FontInfo.Find(line[i]);
				if (glyph != null)
				{
					float gx = x + glyph.xOffset * glyphScale - pivot.x;
					float gy = y + glyph.yOffset * glyphScale - pivot.y;
					Vector2[] quad = new Vector2[] { new Vector2(gx, gy), new Vector2(gx + glyph.width * glyphScale, gy), new Vector2(gx + glyph.width * glyphScale, gy + glyph.height * glyphScale), new Vector2(gx, gy + glyph.height * glyphScale) };
					Vector2[] quadUVs = new Vector2[] { new Vector2(glyph.uv.xMin, glyph.uv.yMin), new Vector2(glyph.uv.xMax, glyph.uv.yMin), new Vector2(glyph.uv.xMax, glyph.uv.yMax), new Vector2(glyph.uv.xMin, glyph.uv.yMax) };
					Vector3[] clippedVertices;
					Vector2[] clippedUVs;
					int[] clippedTriangles;
					UIClipper.ClipVertices(quad, quadUVs, clipPolygon, out clippedVertices, out clippedUVs, out clippedTriangles, false, false);
					// Null means the glyph was clipped away entirely. The clipped triangle indices
					// count from this quad's first vertex, so they are offset by the vertex count
					// before it.
					if (clippedVertices != null)
					{
						int first = vertices.Count;
						vertices.AddRange(clippedVertices);
						uvs.AddRange(clippedUVs);
						for (int c = 0; c < clippedVertices.Length; c++)
						{
							colours.Add(colour);
						}
						foreach (int index in clippedTriangles)
						{
							triangles.Add(first + index);
						}
					}
				}
				// The advance is added even when the font has no glyph for a character, so that
				// character still takes up space.
				x += font.Advance(line[i], pixelSize);
			}
		}
		// The skew is applied once, to every vertex of the finished text.
		if (renderTransform.skew != Vector2.zero)
		{
			SkewVertices(renderTransform.skew, vertices);
		}
		mesh.vertices = vertices.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.colors = colours.ToArray();
		mesh.triangles = triangles.ToArray();
	}
}
