/*
 * Binds every child WeaponProjectile, inactive ones included, to one "TestPattern" weapon database
 * instance and keeps a pattern slot for each. Update compares each slot with the last string
 * applied. On a change, it stops that weapon and, unless the slot is empty or "OFF", sets the new
 * pattern and restarts fire toward aimAtObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class ViewProjectilePatterns : MonoBehaviour
{
	public Transform aimAtObject = null;

	public GameObject disableNode = null;

	/// <summary>
	/// weaponList, patternList and previouspatternList are index-aligned and filled together in
	/// Start, so each index names one weapon.
	/// </summary>
	List<WeaponProjectile> weaponList = new List<WeaponProjectile>();
	public List<string> patternList = new List<string>();

	List<string> previouspatternList = new List<string>();

	public List<string> projectilePatternList = new List<string>();
	
	public List<GameObject> projectileList = new List<GameObject>();

	/// <summary>
	/// Only writes the slot; Update applies it on its next run.
	/// </summary>
	public void SetAttackPattern(int index, string newPattern)
	{
		Debug.Log(string.Format("Set index {0} to {1}", index, newPattern));

		patternList[index] = newPattern;
	}

	public void UpdateMuzzleFlashes()
	{
		for(int ii = 0; ii < patternList.Count; ii++)
		{
			weaponList[ii].UpdateMuzzleFlashObject();
		}
	}

	/// <summary>
	/// Restarts every non-empty slot whether or not it changed, and stops the empty ones.
	/// </summary>
	public void ResetFiring()
	{
		for(int ii = 0; ii < patternList.Count; ii++)
		{
			if(patternList[ii] == string.Empty)
			{
				weaponList[ii].EnableBulletPatternFiring(false);
			}
			else
			{
				weaponList[ii].EnableBulletPatternFiring(false);
				weaponList[ii].SetBulletPattern(patternList[ii]);
				weaponList[ii].EnableBulletPatternFiring(true, aimAtObject.position);
			}
		}
	}

	public void SetProjectilePrefab(int index, string ProjectileID)
	{
		weaponList[index].weaponProjectileID = ProjectileID;
	}

	void Start()
	{
		if(disableNode)
		{
			disableNode.SetActive(false);
		}

		WeaponDatabase.WeaponInstance testWeaponDBInstance = WeaponDatabase.CreateWeaponInstance("TestPattern");
		WeaponProjectile[] rows = GetComponentsInChildren<WeaponProjectile>(true);

		foreach(WeaponProjectile currentWeapon in rows)
		{
			// The same database instance is bound to every weapon.
			currentWeapon.BindWeaponDB(testWeaponDBInstance);

			weaponList.Add(currentWeapon);

			patternList.Add(string.Empty);
			previouspatternList.Add(string.Empty);
		}
	}
	
	void Update()
	{
		for(int ii = 0; ii < patternList.Count; ii++)
		{
			if(patternList[ii] != previouspatternList[ii])
			{
				if(patternList[ii] == "OFF" || patternList[ii] == string.Empty)
				{
					// The applied value is recorded first, so the change is acted on only once.
					previouspatternList[ii] = patternList[ii];

					weaponList[ii].EnableBulletPatternFiring(false);
				}
				else
				{
					previouspatternList[ii] = patternList[ii];

					weaponList[ii].EnableBulletPatternFiring(false);
					weaponList[ii].SetBulletPattern(patternList[ii]);
					weaponList[ii].EnableBulletPatternFiring(true, aimAtObject.position);
				}
			}
		}
	}
}
