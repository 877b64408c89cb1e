/*
 * Shows muzzle flash effects for a timed window and keeps a target transform on the nearest
 * surface along the ray toward it. Flash switches the effects on, sets the timer and spins the
 * rotating objects. LateUpdate counts the timer down, switches the effects off at zero, and
 * re-places the target every frame. SetOwnerTypeIsEnemy picks the layer mask used by that raycast.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MuzzleFlashController : MonoBehaviour
{
	public List<GameObject> muzzleFlashObjList = new List<GameObject>();

	public List<GameObject> LightningObjList = new List<GameObject>();

	public List<GameObject> muzzleRotateObjList = new List<GameObject>();

	public List<GameObject> HitObjList = new List<GameObject>();

	public ParticleSystem particleSystem_ShellEject;

	public bool targetPositionOnRay = true;

	public float muzzleFlashTime = -1f;

	private float aliveTimer;

	/// <summary>
	/// Starts as the mask that SetOwnerTypeIsEnemy(false) selects.
	/// </summary>
	private int rcHitLayers = 201217;

	public Transform muzzleFlashTarget;

	public Transform whatDidIHit;

	private void Start()
	{
		if (muzzleFlashTarget == null)
		{
			muzzleFlashTarget = Helper.FindInChildren<Transform>(base.gameObject, "Target");
		}
	}

	private void LateUpdate()
	{
		// When aliveTimer is zero or less the countdown is skipped. A flash started with a time of
		// zero or less therefore stays on until ForceOff, or until a later positive flash runs
		// out.
		if (aliveTimer > 0f)
		{
			aliveTimer -= Time.deltaTime;
			if (aliveTimer <= 0f)
			{
				SetActiveState(false);
			}
		}
		if (!(muzzleFlashTarget != null) || !targetPositionOnRay)
		{
			return;
		}
		Ray ray = new Ray(base.transform.position, (muzzleFlashTarget.transform.position - base.transform.position).normalized);
		// RaycastAll returns hits in no set order, so they are sorted by distance and the nearest
		// one sets the target. A miss puts the target 20 units along this object's forward axis
		// and leaves whatDidIHit holding the last hit. The next ray is aimed at wherever the
		// target was just placed.
		RaycastHit[] array = Physics.RaycastAll(ray, 30f, rcHitLayers);
		if (array.Length > 0)
		{
			Array.Sort(array, (RaycastHit x, RaycastHit y) => x.distance.CompareTo(y.distance));
			muzzleFlashTarget.transform.position = array[0].point;
			whatDidIHit = array[0].transform;
		}
		else
		{
			muzzleFlashTarget.transform.position = base.transform.position + base.transform.forward * 20f;
		}
	}

	public void SetOwnerTypeIsEnemy(bool isEnemyOwned)
	{
		if (isEnemyOwned)
		{
			rcHitLayers = 135425;
		}
		else
		{
			rcHitLayers = 201217;
		}
	}

	public void Flash(float flashTime)
	{
		// A non-negative muzzleFlashTime overrides the argument. With the default of -1,
		// Flash(0.05) runs for 0.05 seconds; with muzzleFlashTime set to 0.1 it runs for 0.1
		// seconds.
		if (muzzleFlashTime >= 0f)
		{
			flashTime = muzzleFlashTime;
		}
		// Effects are only switched on when no flash is running. A repeat flash just restarts the
		// timer at its full length.
		if (aliveTimer <= 0f)
		{
			SetActiveState(true);
		}
		aliveTimer = flashTime;
		RotateMuzzleFlashObjects();
	}

	private void RotateMuzzleFlashObjects()
	{
		// One random angle between 10 and 45 degrees is shared by all rotating objects. It is
		// added to their current z rotation, so the spin accumulates over successive flashes.
		float z = UnityEngine.Random.Range(10f, 45f);
		foreach (GameObject muzzleRotateObj in muzzleRotateObjList)
		{
			muzzleRotateObj.transform.Rotate(0f, 0f, z);
		}
	}

	public void ForceOff()
	{
		aliveTimer = 0f;
		SetActiveState(false);
	}

	/// <summary>
	/// One switch covers every effect kind: activating the flash objects, enabling Lightning
	/// components, and toggling emission on the hit particles and shell ejection. Null entries and
	/// null lists are skipped.
	/// </summary>
	private void SetActiveState(bool state)
	{
		if (muzzleFlashObjList != null)
		{
			foreach (GameObject muzzleFlashObj in muzzleFlashObjList)
			{
				if (muzzleFlashObj != null)
				{
					muzzleFlashObj.SetActive(state);
				}
			}
		}
		if (LightningObjList != null)
		{
			foreach (GameObject LightningObj in LightningObjList)
			{
				if (LightningObj != null)
				{
					LightningObj.GetComponent<Lightning>().enable = state;
				}
			}
		}
		if (LightningObjList != null)
		{
			foreach (GameObject LightningObj2 in LightningObjList)
			{
				if (LightningObj2 != null)
				{
					LightningObj2.GetComponent<Lightning>().enable = state;
				}
			}
		}
		if (HitObjList != null)
		{
			foreach (GameObject HitObj in HitObjList)
			{
				if (HitObj != null)
				{
					HitObj.GetComponent<ParticleSystem>().enableEmission = state;
				}
			}
		}
		if ((bool)particleSystem_ShellEject)
		{
			particleSystem_ShellEject.enableEmission = state;
		}
	}
}
