/*
 * Builds a single-quad mesh and assigns it to the object's MeshFilter; the quad is sized and
 * UV-mapped either to a whole texture or to one named sprite of an atlas. Awake and UpdateMesh
 * both rebuild it, in edit mode as well as play mode. CreatePlaneMesh reads UseAtlas, atlas,
 * atlasSprite and the Generated scale fields, and in atlas mode sets the renderer material. It
 * then sizes the quad from that material's texture.
 */
using UnityEngine;

[RequireComponent (typeof(MeshFilter))]
[RequireComponent (typeof(MeshRenderer))]
[ExecuteInEditMode]

public sealed class HUDImageQuad : MonoBehaviour
{
	private void Awake()
	{
		UpdateMesh ();
	}
	
	public void UpdateMesh()
	{
		MeshFilter mf = (MeshFilter)gameObject.GetComponent (typeof(MeshFilter));
		// Clearing the mesh first means a new one is always built, unless UseAtlas is true with no
		// atlas set; in that case the filter is left empty.
		mf.sharedMesh = null;
		if (mf != null && mf.sharedMesh == null && UseAtlas == false)
		{
			atlas = null;
			mf.sharedMesh = CreatePlaneMesh ();
		}
		else if (mf != null && mf.sharedMesh == null && atlas != null && UseAtlas == true)
		{
			mf.sharedMesh = CreatePlaneMesh ();
		}
	}
	
	
	public UIAtlas atlas;
	public string atlasSprite = string.Empty;
	public bool UseAtlas = false;
	
	public Material AtlasOverrideMaterial;
	
	public float GeneratedScaleX = 1f;
	public float GeneratedScaleY = 1f;
	
	private float ScaleX = 1f;
	private float ScaleY = 1f;
	
	private Mesh CreatePlaneMesh ()
	{
		bool true1 = true;
		
		UIAtlas.SpriteUVs lUV = new UIAtlas.SpriteUVs();

		ScaleX = GeneratedScaleX;
		ScaleY = GeneratedScaleY;
		
		if (UseAtlas == false)
		{
			lUV.left = 0f;
			lUV.right = 1f;
			
			lUV.top = 0f;
			lUV.bottom = 1f;
			
			lUV.width = 1f;
			lUV.height = 1f;
		}
		else if (UseAtlas == true1)
		{
			lUV = atlas.GetNamedSpriteUVs(atlasSprite);
			
			GetComponent<Renderer>().sharedMaterial = atlas.GetActiveMaterial(true);
			if (AtlasOverrideMaterial != null)
			{
				Material newMat = new Material(AtlasOverrideMaterial);
				GetComponent<Renderer>().sharedMaterial = newMat;
				GetComponent<Renderer>().sharedMaterial.mainTexture = atlas.GetActiveMaterial(true).mainTexture;
			}
			
			if (UIManager.Definition == UIDefinition.HD)
			{
				ScaleX *= 0.5f;
				ScaleY *= 0.5f;
			}
		}
		
		float width = 1f;
		float height = 1f;
		float x = 0f;
		float y = 0f;
		
		Material mat = GetComponent<Renderer>().sharedMaterial;
		
		if (mat != null)
		{
			Texture2D tex = mat.mainTexture as Texture2D;
			
			if (tex != null)
			{
				// Sprite size in pixels: a sprite 0.25 wide on a 1024-pixel texture gives 256.
				// With no material or texture, the quad keeps the 1-pixel default.
				width = Mathf.RoundToInt(lUV.width * tex.width);
				height = Mathf.RoundToInt(lUV.height * tex.height);
			}
		}

		Mesh mesh = new Mesh();
		mesh.hideFlags = HideFlags.DontSave;
		
		// Half extents at 100 pixels per unit: 256 pixels at scale 1 gives x = 1.28, and at the HD
		// scale of 0.5 gives 0.64.
		x = (width * ScaleX)/100f/2f;
		y = (height * ScaleY)/100f/2f;
		
		Vector3[] vertices = new Vector3[] 
		{
		    new Vector3(-x, y, 0.0f),
		    new Vector3(x, y, 0.0f),
		    new Vector3(-x, -y, 0.0f),
		    new Vector3(x, -y, 0.0f),
		};
			
		// V is flipped because top and bottom count down from the texture's top edge; in
		// full-texture mode, top 0 maps to v = 1.
		Vector2[] uvs = new Vector2[]
		{
		    new Vector2(lUV.left,1 - lUV.top),
		    new Vector2(lUV.right,1 - lUV.top),
		    new Vector2(lUV.left,1 - lUV.bottom),
		    new Vector2(lUV.right,1 - lUV.bottom),
		};
			
		int[] tri = new int[] 
		{
		    0, 1, 2,
		    2, 1, 3,
		};
		
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.triangles = tri;
		
		return mesh;
	}
}
