/*
 * Each LateUpdate, moves this object to the camera route's current location and turns it to face
 * that location's yaw, skipping frames that have no controller or no location.
 */
using UnityEngine;
using ZALVATIA;

public class SquadTracker : MonoBehaviour
{
	private void LateUpdate()
	{
        if (!MonoSingletonAuto<GunSquadGameController>.ValidInstance())
            return;

        RouteHandler rh = MonoSingletonAuto<GunSquadGameController>.Instance.CameraRouteHandler;

        RouteLocation loc;
        if (!rh.GetRouteLocationFromSection(out loc))
			return;

		var facing = new Vector3(
			Mathf.Sin( loc.yaw ),
			0f,
			Mathf.Cos( loc.yaw ) );

		transform.position = loc.pos;
		transform.rotation = Quaternion.LookRotation( facing );
	}
}
