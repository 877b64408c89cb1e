/*
 * Forwards each hit to target as a Hit message while enabled, but never back to its own object,
 * which would re-enter this method.
 */
using UnityEngine;

public sealed class HitInfoRedirector : MonoBehaviour
{
    public GameObject target;

    public void Hit(HitInfo hitInfo)
    {
        if (target && base.enabled && target != base.gameObject)
        {
            target.SendMessage("Hit", hitInfo, SendMessageOptions.DontRequireReceiver);
        }
    }
}
