/*
 * Passes each hit to target as a WobbleCar message while enabled and a target is set.
 */
using UnityEngine;

public sealed class HitInfoCarRedirector : MonoBehaviour
{
    public GameObject target;

    public void Hit(HitInfo hitInfo)
    {
        if (target && base.enabled)
        {
            target.SendMessage("WobbleCar", hitInfo, SendMessageOptions.DontRequireReceiver);
        }
    }
}
