/*
 * Names the part slots of a crafted weapon, numbered from zero.
 */
using UnityEngine;

public enum CraftWeaponPartTypes {
	Body = 0,
	Barrel = 1,
	Feed = 2,
	Accessory = 3,
	Skin = 4,
}
