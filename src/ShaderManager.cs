/*
 * A singleton that collects trail quads and draws them with immediate-mode GL; it also sets the
 * global shader LOD and warms shader variants. Each Trail writes four vertices and colours into
 * the slot for the current trail count, then calls NextTrail. LateUpdate freezes that count,
 * capped at 50, for OnPostRender to draw, and zeroes it for the next frame.
 */
using UnityEngine;

//========================================================================
//========================================================================
public sealed class ShaderManager : MonoSingletonAuto<ShaderManager>
{
	private const int maxTrails = 50;

	private bool 			warned = false;
	private FogMode 		warmupFogMode;
	private GameObject		trailObj; 
	private Material		instanceMaterial;
	/// <summary>
	/// Trail t uses slots 4t to 4t+3. Slots 0 and 1 are the head edge, and slots 2 and 3 are the
	/// tail edge.
	/// </summary>
	private Vector3 []		vertices 	= new Vector3[maxTrails * 4];
	private Color []		meshColors 	= new Color[maxTrails * 4];
	/// <summary>
	/// Counts the trails submitted this frame. It keeps rising past 50, but writes for trails
	/// beyond the 50th are dropped.
	/// </summary>
	private int				numTrails;
	private int				numTrailsToRender;

	//========================================================================
	// display list of shaders
	//========================================================================
	private void DebugLogShaders()
	{
		Shader [] shaders = Resources.FindObjectsOfTypeAll(typeof(Shader)) as Shader[];
	    uint count = 0;
	    
	    foreach (Shader shader in shaders)
	    {
	        count += 1;
			if (!shader.name.StartsWith("ZALVATIA"))
				continue;
	    }
	}
	
	//========================================================================
	//========================================================================
	public override void OnCreate()
	{
		warmupFogMode	= RenderSettings.fogMode;
		warned			= false;
	}
	
	//========================================================================
	//========================================================================
	public void WarmupShaderVariantCollection(string key)
	{	
		// Applies the same fog mode that LightingPreset sets, then warms up the collection fetched
		// by key.
		RenderSettings.fogMode = FogMode.ExponentialSquared;
		warmupFogMode = RenderSettings.fogMode;
		warned = false;
		
		ShaderVariantCollection coll = MonoSingleton<GameResourceHolder>.Instance.GetShaderVariantCollection (key);
		coll.WarmUp(); // load them all
	}
	
	//========================================================================
	//========================================================================
	void Update()
	{
	}
	
	//========================================================================
	//========================================================================
	void LateUpdate()
	{
		// LateUpdate runs after every Update, so all of the frame's trails are counted before the
		// count is latched and reset.
		UpdateTrailRenderIndex();
	}

	//========================================================================
	//========================================================================
	public void SetGlobalMaximumLOD(int level)
	{
		// Caps the LOD for all shaders, so subshaders above this level are skipped.
		Shader.globalMaximumLOD = level;
	}

	//========================================================================
	//========================================================================
	public void SetVertexPosition(int index, Vector3 vert)
	{
		// Once 50 trails are stored, further vertices are ignored. The index must be 0 to 3.
		if (numTrails < maxTrails)
			vertices[numTrails * 4 + index] = vert;
	}
	
	//========================================================================
	//========================================================================
	public void SetVertexColour(int index, Color col)
	{
		if (numTrails < maxTrails)
			meshColors[numTrails * 4 + index] = col;
	}
	
	//========================================================================
	//========================================================================
	public void OnPostRender()
	{
		// Unity calls this after a camera renders when the component sits on that camera's object.
		// Nothing is drawn until a trail material has been set.
		if (instanceMaterial != null)
		{
			instanceMaterial.SetPass(0);
		    // Vertices are emitted in the order 0, 1, 3, 2 so the quad winds around its edge: head
		    // top, head bottom, tail bottom, tail top, with U running from 0 at the head to 1 at
		    // the tail.
		    GL.Begin(GL.QUADS);
			for (int i = 0; i < numTrailsToRender; i++)
			{	
				GL.TexCoord2(0f, 0f);
				GL.Color(meshColors[i * 4]);
				GL.Vertex3(vertices[i * 4].x,   vertices[i * 4].y,   vertices[i * 4].z);
			
				GL.TexCoord2(0f, 1f);				
				GL.Color(meshColors[i * 4 + 1]);	
	    		GL.Vertex3(vertices[i * 4 + 1].x, vertices[i * 4 + 1].y, vertices[i * 4 + 1].z);
				
				GL.TexCoord2(1f, 1f);							
				GL.Color(meshColors[i * 4 + 3]);
	    		GL.Vertex3(vertices[i * 4 + 3].x, vertices[i * 4 + 3].y, vertices[i * 4 + 3].z);
				
				GL.TexCoord2(1f, 0f);
				GL.Color(meshColors[i * 4 + 2]);
	    		GL.Vertex3(vertices[i * 4 + 2].x, vertices[i * 4 + 2].y, vertices[i * 4 + 2].z);
			}
		    GL.End();
		}
	}
	
	//========================================================================
	//========================================================================
	private void UpdateTrailRenderIndex()
	{
		// For example, 57 trails in a frame draws 50, and the count restarts at 0.
		numTrailsToRender = numTrails;
		if (numTrailsToRender > maxTrails)
			numTrailsToRender = maxTrails;
		numTrails = 0;
	}

	//========================================================================
	//========================================================================
	public void NextTrail()
	{
		numTrails++;
	}

	//========================================================================
	//========================================================================
	public void SetTrailMaterial(Material mat)
	{
		instanceMaterial = mat;
	}

	//========================================================================
	//========================================================================
	void OnDestroy()
	{
	}
}
