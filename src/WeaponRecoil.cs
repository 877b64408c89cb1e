/*
 * Holds three Animation references set from outside; defines no behaviour.
 */
using UnityEngine;

public sealed class WeaponRecoil : MonoBehaviour
{
	public Animation recoilAnim3rdPerson;
	public Animation recoilAnim1stPersonA;
	public Animation recoilAnim1stPersonB;
}
