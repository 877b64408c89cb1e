/// <summary>
/// Settings of the gun squad game: the camera mode a level starts in, set by GameMode_Start while
/// the intro plays. Proxy follows the intro's camera proxy, then hands over to the route or
/// shooter camera.
/// </summary>
public class GunSquadSettings : MonoSingletonAuto<GunSquadSettings>
{
	public CameraManager.CameraMode CameraMode = CameraManager.CameraMode.Proxy;
}
