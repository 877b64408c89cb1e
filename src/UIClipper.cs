using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A decorator that clips its descendants to its own rectangle: each descendant is drawn whole,
/// not at all, or cut at the edge, as its ClipMethod and position say. Also holds the polygon
/// clipping used by the elements' BuildMesh.
/// </summary>
public class UIClipper : UIDecorator
{
	public enum ClipStatus
	{
		/// <summary>Wholly inside the clip rectangle, or not clipped.</summary>
		None,
		/// <summary>Crossing the edge: the geometry must be cut to the clip polygon.</summary>
		Partial,
		/// <summary>Wholly outside: nothing is drawn.</summary>
		Total
	}

	[SerializeField] protected bool clipChildren = true;

	public bool ClipsChildren
	{
		get { return clipChildren; }
	}

	/// <summary>
	/// This clipper's rectangle as a polygon in root space (pixels, y down), clockwise on screen
	/// from the top-left corner.
	/// </summary>
	internal Vector2[] ClipPolygon()
	{
		Rect r = Normalise(CalculateRenderRect());
		return new Vector2[]
		{
			new Vector2(r.xMin, r.yMin),
			new Vector2(r.xMax, r.yMin),
			new Vector2(r.xMax, r.yMax),
			new Vector2(r.xMin, r.yMax)
		};
	}

	/// <summary>
	/// How element, a descendant, is clipped against this clipper.
	/// </summary>
	internal ClipStatus GetClipStatus(UIElement element)
	{
		if (element.ClipMethod == ClipMethodType.None)
		{
			return ClipStatus.None;
		}
		Rect clip = Normalise(CalculateRenderRect());
		Rect r = Normalise(element.CalculateRenderRect());
		if (r.xMin >= clip.xMin && r.xMax <= clip.xMax && r.yMin >= clip.yMin && r.yMax <= clip.yMax)
		{
			return ClipStatus.None;
		}
		if (r.xMax < clip.xMin || r.xMin > clip.xMax || r.yMax < clip.yMin || r.yMin > clip.yMax)
		{
			return ClipStatus.Total;
		}
		return element.ClipMethod == ClipMethodType.Partial ? ClipStatus.Partial : ClipStatus.None;
	}

	/// <summary>
	/// A render rect (height measured upward) as an ordinary rectangle with y down.
	/// </summary>
	static Rect Normalise(Rect r)
	{
		float xMin = Mathf.Min(r.x, r.x + r.width);
		float xMax = Mathf.Max(r.x, r.x + r.width);
		float yMin = Mathf.Min(r.y, r.y - r.height);
		float yMax = Mathf.Max(r.y, r.y - r.height);
		return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
	}

	/// <summary>
	/// A polygon in root space (pixels, y down) mapped into element's own space: origin at its
	/// pivot, y down, the space its BuildMesh lays its quad out in. Null stays null.
	/// </summary>
	public static Vector2[] ConvertClipPolygonToClipSpace(UIElement element, Vector2[] polygon)
	{
		if (polygon == null)
		{
			return null;
		}
		Matrix4x4 toLocal = element.LocalToRootMatrix().inverse;
		Vector2[] result = new Vector2[polygon.Length];
		for (int i = 0; i < polygon.Length; i++)
		{
			Vector3 p = toLocal.MultiplyPoint3x4(new Vector3(polygon[i].x, polygon[i].y, 0f));
			result[i] = new Vector2(p.x, p.y);
		}
		return result;
	}

	/// <summary>
	/// Cuts the convex polygon vertices (with their uvs) to the convex clipPolygon, both in clip
	/// space, and gives it back as a triangle fan. The vertices come out in mesh space (y up) and
	/// the uvs with v mirrored, as the unclipped quads are built, unless keepClipSpaceY or
	/// keepUVs ask to leave them as they were. When nothing is left, all three outputs are null.
	/// </summary>
	public static void ClipVertices(Vector2[] vertices, Vector2[] uvs, Vector2[] clipPolygon, out Vector3[] meshVertices, out Vector2[] meshUVs, out int[] meshTriangles, bool keepClipSpaceY, bool keepUVs)
	{
		List<Vector2> points = new List<Vector2>(vertices);
		List<Vector2> coords = new List<Vector2>(uvs);
		if (clipPolygon != null && clipPolygon.Length >= 3)
		{
			// The clip polygon's winding decides which side of each edge is inside.
			float area = 0f;
			for (int i = 0; i < clipPolygon.Length; i++)
			{
				Vector2 a = clipPolygon[i];
				Vector2 b = clipPolygon[(i + 1) % clipPolygon.Length];
				area += a.x * b.y - b.x * a.y;
			}
			float sign = area >= 0f ? 1f : -1f;
			for (int e = 0; e < clipPolygon.Length && points.Count > 0; e++)
			{
				Vector2 a = clipPolygon[e];
				Vector2 b = clipPolygon[(e + 1) % clipPolygon.Length];
				List<Vector2> outPoints = new List<Vector2>();
				List<Vector2> outCoords = new List<Vector2>();
				for (int i = 0; i < points.Count; i++)
				{
					Vector2 p = points[i];
					Vector2 q = points[(i + 1) % points.Count];
					Vector2 pu = coords[i];
					Vector2 qu = coords[(i + 1) % points.Count];
					float dp = sign * Side(a, b, p);
					float dq = sign * Side(a, b, q);
					if (dp >= 0f)
					{
						outPoints.Add(p);
						outCoords.Add(pu);
					}
					if ((dp >= 0f) != (dq >= 0f))
					{
						float t = dp / (dp - dq);
						outPoints.Add(p + (q - p) * t);
						outCoords.Add(pu + (qu - pu) * t);
					}
				}
				points = outPoints;
				coords = outCoords;
			}
		}

		if (points.Count < 3)
		{
			meshVertices = null;
			meshUVs = null;
			meshTriangles = null;
			return;
		}

		meshVertices = new Vector3[points.Count];
		meshUVs = new Vector2[points.Count];
		for (int i = 0; i < points.Count; i++)
		{
			meshVertices[i] = new Vector3(points[i].x, keepClipSpaceY ? points[i].y : -points[i].y, 0f);
			meshUVs[i] = keepUVs ? coords[i] : new Vector2(coords[i].x, 1f - coords[i].y);
		}
		meshTriangles = new int[(points.Count - 2) * 3];
		for (int i = 0; i < points.Count - 2; i++)
		{
			meshTriangles[i * 3] = 0;
			meshTriangles[i * 3 + 1] = i + 1;
			meshTriangles[i * 3 + 2] = i + 2;
		}
	}

	static float Side(Vector2 a, Vector2 b, Vector2 p)
	{
		return (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
	}
}
