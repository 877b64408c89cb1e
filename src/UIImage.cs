/*
 * Draws an image as one quad mesh on the element's own MeshFilter and MeshRenderer. The property
 * setters only raise change notifications, and the subscribers registered in Awake turn them into
 * Measure, Mesh or Colour invalidations for the base element to act on. MeasureOverride reports
 * the natural size, and BuildMesh creates the mesh, the components and a private copy of the
 * source material on first use, then fills in the quad. ReleaseMeshObjects destroys all of these,
 * either from OnDestroy or from ReleaseAtlasReferences, and the next BuildMesh makes them again.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;

/// <summary>
/// Draws a picture on a quad: a sprite of an atlas, or a whole material. Its natural size is the
/// sprite's size in pixels. FillAmount shows the left part only (0 to 1), TintColour tints the
/// material and VertexColour the vertices.
/// </summary>
public class UIImage : UIElement, IAtlas
{
	public enum ImageType
	{
		Atlas,
		Material
	}

	[SerializeField] protected ImageType type = ImageType.Atlas;
	[SerializeField] protected UIAtlas atlas;
	[SerializeField] protected string atlasSprite = string.Empty;
	[SerializeField] protected Material imageMaterial;
	[SerializeField] protected Color tintColour = Color.white;
	[SerializeField] protected Color vertexColour = Color.white;
	[SerializeField] protected float fillAmount = 1f;

	/// <summary>
	/// These are created lazily by BuildMesh and destroyed only by ReleaseMeshObjects.
	/// materialSource records which source material the private copy in material was made from.
	/// </summary>
	private Mesh mesh;
	private Material material;
	private Material materialSource;
	private MeshFilter meshFilter;
	private MeshRenderer meshRenderer;

	public ImageType Type
	{
		get { return type; }
		set
		{
			if (type != value)
			{
				type = value;
				NotifyPropertyChanged("Type");
			}
		}
	}

	public UIAtlas Atlas
	{
		get { return atlas; }
		set
		{
			if (atlas != value)
			{
				atlas = value;
				NotifyPropertyChanged("Atlas");
			}
		}
	}

	public string AtlasSprite
	{
		get { return atlasSprite; }
		set
		{
			if (atlasSprite != value)
			{
				atlasSprite = value;
				NotifyPropertyChanged("AtlasSprite");
			}
		}
	}

	public Material ImageMaterial
	{
		get { return imageMaterial; }
		set
		{
			if (imageMaterial != value)
			{
				imageMaterial = value;
				NotifyPropertyChanged("ImageMaterial");
			}
		}
	}

	public Color TintColour
	{
		get { return tintColour; }
		set
		{
			if (tintColour != value)
			{
				tintColour = value;
				NotifyPropertyChanged("TintColour");
			}
		}
	}

	public Color VertexColour
	{
		get { return vertexColour; }
		set
		{
			if (vertexColour != value)
			{
				vertexColour = value;
				NotifyPropertyChanged("VertexColour");
			}
		}
	}

	/// <summary>
	/// The shown fraction of the picture from its left edge, clamped to 0..1.
	/// </summary>
	public float FillAmount
	{
		get { return fillAmount; }
		set
		{
			// The value is clamped before the comparison, so setting 1.5 while fillAmount is
			// already 1 becomes 1 and raises no notification.
			value = Mathf.Clamp01(value);
			if (fillAmount != value)
			{
				fillAmount = value;
				NotifyPropertyChanged("FillAmount");
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();

		// The subscribers are registered only while the UIImage bit is unset, and the bit is set
		// straight afterwards so later Awake calls skip this block.
		if ((propertyChangedSubscriberFlags & PropertyChangedSubscriberFlags.UIImage) == 0)
		{
			// Type, atlas, sprite and material can change the natural size, so they invalidate
			// Measure as well as Mesh. Tint affects only the material colour, while vertex colour
			// and fill affect only the mesh.
			new PropertyChangedSubscriber<UIImage>("Type").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Mesh));
			new PropertyChangedSubscriber<UIImage>("Atlas").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Mesh));
			new PropertyChangedSubscriber<UIImage>("AtlasSprite").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Mesh));
			new PropertyChangedSubscriber<UIImage>("ImageMaterial").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Mesh));
			new PropertyChangedSubscriber<UIImage>("TintColour").Do(x => x.Invalidate(InvalidateFlags.Colour));
			new PropertyChangedSubscriber<UIImage>("VertexColour").Do(x => x.Invalidate(InvalidateFlags.Mesh));
			new PropertyChangedSubscriber<UIImage>("FillAmount").Do(x => x.Invalidate(InvalidateFlags.Mesh));
			propertyChangedSubscriberFlags |= PropertyChangedSubscriberFlags.UIImage;
		}
	}

	protected override void OnDestroy()
	{
		ReleaseMeshObjects();
		base.OnDestroy();
	}

	/// <summary>
	/// The material the picture is drawn with: the atlas's, or the image material.
	/// </summary>
	Material SourceMaterial()
	{
		if (type == ImageType.Atlas)
		{
			// Returns null when no atlas is set, and BuildMesh then draws nothing.
			return atlas != null ? atlas.GetActiveMaterial(true) : null;
		}
		return imageMaterial;
	}

	protected override Size MeasureOverride(Size constraintSize)
	{
		if (type == ImageType.Atlas)
		{
			if (atlas != null)
			{
				UIAtlas.SpriteUVs uvs = atlas.GetNamedSpriteUVs(atlasSprite);
				if (uvs != null)
				{
					return atlas.GetSizeInPixels(uvs);
				}
			}
			// In Atlas mode, a missing atlas or an unknown sprite name measures as zero size.
			return new Size();
		}
		// In Material mode, the size is the main texture's pixel size, but only when that texture
		// is a Texture2D; otherwise it is zero.
		Texture2D texture = imageMaterial != null ? imageMaterial.mainTexture as Texture2D : null;
		return texture != null ? new Size(texture.width, texture.height) : new Size();
	}

	protected override void BuildMesh(UIClipper.ClipStatus clipStatus)
	{
		Material source = SourceMaterial();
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
		// sourceless image shows an empty mesh rather than its previous quad.
		mesh.Clear();
		meshFilter.mesh = mesh;
		if (source == null || clipStatus == UIClipper.ClipStatus.Total || !GetIsVisibleInHierarchy())
		{
			return;
		}

		// The copy is reused while the source stays the same. When the atlas or material changes,
		// the old copy is destroyed before the new one is made, so copies do not pile up.
		if (material == null || materialSource != source)
		{
			if (material != null)
			{
				Destroy(material);
			}
			material = new Material(source);
			materialSource = source;
		}
		material.SetColor("_TintColor", tintColour * 0.5f);
		meshRenderer.sharedMaterial = material;

		// The picture's uv rectangle: an atlas sprite's, or the whole texture.
		float u0 = 0f, u1 = 1f, v0 = 0f, v1 = 1f;
		if (type == ImageType.Atlas)
		{
			// The atlas cannot be null here, because in Atlas mode a non-null source needs an
			// atlas. An unknown sprite returns with the mesh still empty.
			UIAtlas.SpriteUVs uvs = atlas.GetNamedSpriteUVs(atlasSprite);
			if (uvs == null)
			{
				return;
			}
			u0 = uvs.left;
			u1 = uvs.right;
			v0 = uvs.top;
			v1 = uvs.bottom;
		}
		// Example: with u0 = 0.2, u1 = 0.6 and a fill of 0.5, u1 becomes 0.4, which matches x1
		// covering half the width.
		u1 = u0 + (u1 - u0) * fillAmount;

		// The quad in clip space: origin at the pivot, y down.
		float x0 = -renderTransform.pivot.x * _renderSize.width;
		float y0 = -renderTransform.pivot.y * _renderSize.height;
		// Example: with pivot (0.5, 0.5) and a render size of 100 by 40 at full fill, the quad
		// runs from (-50, -20) to (50, 20).
		float x1 = x0 + _renderSize.width * fillAmount;
		float y1 = y0 + _renderSize.height;
		Vector2[] quad = new Vector2[] { new Vector2(x0, y0), new Vector2(x1, y0), new Vector2(x1, y1), new Vector2(x0, y1) };
		Vector2[] quadUVs = new Vector2[] { new Vector2(u0, v0), new Vector2(u1, v0), new Vector2(u1, v1), new Vector2(u0, v1) };

		Vector3[] vertices;
		Vector2[] meshUVs;
		int[] triangles;
		// Only Partial clipping passes a polygon, converted to this element's clip space. Total
		// has already returned, and other statuses pass null.
		UIClipper.ClipVertices(quad, quadUVs, clipStatus == UIClipper.ClipStatus.Partial ? UIClipper.ConvertClipPolygonToClipSpace(this, UIManager.GetClipPolygon()) : null,
			out vertices, out meshUVs, out triangles, false, false);
		// Null vertices mean the quad was cut away entirely, so the mesh stays empty.
		if (vertices == null)
		{
			return;
		}
		List<Vector3> skewed = new List<Vector3>(vertices);
		if (renderTransform.skew != Vector2.zero)
		{
			SkewVertices(renderTransform.skew, skewed);
		}
		Color[] colours = new Color[vertices.Length];
		for (int i = 0; i < colours.Length; i++)
		{
			colours[i] = vertexColour * 0.5f;
		}
		// Vertices are set before triangles so that the triangle indices refer to vertices the
		// cleared mesh already holds.
		mesh.vertices = skewed.ToArray();
		mesh.colors = colours;
		mesh.uv = meshUVs;
		mesh.triangles = triangles;
	}

	/// <summary>
	/// Drops the mesh, the material and the mesh components; the next BuildMesh makes them again.
	/// </summary>
	public void ReleaseAtlasReferences()
	{
		ReleaseMeshObjects();
		Invalidate(InvalidateFlags.Mesh);
	}

	void ReleaseMeshObjects()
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
		// Clearing materialSource makes the next BuildMesh make a fresh copy. The Unity bool
		// checks treat objects that are already destroyed as absent.
		materialSource = null;
		if (meshFilter)
		{
			Destroy(meshFilter);
			meshFilter = null;
		}
		if (meshRenderer)
		{
			Destroy(meshRenderer);
			meshRenderer = null;
		}
	}
}
