using UnityEngine;

[AddComponentMenu("Utilities/HUDFPS")]
public sealed class HUDFPS : MonoBehaviour
{
	// Attach this to a GUIText to make a frames/second indicator.
	//
	// It calculates frames/second over each updateInterval,
	// so the display does not keep changing wildly.
	//
	// It is also fairly accurate at very low FPS counts (<10).
	// We do this not by simply counting frames per interval, but
	// by accumulating FPS for each frame. This way we end up with
	// correct overall FPS even if the interval renders something like
	// 5.5 frames.

	public float updateInterval = 0.5f;
	
	private float accum = 0.0f;	// FPS accumulated over the interval
	private int frames = 0; 	// Frames drawn over the interval
	private float timeleft; 	// Left time for current interval

	void Start()
	{
		// Turns itself off when no GUIText is on the object, so Update never touches a missing
		// component.
		if( !GetComponent<GUIText>() )
		{
			enabled = false;
		}
		else
		{
			timeleft = updateInterval;  
		}
	}
	
	void Update()
	{
		timeleft -= Time.deltaTime;
		// Adds this frame's instant rate. At timeScale 1 and deltaTime 0.02 it adds 50. Averaging
		// per-frame rates keeps low-FPS intervals accurate.
		accum += Time.timeScale / Time.deltaTime;
		++frames;
		
		// Interval ended - update GUI text and start new interval
		if( timeleft <= 0.0 )
		{
			// display two fractional digits (f2 format)
			float fps = accum/frames;
			string format = System.String.Format("{0:F2} FPS",fps);
			GUIText gui = this.GetComponent<GUIText>();
			gui.text = format;
			// Anything under 30 FPS is shown in red.
			if (fps < 30)
				gui.material.color = Color.red;
			else
				gui.material.color = Color.white;
	
			timeleft = updateInterval;
			accum = 0.0f;
			frames = 0;
		}
	}
}
