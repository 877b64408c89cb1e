/*
 * Counts frames and, after Startlife frames, picks a new random offset and restarts the count.
 * Each frame it sets every listed beam's LineWave amp2 to amp2 times a parabola of that count.
 */
using UnityEngine;
using System.Collections.Generic;
public class LineWaveRandomNumber : MonoBehaviour {
	public float amp2 = 1.0f;
	public float randomoffset;
	public float Startlife;
	public float life;
	public List<GameObject> Beamobjects;

	void Awake()
	{

	}

	// Update is called once per frame
	void Update()
	{	
		life++;
		if(life > Startlife)
		{
			randomoffset = UnityEngine.Random.Range(-3f, 3f);
			life = 0;
		}

		foreach(GameObject T in Beamobjects)
		{
			LineWave lw = T.GetComponent<LineWave>(); 
			{
				// Full amplitude at count 0 and at Startlife, zero halfway: with Startlife 10,
				// count 5 gives 0 and count 0 gives amp2.
				lw.amp2 = Mathf.Pow((life - 0.5f * Startlife)/(0.5f*Startlife),2) * amp2;
			}
		}

	}
}
