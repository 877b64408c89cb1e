/*
 * Lists crafted weapon classes numbered from zero, with None set to -1.
 */
using UnityEngine;

public enum CraftWeaponTypes {
	None = -1,
	Rifle = 0,
	Pistol = 1,
	Shotgun = 2,
	Automatic = 3,
}
