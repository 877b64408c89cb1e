using UnityEngine;

// Tiny class to store a weapon projectile and a turret controller together for convenience
public class TurretWeapon
{
    public TurretController turret = null;
    public WeaponProjectile weaponProjectile = null;

    public TurretWeapon(TurretController _turret, WeaponProjectile _weaponProjectile)
    {
        turret = _turret;
        weaponProjectile = _weaponProjectile;
    }
}
