/*
 * Draws a short ribbon behind a moving object by feeding one quad per frame to ShaderManager. Each
 * frame the transform's pose goes into a 64-slot ring. The quad spans from the current pose to the
 * pose a few frames back, with the lag set by lifeTime. The colour and width of the far edge
 * follow that point's age, and the pooling hooks restart the ring without reallocating it.
 */
using UnityEngine;

//========================================================================
[System.Serializable]
public sealed class TrailProperties
{
	/// <summary>
	/// In seconds. A value of 0.15 gives lifeTimeRatio 6.67, so the tail lags 6 frames behind the
	/// head.
	/// </summary>
	public float            lifeTime   = 0.15f;
	
	public void CopyFrom(TrailProperties rhs)
	{
		this.lifeTime   = rhs.lifeTime;
	}
};

//========================================================================
//========================================================================
public sealed class Trail : MonoBehaviour,
                            IPoolRecycleable
{
	private const int pointRingSize = 64;
	
	public  Material material;
	public  TrailProperties properties = new TrailProperties();
	public  Color[]  colors;
	public  float[]  widths;

	/// <summary>
	/// A snapshot of properties taken in WarmStart, so inspector edits apply only on the next
	/// restart.
	/// </summary>
	private TrailProperties workProperties = new TrailProperties();
	private Matrix4x4  mat; 
	private int	pointRingFrame;
    private Point[] pointRing;
	private float	lifeTimeRatio = 1;

	//========================================================================
	//========================================================================
	public struct Point
	{
		public float		timeCreated;
		
   		public Vector3 		position;
   		public Quaternion 	rotation;
   		
		public float timeAlive   { get { return Time.time - timeCreated; } }

		public void Init(Vector3 position, Quaternion rotation, float time)
		{
			this.position = position;
			this.rotation = rotation;
			this.timeCreated = time;
		}
		
		public void update(Transform trans)
		{
			position = trans.position;
			rotation = trans.rotation;
			timeCreated = Time.time;
		}
	}
	
	//========================================================================
	//========================================================================
	void IPoolRecycleable.PoolObject_Warmup()
	{
		
	}
	
	//========================================================================
	//========================================================================
	private void Awake()
	{
		// ShaderManager holds a single material, so the last trail to wake sets it for all trails.
		MonoSingletonAuto<ShaderManager>.Instance.SetTrailMaterial(material);
		Transform trans = transform;
		
		Vector3 	pos = trans.position;
		Quaternion 	rot = trans.rotation;
        float		tim = Time.time;
				
        pointRing = new Point[pointRingSize];
 		for (int i = 0; i < pointRingSize; i++)
		{
			pointRing[i].Init(pos, rot, tim);
		}
		
		WarmStart();
	}

	//========================================================================
	//========================================================================
	void OnDestroy()
	{
	}
	
	//========================================================================
	//========================================================================
    private void WarmStart()
	{
		workProperties.CopyFrom(properties);
		
		lifeTimeRatio = 1f / workProperties.lifeTime;

		// Restarting at 0 keeps the tail on slot 0 for the first six frames, because showIndex
		// clamps to 0.
		pointRingFrame = 0;
        pointRing[0].update(transform);
	}

	//========================================================================
	//========================================================================
	public void PoolObject_Start()
	{
		WarmStart();
	}

	//========================================================================
	//========================================================================
	public void PoolObject_OnDestroy()
	{
	}
	
	//========================================================================
	//========================================================================
	void Update()
	{
		pointRingFrame++;
		// The ring is circular: the head wraps back to slot 0 after slot 63.
		int index = pointRingFrame % pointRingSize;
		// With ratio 6 at frame 100, index is 36 and showIndex is 94 % 64 = 30. The lag never
		// exceeds 63, so the head's slot is never also the tail's.
		int showIndex = Mathf.Max(0, pointRingFrame - Mathf.Min(pointRingSize - 1, (int)lifeTimeRatio)) % pointRingSize;
        pointRing[index].update(transform);
 		
		// The head edge is the current pose, offset by half the first width up and down along
		// local Y.
		mat.SetTRS(transform.position, transform.rotation, Vector3.one);			
		MonoSingletonAuto<ShaderManager>.Instance.SetVertexPosition(0, mat.MultiplyPoint3x4(new Vector3(0, widths[0] * 0.5f, 0)));
		MonoSingletonAuto<ShaderManager>.Instance.SetVertexPosition(1, mat.MultiplyPoint3x4(new Vector3(0, -widths[0] * 0.5f, 0)));
		MonoSingletonAuto<ShaderManager>.Instance.SetVertexColour(0, colors[0]);
		MonoSingletonAuto<ShaderManager>.Instance.SetVertexColour(1, colors[0]);

        // timeAlive reads Time.time, so the fade follows real age, while the choice of slot
        // follows the frame count.
        var point = pointRing[showIndex];
		// At 60 fps six frames is 0.1 s, giving an alpha of about 0.67. The 0.99 cap keeps the
		// gradient index below the last entry.
		float alpha = Mathf.Min(point.timeAlive   * lifeTimeRatio, 0.99f);

		Color col;
		if (colors.Length == 0)
			col = Color.Lerp( Color.white, Color.clear, alpha);
		else if (colors.Length == 1)
			col = Color.Lerp( colors[0], Color.clear, alpha);
		else if (colors.Length == 2)
			col = Color.Lerp(colors[0], colors[1], alpha);
		else
		{
			// With three colours and alpha 0.6, m is 1.2, so colours 1 and 2 are mixed at 0.2.
			float m = alpha * (colors.Length-1);
			int c = (int)Mathf.Floor(m);
			float p = Mathf.InverseLerp(c, c+1, m);
			col = Color.Lerp(colors[c], colors[c+1], p);
		}
		
		float width;
		if (widths.Length == 0)
			width = 1f;
		else if (widths.Length == 1)
			width = widths[0];
		else if (widths.Length == 2)
			width = Mathf.Lerp(widths[0], widths[1], alpha);
		else
		{
			float w = alpha * (widths.Length-1);
			int wp = (int)Mathf.Floor(w);
			float wt = Mathf.InverseLerp(wp, wp+1, w);
			width = Mathf.Lerp(widths[wp], widths[wp+1], wt);
		}
		
		// The tail edge uses the aged point's pose and width. NextTrail must come after all four
		// vertices are set.
		mat.SetTRS(point.position, point.rotation, Vector3.one);
		MonoSingletonAuto<ShaderManager>.Instance.SetVertexPosition(2, mat.MultiplyPoint3x4(new Vector3( 0, width * 0.5f, 0)));
		MonoSingletonAuto<ShaderManager>.Instance.SetVertexPosition(3, mat.MultiplyPoint3x4(new Vector3( 0, -width * 0.5f, 0)));		
		MonoSingletonAuto<ShaderManager>.Instance.SetVertexColour(2, col);
		MonoSingletonAuto<ShaderManager>.Instance.SetVertexColour(3, col);
		MonoSingletonAuto<ShaderManager>.Instance.NextTrail();
	}
}
