/*
 * Simulates one drag-race car moving along a straight line. InitCar sets the engine constants and
 * five gear ratios, and ResetCar rebuilds the torque curve and zeroes the run. UpdateCar, called
 * each frame while racing, integrates revs, speed and distance, then moves the object forward from
 * startPoint. ChangeUp shifts gear and grades the timing, while GetAccel interpolates acceleration
 * from the rev-keyed curve. Engine and gear sounds go through Fabric events.
 */
using UnityEngine;
using System.Collections.Generic;
using Fabric;

public class RaceCar : MonoBehaviour
{
	protected	RaceController	raceController;
	
	public		float			distance;
	public		float			speed;
	public	int		gear;

	
	public		float			revs;
	public		float			accel;
	public		float			enginePower;
	public		float			driveTrainGearRatio;
	public		float			minChangeUpRevs;
	public		float			maxChangeUpRevs;
	public		float			maxAccel;
	public		float			minAccel;
	public		float			raceDistance;
	public		float			raceTime;
	public		float			minTorquePercent;
	public		float			maxTorquePercent;
	public		float			friction;
	public		float			startRevs;
	public		float			autoChangeUp;


	public		string			hint;
	public		string			result;
	public		string			revSound;
	public		string			gearChangeSound;
		
	public		Vector3			startPoint;
		

	public	List<float>			gearRatios;
	/// <summary>
	/// Maps rev values to acceleration, and GetAccel reads it in enumeration order, expecting
	/// ascending keys.
	/// </summary>
	public	Dictionary<float, float>	accelCurve;

	public	ZALVATIA.TimelineController	carTimeline;
	
	public void InitCar(RaceController rc)
	{
		raceController	= rc;
		gearRatios = new List<float>();
		gearRatios.Add(2.97f);
		gearRatios.Add(2.07f);
		gearRatios.Add(1.43f);
		gearRatios.Add(1.0f);
		gearRatios.Add(0.8f);
	
		enginePower	= 1.0f;
		driveTrainGearRatio	= 150;
		minChangeUpRevs		= 6000;
		maxChangeUpRevs		= 6300;
		maxAccel			= 1280;
		minAccel			= 25;
		
		raceDistance = 400;
		minTorquePercent = 0.25f;
		maxTorquePercent = 0.8f;
		
		friction		= 0.3f;
		
		startRevs			= 3500;
		// A value of -1 means manual shifting; any positive value shifts automatically once revs
		// exceed it.
		autoChangeUp		= -1;
		
		accelCurve = new Dictionary<float, float>();
	
		startPoint	= Vector3.zero;
		
		ResetCar();	
	}
	
	/// <summary>
	/// Resets both cars through the controller, not just this one.
	/// </summary>
	public void Reset()
	{
		if (raceController != null)
		{
			raceController.Reset();
		}
	}
	
	public void ResetCar()
	{		
		// With the defaults the curve is 0→25, 1500→25, 4800→1280, 6000→640, 6300→320 and 6400→0.
		// Keys are added in ascending order because GetAccel walks them in that order.
		accelCurve[0] = minAccel;
		accelCurve[minChangeUpRevs * minTorquePercent] = minAccel;
		accelCurve[minChangeUpRevs * maxTorquePercent] = maxAccel;
		accelCurve[minChangeUpRevs] = maxAccel * 0.5f;
		accelCurve[maxChangeUpRevs] = maxAccel * 0.25f;
		accelCurve[maxChangeUpRevs + 100] = 0;
		
		
		speed		= 0;
		gear		= 0;
		revs		= startRevs;
		
		distance	= 0;
		raceTime	= 0;
		
		hint		= string.Empty;
		result		= string.Empty;
	}
	
	public void StartCar()
	{
		ResetCar();
		gameObject.SetActive(true);
		
		if (revSound != null)
		{
			Fabric.EventManager.Instance.PostEvent(revSound, this.gameObject);
			Fabric.EventManager.Instance.SetParameter(revSound, "Default", revs, this.gameObject);
		}
	}
	
	public void UpdateCar()
	{		
		if (distance < raceDistance)
		{
			if (autoChangeUp > 0)
			{
				if (revs > autoChangeUp)
					ChangeUp();
			}
				
			accel	= GetAccel(revs);
			
			raceTime	+= Time.deltaTime;
			
			// Drag grows with speed squared and is divided by the gear ratio, then the frame's
			// acceleration is added and speed is derived from revs. For example, starting first
			// gear at 3500 revs gives accel ≈ 786; at a 0.02 s frame revs become ≈ 3516 and speed
			// ≈ 3516/(2.97×150) ≈ 7.9.
			revs	-= speed * speed * friction * Time.deltaTime / gearRatios[gear];
			revs	+= (accel * Time.deltaTime * enginePower);
			
			speed	= revs / (gearRatios[gear] * driveTrainGearRatio);
		
			distance	+= speed * Time.deltaTime;
			
			
			// With the defaults, below 5400 revs there is no hint, 5400–6000 shows "Get Ready",
			// 6000–6300 shows "Change up" and above 6300 shows "Change UP!". Top gear never shows
			// a hint.
			if (gear >= (gearRatios.Count - 1))
				
				hint = string.Empty;
			
			else if (revs < minChangeUpRevs * 0.9f)
				
				hint = string.Empty;
				
			else if (revs < (minChangeUpRevs))
				
				hint = "Get Ready";
				
			else if (revs > maxChangeUpRevs)
			
				hint = "Change UP!";
			
			else 
			
				hint = "Change up";
			
			
			gameObject.transform.position = startPoint + (transform.forward * distance);
		}

		// The rev sound parameter keeps updating even after the race distance is reached.
		if (revSound != null)
		{
			Fabric.EventManager.Instance.SetParameter(revSound, "Default", revs, this.gameObject);
		}
	}
	
	/// <summary>
	/// Scales revs by the new-to-old gear ratio so road speed carries over, then penalises shifts
	/// outside the window. For example, from first gear at 6100 revs: 6100×2.07/2.97 ≈ 4252, graded
	/// Perfect because it is below the 6150 midpoint. At 6500 the result is ≈ 4530−1000 = 3530,
	/// graded Too late. In top gear nothing happens.
	/// </summary>
	public void ChangeUp()
	{
		if (gear + 1 < gearRatios.Count)
		{
			gear++;
			
			float newRevs = revs *  gearRatios[gear] /  gearRatios[gear - 1];
									
			if (revs < minChangeUpRevs)
			{
				newRevs -= 500;
				result = "Too early  " + revs;
				
				newRevs = Mathf.Max(0, newRevs);
			}
			else if (revs > maxChangeUpRevs)
			{
				newRevs -= 1000;
				result = "Too late  " + revs;
				
				newRevs = Mathf.Max(0, newRevs);
			}
			else if (revs < (minChangeUpRevs + maxChangeUpRevs) * 0.5f)
			{
				result = "Perfect  " + revs;
			}
			else
			{
				result = "Good  " + revs;
			}
			
			revs = newRevs;
				
			hint = string.Empty;

			Fabric.EventManager.Instance.PostEvent(gearChangeSound, this.gameObject);
		}
	}
	
	/// <summary>
	/// Interpolates linearly between the last key not above revs and the first key above it, and
	/// returns the last value, 0 by default, past the final key. For example, 5400 revs lies
	/// between 4800→1280 and 6000→640, so scale is 0.5 and the result is 960.
	/// </summary>
	public float GetAccel(float revs)
	{
		float prevKey	= 0;
		float prevVal	= 0;
		
		foreach(KeyValuePair<float, float> kvp in accelCurve)
		{
			if (kvp.Key > revs)
			{
				float	scale = (revs - prevKey) / (kvp.Key - prevKey);
				return (scale * kvp.Value) + ((1.0f - scale) * prevVal);
			}
			prevKey	= kvp.Key;
			prevVal = kvp.Value;
		}
		
		return prevVal;
	}
	
	public bool HasCompleted()
	{
		return distance >= raceDistance;
	}

	/// <summary>
	/// Draws a column of stats at Xpos starting at y 350, with speed multiplied by 2.23 under the
	/// mph label. The Change Up and Reset buttons appear only when automatic shifting is off.
	/// </summary>
	public void DebugRender(float Xpos)
	{
		float	height	= 40;
		int		y		= 350;
		GUI.Label(new Rect(Xpos, y, Screen.width/3, height), "Distance " + (int)distance);
		y += 20;
		GUI.Label(new Rect(Xpos, y, Screen.width/3, height), "Revs " + (int)revs);
		y += 20;
		GUI.Label(new Rect(Xpos, y, Screen.width/3, height), "Gear " + (gear+1));
		y += 20;
		GUI.Label(new Rect(Xpos, y, Screen.width/3, height), "mph " + (int)(this.speed * 2.23f));
		y += 20;
		GUI.Label(new Rect(Xpos, y, Screen.width/3, height), "accel " + (int)accel);
		y += 20;
		GUI.Label(new Rect(Xpos, y, Screen.width/3, height), "Time " + (int)(raceTime * 100) / 100.0f);
		y += 20;
		GUI.Label(new Rect(Xpos, y, Screen.width/3, height), hint);
		y += 20;
		GUI.Label(new Rect(Xpos, y, Screen.width/3, height), result);
		
		y += 20;

		if (autoChangeUp <= 0)
		{
			if (GUI.Button(new Rect(Xpos, y, Screen.width/3, height), "Change Up "))
			{
				ChangeUp();
			}
			
			y += 100;
			if (GUI.Button(new Rect(Xpos, y, Screen.width/3, height), "Reset "))
			{
				Reset();
			}
			
			y += 20;
		}
	}
	
}
