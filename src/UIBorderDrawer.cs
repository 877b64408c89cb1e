using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the geometry of a UIBorder: a solid rectangle or frame, a material quad, or a nine-slice
/// atlas sprite, cut to the clip polygon when partly clipped. The input rectangle is in clip space
/// (origin at the pivot, y down); the output is mesh space (y up).
/// </summary>
public sealed class UIBorderDrawer
{
	public sealed class DataIN
	{
		public UIAtlas atlas;
		public string atlasSprite;
		/// <summary>The frame thickness in pixels.</summary>
		public RectOffset border;
		public Color colour;
		/// <summary>Whether the middle of a frame or nine-slice is drawn.</summary>
		public bool fill;
		public bool generateUV2;
		public Material material;
		public Rect outer;
		public UIBorder.BorderType type;
	}

	public sealed class DataOUT
	{
		public List<Vector3> meshVertices = new List<Vector3>();
		public List<Color> meshColours = new List<Color>();
		public List<Vector2> meshUVs = new List<Vector2>();
		/// <summary>Each vertex's place across the whole border, 0 to 1, when asked for.</summary>
		public List<Vector2> meshUV2s = new List<Vector2>();
		public List<int> meshTriangles = new List<int>();
	}

	/// <summary>
	/// The clip polygon of the build in progress, in the element's clip space.
	/// </summary>
	Vector2[] clipPolygon;

	public void BuildMesh(UIElement element, UIClipper.ClipStatus clipStatus, DataIN dataIN, ref DataOUT dataOUT)
	{
		if (dataOUT == null)
		{
			dataOUT = new DataOUT();
		}
		if (clipStatus == UIClipper.ClipStatus.Total || dataIN.type == UIBorder.BorderType.None)
		{
			return;
		}
		clipPolygon = clipStatus == UIClipper.ClipStatus.Partial ? UIClipper.ConvertClipPolygonToClipSpace(element, UIManager.GetClipPolygon()) : null;

		Rect outer = dataIN.outer;
		RectOffset b = dataIN.border ?? new RectOffset();
		float[] xs = { outer.xMin, outer.xMin + b.left, outer.xMax - b.right, outer.xMax };
		float[] ys = { outer.yMin, outer.yMin + b.top, outer.yMax - b.bottom, outer.yMax };

		switch (dataIN.type)
		{
			case UIBorder.BorderType.Solid:
				if (dataIN.fill || (b.left == 0 && b.right == 0 && b.top == 0 && b.bottom == 0))
				{
					AddCell(dataIN, dataOUT, outer, new Rect(0f, 0f, 1f, 1f));
				}
				else
				{
					AddNine(dataIN, dataOUT, xs, ys, new float[] { 0f, 0f, 1f, 1f }, new float[] { 0f, 0f, 1f, 1f }, false);
				}
				break;

			case UIBorder.BorderType.Material:
				AddCell(dataIN, dataOUT, outer, new Rect(0f, 0f, 1f, 1f));
				break;

			case UIBorder.BorderType.NineSlice:
				if (dataIN.atlas != null)
				{
					UIAtlas.SpriteInfo info = dataIN.atlas.GetNamedSpriteInfo(dataIN.atlasSprite);
					UIAtlas.SpriteUVs uvs = dataIN.atlas.GetNamedSpriteUVs(dataIN.atlasSprite);
					if (info != null && uvs != null)
					{
						// The border fractions are of the sprite's size, so they map straight onto its uvs.
						float[] us = { uvs.left, uvs.left + uvs.width * info.borderLeft, uvs.right - uvs.width * info.borderRight, uvs.right };
						float[] vs = { uvs.top, uvs.top + uvs.height * info.borderTop, uvs.bottom - uvs.height * info.borderBottom, uvs.bottom };
						AddNine(dataIN, dataOUT, xs, ys, us, vs, dataIN.fill);
					}
				}
				break;
		}
		clipPolygon = null;
	}

	void AddNine(DataIN dataIN, DataOUT dataOUT, float[] xs, float[] ys, float[] us, float[] vs, bool centre)
	{
		for (int row = 0; row < 3; row++)
		{
			for (int col = 0; col < 3; col++)
			{
				if (row == 1 && col == 1 && !centre)
				{
					continue;
				}
				Rect cell = Rect.MinMaxRect(xs[col], ys[row], xs[col + 1], ys[row + 1]);
				if (cell.width <= 0f || cell.height <= 0f)
				{
					continue;
				}
				AddCell(dataIN, dataOUT, cell, Rect.MinMaxRect(us[col], vs[row], us[col + 1], vs[row + 1]));
			}
		}
	}

	void AddCell(DataIN dataIN, DataOUT dataOUT, Rect cell, Rect uv)
	{
		Vector2[] quad = { new Vector2(cell.xMin, cell.yMin), new Vector2(cell.xMax, cell.yMin), new Vector2(cell.xMax, cell.yMax), new Vector2(cell.xMin, cell.yMax) };
		Vector2[] quadUVs = { new Vector2(uv.xMin, uv.yMin), new Vector2(uv.xMax, uv.yMin), new Vector2(uv.xMax, uv.yMax), new Vector2(uv.xMin, uv.yMax) };
		Vector3[] v;
		Vector2[] u;
		int[] t;
		UIClipper.ClipVertices(quad, quadUVs, clipPolygon, out v, out u, out t, false, false);
		if (v == null)
		{
			return;
		}
		int first = dataOUT.meshVertices.Count;
		Rect outer = dataIN.outer;
		for (int i = 0; i < v.Length; i++)
		{
			dataOUT.meshVertices.Add(v[i]);
			dataOUT.meshUVs.Add(u[i]);
			dataOUT.meshColours.Add(dataIN.colour);
			if (dataIN.generateUV2)
			{
				float x = outer.width != 0f ? (v[i].x - outer.xMin) / outer.width : 0f;
				float y = outer.height != 0f ? (-v[i].y - outer.yMin) / outer.height : 0f;
				dataOUT.meshUV2s.Add(new Vector2(x, 1f - y));
			}
		}
		foreach (int index in t)
		{
			dataOUT.meshTriangles.Add(first + index);
		}
	}

	/// <summary>
	/// Forgets the clip polygon of an unfinished build; the drawer holds nothing else.
	/// </summary>
	public void OnDestroy()
	{
		clipPolygon = null;
	}
}
