/*
 * Draws an electric wave with a LineRenderer in local space. Vertices run along local x over lengh
 * units, and z follows a cosine shaped by an envelope that is zero at both ends. With a target
 * set, the length and orientation follow it each frame. Because of ExecuteInEditMode it also
 * updates in the editor.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
[ExecuteInEditMode]
public class LineWaveElectric : MonoBehaviour
{
	public float traceWidth = 0.3f;
	public int size = 300;
	public float lengh = 10;
	public float freq = 2.5f; 
	public float freq2 = 2.5f; 
	public float amp = 1.0f;
	public float amp2 = 1.0f;
	
	public Material traceMaterial;
	private float ampT;
	public GameObject targetOptional;
	public float altRotation = 90f;
	public float randomoffset = 0f;
	public float walkManual = 0f;
	public float walkAuto = 0f;
	
	
	private float angle;
	private float sinAngle;
	private float sinAngleZ;
	private float wavesinAngle;
	private float wavesinAngleZ;
	
	private double walkShift = 0.0;
	private Vector3 posVtx2;
	
	private Vector3 posVtxSizeMinusOne;
	LineRenderer lrComp2;

	void Awake()
	{
		lrComp2 = GetComponent<LineRenderer>();
		lrComp2.useWorldSpace = false;
	}

	// Update is called once per frame
	void Update()
	{
		if(targetOptional != null)
		{
			lengh = (transform.position - targetOptional.transform.position).magnitude;
			this.transform.LookAt(targetOptional.transform.position);
			// Offsets the LookAt result, which aims local z, for vertices laid out along local x.
			this.transform.Rotate(altRotation, -90f, 0);
		}
		// Short lines get thinner and flatter: lengh 15 gives 0.5, and the factor never goes below
		// 0.05 or above 1.
		float clampedlength = Mathf.Clamp(lengh/30f, 0.05f, 1f);
		
		lrComp2.SetWidth(traceWidth*clampedlength, traceWidth*clampedlength);
		// At least two vertices keep the size - 1 spacing divisor above zero.
		if(size <= 2)
		{
			size = 2;
		}
		
		lrComp2.SetVertexCount(size);
		

		
				// A negative amp2 draws a new random frequency scale every frame, so the wave
				// jitters.
				if(amp2 < 0)
				{
					randomoffset = UnityEngine.Random.Range(-1.5f,1.5f);
				}
		walkShift += walkAuto * Time.deltaTime;
		for(int i = 0; i < size; i++)
		{
			// Parabolic envelope: with size 300, vertex 0 gets 0 and vertex 150 gets 1.
			float t = 1 - Mathf.Pow( (i- size*0.5f)/(size * 0.5f) ,2);
			
			wavesinAngleZ = Mathf.Cos(i * freq2 * 0.1f*randomoffset + walkManual +  (float)walkShift);
			
			lrComp2.SetPosition(i, new Vector3( 
			                                   (lengh/ (size - 1) ) * i, 0 ,  wavesinAngleZ * amp2*clampedlength*t));
		}
	}
}
