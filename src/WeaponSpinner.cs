/*
 * Spins a set of child transforms about their local z axis, speeding up while a firing signal is
 * on and slowing down otherwise. Start finds the first WeaponProjectile among the children and
 * collects spinner transforms by name. Update then reads the firing signal chosen by spinMethod,
 * ramps vSpin.z and rotates each collected transform by it. Pausing stops the rotation, and pool
 * recycling zeroes the speed so a reused object starts still.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class WeaponSpinner : MonoBehaviour, IPauseable, IPoolRecycleable
{
	private bool bPaused;

	public bool isSpinning;

	public bool playerFireForSpin;

	public float maxSpinRate = 30f;

	public float spinUpTime = 1f;

	public float spinDownTime = 1f;

	public WeaponSpinner.SpinMethod spinMethod = WeaponSpinner.SpinMethod.AmmoCheck;

	/// <summary>
	/// Starts at -1 so the first AmmoCheck frame differs from any real clip count; PlayerControlled
	/// also keeps it current.
	/// </summary>
	private int previousAmmo = -1;

	public bool bulletPatternFired;

	public List<Transform> spinners = new List<Transform>();

	public string spinnerName = "barrel";

	public WeaponProjectile weaponOwner;

	/// <summary>
	/// Only z is used, as degrees per frame passed to Transform.Rotate, clamped between 0 and
	/// maxSpinRate.
	/// </summary>
	private Vector3 vSpin = Vector3.zero;

	public string audioPlayerSpinUpSound = string.Empty;

	void IPoolRecycleable.PoolObject_Start()
	{
		this.ResetSpinner();
	}

	void IPoolRecycleable.PoolObject_Warmup()
	{
	}

	void IPoolRecycleable.PoolObject_OnDestroy()
	{
	}

	private void Start()
	{
		this.FindWeapon();
		this.ProcessWeaponSpinners(false);
	}

	/// <summary>
	/// Includes inactive children and this object itself; Update retries while nothing is found.
	/// </summary>
	private void FindWeapon()
	{
		WeaponProjectile[] weapons = base.GetComponentsInChildren<WeaponProjectile>(true);
		if (weapons != null && weapons.Length > 0)
		{
			this.weaponOwner = weapons[0];
		}
	}

	public void ResetSpinner()
	{
		this.vSpin = Vector3.zero;
	}

	/// <summary>
	/// Fills the list only when it is empty, so transforms already assigned are kept and repeated
	/// calls add no duplicates; child names are lowercased before the substring test, while
	/// spinnerName is used as given.
	/// </summary>
	public void ProcessWeaponSpinners(bool bFromEditor = false)
	{
		if (this.spinners.Count == 0 && this.spinnerName != string.Empty)
		{
			foreach (Transform child in base.GetComponentsInChildren<Transform>(true))
			{
				if (child.name.ToLower().Contains(this.spinnerName))
				{
					this.spinners.Add(child.transform);
				}
			}
		}
	}

	public void OnPause(bool doPause)
	{
		this.bPaused = doPause;
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.R))
		{
			this.isSpinning = !this.isSpinning;
		}
		if (this.bPaused)
		{
			return;
		}
		if (this.spinners == null || this.spinners.Count == 0)
		{
			return;
		}
		if (this.weaponOwner == null)
		{
			this.FindWeapon();
		}
		if (this.spinMethod == WeaponSpinner.SpinMethod.PlayerControlled)
		{
			if (this.weaponOwner != null)
			{
				this.spinUpTime = this.weaponOwner.fireReadyTime;
				bool wasSpinning = this.isSpinning;
				this.isSpinning = (this.weaponOwner.currentFireReadyTime > 0f);
				if (this.isSpinning && this.isSpinning != wasSpinning && this.audioPlayerSpinUpSound != string.Empty && (this.weaponOwner.ownerType == Weapon.OwnerType.PlayerUI || this.weaponOwner.ownerType == Weapon.OwnerType.PlayerAI || this.weaponOwner.ownerType == Weapon.OwnerType.PlayerHuman))
				{
					Fabric.EventManager.Instance.PostEvent("Wpn_PLR/Shot_Minigun_SpinUp", base.gameObject);
				}
				this.previousAmmo = this.weaponOwner.GetCurrentClipAmmo();
			}
		}
		else if (this.spinMethod == WeaponSpinner.SpinMethod.AmmoCheck)
		{
			if (this.weaponOwner != null)
			{
				// The barrel spins this frame only if the clip count changed since last frame, so
				// steady ammo lets it wind down.
				this.isSpinning = (this.previousAmmo != this.weaponOwner.GetCurrentClipAmmo());
				this.previousAmmo = this.weaponOwner.GetCurrentClipAmmo();
			}
		}
		else if (this.spinMethod == WeaponSpinner.SpinMethod.BulletPattern)
		{
			// The flag is a one-frame pulse set from outside and consumed here.
			this.isSpinning = this.bulletPatternFired;
			this.bulletPatternFired = false;
		}
		else if (this.spinMethod == WeaponSpinner.SpinMethod.Constant)
		{
		}
		if (this.isSpinning)
		{
			// Reaching maxSpinRate takes spinUpTime seconds: with 30 and 1 at 0.02 s per frame, z
			// grows 0.6 per frame and hits 30 after 50 frames.
			this.vSpin.z = this.vSpin.z + this.maxSpinRate / this.spinUpTime * Time.deltaTime;
		}
		else
		{
			this.vSpin.z = this.vSpin.z - this.maxSpinRate / this.spinDownTime * Time.deltaTime;
		}
		this.vSpin.z = Mathf.Clamp(this.vSpin.z, 0f, this.maxSpinRate);
		for (int i = 0; i < this.spinners.Count; i++)
		{
			this.spinners[i].Rotate(this.vSpin);
		}
	}

	public enum SpinMethod
	{
		PlayerControlled,
		AmmoCheck,
		Constant,
		BulletPattern
	}
}
