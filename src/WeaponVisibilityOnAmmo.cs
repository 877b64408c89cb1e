/*
 * Hides or shows a list of objects, such as visible ammo on a weapon model, depending on whether
 * the projectile weapon on the same GameObject has ammo in its clip. Objects are only touched when
 * the result changes.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class WeaponVisibilityOnAmmo : MonoBehaviour
{
    public WeaponProjectile weaponOwner;
    public List<GameObject> objectList;
    private bool previousVisibility;

    /////////////////////////////////////////////
    void Start()
    {
        // Replaces any weapon set in the inspector; if there is no WeaponProjectile here it
        // becomes null and Update does nothing.
        weaponOwner = GetComponent<WeaponProjectile>();
    }
    
    /////////////////////////////////////////////
    void Update()
    {
        if ((null == objectList) ||
            (objectList.Count == 0))
        {
            return;
        }

        if (null == weaponOwner)
        {
            return;
        }

        bool visible = weaponOwner.GetCurrentClipAmmo() > 0;

        // ammoVisible works as a one-shot request: it forces the objects visible and is cleared at
        // once.
        if (weaponOwner.ammoVisible)
        {
            visible |= weaponOwner.ammoVisible;
            weaponOwner.ammoVisible = false;
        }
        
        // previousVisibility starts false, so the objects keep their scene state until visibility
        // first becomes true.
        if (previousVisibility != visible)
        {
            foreach (GameObject go in objectList)
            {
                go.SetActive(visible);
            }

            previousVisibility = visible;
        }
    }
}
