/*
 * Draws a flickering bolt with a LineRenderer that runs in local space from this object's origin
 * to the target's local position. Movement fills random x and y offsets for each vertex, largest
 * at the middle and small at the ends. Update counts trailLife down one per frame from life*30,
 * spreading those offsets while colour and width fade. When trailLife runs out, the bolt restarts
 * straight with a new width and new offsets if enable is set; otherwise the renderer is hidden.
 * Start must run first, because Movement returns early until the arrays exist.
 */
using System;
using UnityEngine;

public class Lightning : MonoBehaviour
{
	public GameObject target;
	public bool arc;
	public float random;
	private UnityEngine.Vector3 targetPosition;
	private UnityEngine.Vector3 position;
	private UnityEngine.Vector3 distance;
	private int i;
	private UnityEngine.Vector3 startposition;
	private float[] randomValuesx;
	private float[] randomValuesy;
	public UnityEngine.Material material;
	public UnityEngine.Color c1 = UnityEngine.Color.white;
	public UnityEngine.Color c2 = UnityEngine.Color.white;
	public int lengthOfLineRenderer = 20;
	public float width = 0.2f;
	public bool enable = true;
	public float life = 1f;
	private float trailLife = 1f;
	public bool changecolor = true;
	public bool changeWidth = true;
	public float newwidth;
	private bool setup;
	private void Start()
	{
		this.newwidth = UnityEngine.Random.Range(this.width * 0.5f, this.width * 1.5f);
		UnityEngine.LineRenderer lineRenderer = base.gameObject.AddComponent<UnityEngine.LineRenderer>();
		lineRenderer.material = this.material;
		lineRenderer.SetColors(this.c1, this.c2);
		lineRenderer.SetWidth(this.width, this.width);
		lineRenderer.SetVertexCount(this.lengthOfLineRenderer);
		lineRenderer.useWorldSpace = false;
		this.targetPosition = this.target.transform.localPosition;
		this.randomValuesx = new float[this.lengthOfLineRenderer];
		this.randomValuesy = new float[this.lengthOfLineRenderer];
		this.setup = true;
		this.Movement();
	}
	private void Movement()
	{
		if (!this.setup)
		{
			return;
		}
		// The int overload excludes its upper bound, so each direction is -2, -1, 0 or 1, and 0
		// leaves that axis without jitter.
		int directionX = UnityEngine.Random.Range(-2, 2);
		int directionY = UnityEngine.Random.Range(-2, 2);
		float halfLength = this.lengthOfLineRenderer * 0.5f;
		// position is only ever zero, so this works out to half the target's distance from the
		// origin.
		float halfDistance = this.targetPosition.magnitude - this.position.magnitude;
		halfDistance *= 0.5f;
		for (int i = 0; i < this.lengthOfLineRenderer; i++)
		{
			// Tent-shaped weight: with 20 vertices, halfLength is 10, so vertex 0 gets 0, vertex
			// 10 gets 1 and vertex 19 gets 0.1.
			float falloff = i - halfLength;
			falloff = UnityEngine.Mathf.Abs(falloff);
			falloff = 1f - falloff / halfLength;
			this.randomValuesx[i] = UnityEngine.Random.Range(this.random * 0.6f, this.random) * falloff * halfDistance * directionX;
			if (!this.arc)
			{
				this.randomValuesy[i] = UnityEngine.Random.Range(this.random * 0.6f, this.random) * falloff * halfDistance * directionY;
			}
			else
			{
				// In arc mode y has no random sign, so every vertex bends to the same side.
				this.randomValuesy[i] = UnityEngine.Random.Range(this.random * 0.6f, this.random) * falloff * halfDistance;
			}
		}
	}
	private void OnEnable()
	{
		this.Movement();
	}
	private void Update()
	{
		// New offsets are drawn only when the target's squared distance drops by at least 0.3; a
		// target moving away just updates the endpoint.
		if (this.targetPosition.sqrMagnitude - this.target.transform.localPosition.sqrMagnitude >= 0.3f)
		{
			this.Movement();
			this.targetPosition = this.target.transform.localPosition;
		}
		else
		{
			this.targetPosition = this.target.transform.localPosition;
		}
		this.position = new UnityEngine.Vector3(0f, 0f, 0f);
		// Dividing by the vertex count minus one makes the last vertex land exactly on the target.
		this.distance = (this.targetPosition - this.position) / (this.lengthOfLineRenderer - 1);
		UnityEngine.LineRenderer lineRenderer = base.GetComponent<UnityEngine.LineRenderer>();
		// trailLife counts frames, not seconds; with life 1 a bolt lasts 30 Updates at any frame
		// rate.
		if (this.trailLife > 0f)
		{
			this.i = 0;
			this.startposition = this.position;
			while (this.i < this.lengthOfLineRenderer)
			{
				UnityEngine.Vector3 point = this.startposition;
				// The spread factor grows from 0 to 1 as the bolt ages: with life 1, trailLife 30
				// gives 0 and trailLife 15 gives 0.5.
				point.x += this.randomValuesx[this.i] * (1f - this.trailLife / (this.life * 30f));
				point.y += this.randomValuesy[this.i] * (1f - this.trailLife / (this.life * 30f));
				lineRenderer.SetPosition(this.i, point);
				this.i++;
				this.startposition += this.distance;
			}
			if (this.changecolor)
			{
				lineRenderer.SetColors(this.c1 * (this.trailLife / (this.life * 30f)), this.c2 * (this.trailLife / (this.life * 30f)));
			}
			if (this.changeWidth)
			{
				lineRenderer.SetWidth(this.newwidth * (this.trailLife / (this.life * 30f)), this.newwidth * (this.trailLife / (this.life * 30f)));
			}
			this.trailLife -= 1f;
		}
		else if (this.enable)
		{
			lineRenderer.enabled = true;
			this.trailLife = this.life * 30f;
			this.newwidth = UnityEngine.Random.Range(this.width * 0.5f, this.width * 1.5f);
			lineRenderer.SetWidth(this.newwidth, this.newwidth);
			this.i = 0;
			this.startposition = this.position;
			while (this.i < this.lengthOfLineRenderer)
			{
				UnityEngine.Vector3 point = this.startposition;
				lineRenderer.SetPosition(this.i, point);
				this.i++;
				this.startposition += this.distance;
			}
			this.Movement();
		}
		else
		{
			lineRenderer.enabled = false;
		}
	}
}
